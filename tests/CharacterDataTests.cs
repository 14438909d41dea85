/*
 * Checks that initiating a fighter applies the character data loaded for its folder: movement
 * tuning, float data, attack props, custom calls, dash jumps and state-machine layers.
 * CharacterManager and Consts hold static tables shared by every test, so each test that changes
 * one puts it back in a finally block. Setup.Spawn is followed by an explicit Initiate, which lets
 * a test capture or alter the agent first, while results from Setup.Fighter are checked directly.
 */
using System.Collections.Generic;
using System.IO;
using NASB_Nitro.Management;
using NASB_Nitro.Utils;
using Nick;
using UnityEngine;
using Xunit;

namespace NASB_Nitro.Tests
{
    public class CharacterDataTests
    {
        [Fact]
        public void InitiateAppliesTheShippedGunzData()
        {
            GameAgent spawned = Setup.Spawn("gunz");
            // The jab is captured before Initiate so the test can later show that this object
            // keeps its old damage of 2.
            AtkProp originalJab = spawned.attack.propList[0];
            spawned.Initiate();

            Assert.Equal(-60f, spawned.movement.liveconfig.gravity);
            Assert.Equal(45f, spawned.movement.liveconfig.floorAcc);
            // An edited float keeps its index; a new one is appended and counted.
            GameAgentData data = spawned.data;
            Assert.Equal(0, data.floatIdDict["airDashFrames"]);
            Assert.Equal(12f, data.floatList[0].val);
            Assert.Equal(12f, data.floatList[0].valueDefault);
            Assert.Equal(30f, data.GetFloat("airDashSpeedStart"));
            // The counter and the list length must stay equal; both go from the shipped floats to
            // 6 once the new one is appended.
            Assert.Equal(6, data.floatCount);
            Assert.Equal(6, data.floatList.Count);
            // An edited prop is a copy; the original object is left as it was. A new prop goes at propCount.
            Assert.Equal(4f, spawned.attack.propList[0].dmg);
            Assert.Equal(2f, originalJab.dmg);
            // The jab is the only prop before Initiate, so propCount is 1 and the new dashshot
            // prop lands at index 1, which raises the count to 2.
            Assert.Equal(1, spawned.attack.propIdDict["dashshot"]);
            Assert.Equal(12f, spawned.attack.propList[1].knockback);
            Assert.Equal(2, spawned.attack.propCount);
            // Keys are compared as an ordered sequence, so the eight sdi and asdi calls must come
            // before the two dash calls.
            Assert.Equal(new[] { "sdi_down", "sdi_up", "sdi_left", "sdi_right", "asdi_down", "asdi_up", "asdi_left", "asdi_right", "dash-left", "dash-right" }, spawned.customcalls.table.Keys);
            Assert.Equal(2, spawned.jumps.registeredJumpsCount);
            Assert.Equal(new[] { "dash-left", "dash-right" }, spawned.jumps.registeredJumps.ConvertAll(j => ((GunZDash)j).id));
            Assert.Same(spawned, spawned.jumps.registeredJumps[0].agent);
            // Layer 1 must be the very TextAsset held in the moveset data, not a copy, while layer
            // 0 keeps the base layer.
            Assert.Same(CharacterManager.movesetData["gunz"].moversrc, spawned.statemachine.preparedLayers[1]);
            Assert.Equal("Base", spawned.statemachine.preparedLayers[0].name);
            Assert.Contains(spawned, spawned.context.agents);

            // A second fighter shows that Gunz's data does not leak: it keeps gravity -50, one
            // prop, no custom calls and its own moveset layer.
            GameAgent other = Setup.Fighter("other");
            Assert.Equal(-50f, other.movement.liveconfig.gravity);
            Assert.Equal(1, other.attack.propCount);
            Assert.Empty(other.customcalls.table);
            Assert.Equal("Moveset_other", other.statemachine.preparedLayers[1].name);
        }

