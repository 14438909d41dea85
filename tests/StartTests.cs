/*
 * Checks that loading the plugin installs exactly one Harmony prefix, owned by the plugin's GUID,
 * on each method in a fixed list, and that adding a second Plugin component leaves that state
 * unchanged. Patched lists the methods, and AssertEachPatchedOnce reads Harmony's patch info for
 * each one, failing with the method's name when it has none.
 */
using System.Reflection;
using HarmonyLib;
using Nick;
using UnityEngine;
using Xunit;

namespace NASB_Nitro.Tests
{
    public class StartTests
    {
        private static readonly MethodBase[] Patched =
        {
            AccessTools.Method(typeof(GameAgent), "Initiate"),
            AccessTools.Method(typeof(ClampMomentumJump), "UpdateJump"),
            AccessTools.Method(typeof(CTInputSeries), "Check"),
            AccessTools.Method(typeof(CTInput), "Check"),
            AccessTools.Method(typeof(GameAgentStandardInput), "CheckInputTriggersJustAdded"),
            AccessTools.Method(typeof(GameAgentStandardInput), "UpdateStandardInput"),
            AccessTools.Method(typeof(GameAgentStandardInput.StandardInputTrigger), "Check"),
            AccessTools.Method(typeof(GameController), "GetZonedCtrlDir", new[] { typeof(Vector2) }),
            AccessTools.Method(typeof(GameController), "GetZonedCtrlDirMenu"),
            AccessTools.Method(typeof(WinGCNativeController), "HandleAxes"),
            AccessTools.Method(typeof(ResolveCombat), "ResolveCombatLinear"),
            AccessTools.Method(typeof(CombatFate), "FinishFates"),
        };

        private static void AssertEachPatchedOnce()
        {
            foreach (MethodBase method in Patched)
            {
                HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
                Assert.True(info != null, method.DeclaringType.Name + "." + method.Name + " is not patched");
                // A single prefix also shows that no later load patched the method a second time.
                Assert.Single(info.Prefixes);
                Assert.Equal(PluginInfo.PLUGIN_GUID, info.Prefixes[0].owner);
            }
        }

        [Fact]
        public void LoadingPatchesTheTwelveMethodsAndASecondCopyDestroysItself()
        {
            Plugin first = Setup.Plugin;
            Assert.NotNull(first.charManager);
            Assert.True(Management.CharacterManager.charData.ContainsKey("gunz"));
            AssertEachPatchedOnce();

            var second = new GameObject("second").AddComponent<Plugin>();
            // A destroyed Unity object converts to false, so this shows that the second component
            // destroyed itself.
            Assert.False(second);
            Assert.Null(second.charManager);
            Assert.Same(first, Plugin.Instance);
            // The patches are checked again to show the second copy added no prefix.
            AssertEachPatchedOnce();
        }
    }
}