        [Fact]
        public void DataIsKeyedByFolderAndEachFileLoadsAlone()
        {
            // The root path is static and shared, so it is saved here and restored in the finally
            // block.
            string saved = CharacterManager.rootCharsPath;
            // A random folder name keeps separate runs from writing into the same directory.
            string root = Path.Combine(Path.GetTempPath(), "nitro-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "Chars", "yamlonly"));
            Directory.CreateDirectory(Path.Combine(root, "Chars", "movesetonly"));
            // The charname inside the file differs from the folder name, which shows that entries
            // are keyed by folder.
            File.WriteAllText(Path.Combine(root, "Chars", "yamlonly", Consts.CHARDATA_FILENAME), "charname: SomeoneElse\nmovementData:\n  gravity: -3\n");
            File.WriteAllText(Path.Combine(root, "Chars", "movesetonly", Consts.MOVESETDATA_FILENAME), "moves");
            try
            {
                Setup.Fighter("other");
                CharacterManager.rootCharsPath = root;
                // A folder that does not exist adds nothing, so the table still holds only the one
                // entry it already had.
                CharacterManager.LoadFromSubDirectories("Missing");
                Assert.Single(CharacterManager.charData);
                CharacterManager.LoadFromSubDirectories("Chars");

                Assert.Equal("SomeoneElse", CharacterManager.charData["yamlonly"].charname);
                Assert.False(CharacterManager.charData.ContainsKey("SomeoneElse"));
                // Each file loads on its own: a folder with only the YAML gets no moveset entry,
                // and a folder with only the moveset gets no character entry.
                Assert.False(CharacterManager.movesetData.ContainsKey("yamlonly"));
                Assert.Equal("moves", CharacterManager.movesetData["movesetonly"].moversrc.text);
                Assert.False(CharacterManager.charData.ContainsKey("movesetonly"));

                // Tuning alone changes the fighter but adds no custom calls and keeps its layers.
                GameAgent yamlOnly = Setup.Fighter("yamlonly");
                Assert.Equal(-3f, yamlOnly.movement.liveconfig.gravity);
                Assert.Empty(yamlOnly.customcalls.table);
                Assert.Equal("Moveset_yamlonly", yamlOnly.statemachine.preparedLayers[1].name);
            }
            finally
            {
                CharacterManager.rootCharsPath = saved;
                // Only the entries this test added are removed, so data loaded earlier stays in
                // place for other tests.
                CharacterManager.charData.Remove("yamlonly");
                CharacterManager.movesetData.Remove("movesetonly");
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void TestMovesetLayersBeforeTheFightersOwnAreSwapped()
        {
            var test = new TextAsset("test moves");
            CharacterManager.movesetData.Add(Consts.TEST_MOVESET, new MovesetData { moversrc = test });
            try
            {
                GameAgent agent = Setup.Spawn("gunz");
                var after = new TextAsset("kept") { name = Consts.TEST_MOVESET };
                // Three layers in order: one named as the test moveset before the fighter's own,
                // then the fighter's own, then another test-moveset layer after it. The expected
                // result replaces the first with the registered test asset and the second with
                // Gunz's moveset, and keeps the third object unchanged.
                agent.statemachine.stateLayers = new[] { new TextAsset("x") { name = Consts.TEST_MOVESET }, new TextAsset("y") { name = "Moveset_gunz" }, after };
                agent.Initiate();
                TextAsset[] layers = agent.statemachine.preparedLayers;
                Assert.Same(test, layers[0]);
                Assert.Same(CharacterManager.movesetData["gunz"].moversrc, layers[1]);
                Assert.Same(after, layers[2]);
            }
            finally
            {
                CharacterManager.movesetData.Remove(Consts.TEST_MOVESET);
            }
        }

        [Fact]
        public void CustomCallObjectsFollowMovesetAndDashList()
        {
            MovesetData gunzMoveset = CharacterManager.movesetData["gunz"];
            // The Gunz moveset object is taken out, then the same object is put back in finally,
            // so later tests see the original entry.
            CharacterManager.movesetData.Remove("gunz");
            CharacterManager.movesetData.Add("movesetonly", new MovesetData { moversrc = new TextAsset("m") });
            try
            {
                GameAgent dashOnly = Setup.Fighter("gunz");
                // With its YAML but no moveset, Gunz still gets the two dash calls but none of the
                // sdi calls. A folder with only a moveset gets the sdi calls but no dashes.
                Assert.Equal(new[] { "dash-left", "dash-right" }, dashOnly.customcalls.table.Keys);
                // Without a moveset the dashes are not registered either.
                Assert.Equal(0, dashOnly.jumps.registeredJumpsCount);
                GameAgent sdiOnly = Setup.Fighter("movesetonly");
                Assert.Contains("sdi_up", sdiOnly.customcalls.table.Keys);
                Assert.DoesNotContain("dash-left", sdiOnly.customcalls.table.Keys);
            }
            finally
            {
                CharacterManager.movesetData.Remove("movesetonly");
                CharacterManager.movesetData.Add("gunz", gunzMoveset);
            }
        }

        [Fact]
        public void ExceptionsEditTheFightersPropInPlace()
        {
            // An exception entry for Gunz sets the jab's knockback to 7.
            Consts.exceptions.Add("gunz", new Dictionary<string, Dictionary<string, float>> { ["jab"] = new Dictionary<string, float> { ["knockback"] = 7f } });
            try
            {
                GameAgent agent = Setup.Spawn("gunz");
                AtkProp originalJab = agent.attack.propList[0];
                agent.Initiate();
                // The exception's knockback shows up on the jab captured before Initiate as well
                // as on list entry 0. That entry also carries the data's damage of 4.
                Assert.Equal(7f, originalJab.knockback);
                Assert.Equal(7f, agent.attack.propList[0].knockback);
                Assert.Equal(4f, agent.attack.propList[0].dmg);
            }
            finally
            {
                Consts.exceptions.Remove("gunz");
            }
        }
    }
}
