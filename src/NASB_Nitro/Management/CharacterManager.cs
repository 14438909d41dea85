/*
 * Loads per-character overrides from subfolders of the plugin folder and applies them to game
 * agents. Init sets the root path and fills two static dictionaries keyed by subfolder name: stat
 * overrides parsed from YAML, and raw moveset text. It also attaches controller components to two
 * shared GameObjects. patchCharacter looks an agent up by its unique identifier, rewrites movement
 * config fields, attack props and float data through reflection, and swaps moveset layers. patchCC
 * appends the shared GameObjects to the agent's custom-call list. patchCharacter finds nothing
 * until Init has filled the dictionaries.
 */
using NASB_Nitro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nick;
using UnityEngine;
using BepInEx;

namespace NASB_Nitro.Management
{
    class CharacterManager
    {
        
        /// <summary>
        /// Stays null until Init sets it, and every static loader builds its paths from it, so the
        /// loaders must not run before Init; Path.Combine throws on a null part.
        /// </summary>
        public static string rootCharsPath;
        /// <summary>
        /// Keyed by subfolder name, which patchCharacter compares with GameUniqueIdentifier, so a
        /// folder only takes effect when its name equals an agent's identifier. Add throws on a
        /// repeated key, so loading the same folder twice fails.
        /// </summary>
        public static Dictionary<string, CharacterData> charData = new Dictionary<string, CharacterData>();
        /// <summary>
        /// Same keys as charData, holding each folder's moveset text. The entry under
        /// Consts.TEST_MOVESET is also read by patchCharacter for any agent that has a layer with
        /// that name.
        /// </summary>
        public static Dictionary<string, MovesetData> movesetData = new Dictionary<string, MovesetData>();

        
        /// <summary>
        /// Created when the manager is constructed, before Init adds its component. patchCC appends
        /// this single instance to every qualifying agent, so all those agents share one object.
        /// </summary>
        public GameObject SDI_CC = new GameObject("SDI CC Manager");
        /// <summary>
        /// Shared the same way, but only with agents listed in Consts.CHARS_WITH_GUNZ_DASH.
        /// </summary>
        public GameObject GUNZDASH_CC = new GameObject("GunZ Dash CC Manager");

        public void Init()
        {
            rootCharsPath = Path.Combine(Paths.BepInExRootPath, "plugins", "NASB_Nitro-NASBNitro", "NASBNitro");
            Plugin.LogInfo("Loading character data from subfolders...");
            // A missing parent folder is skipped silently, leaving both dictionaries empty so
            // every later lookup misses.
            LoadFromSubDirectories(Consts.charData);

            SDI_CC.AddComponent(typeof(SDIManager));
            GUNZDASH_CC.AddComponent(typeof(GunzDashCC));


        }
        /// <summary>
        /// Returns true when the agent matched an entry in either dictionary. On a charData hit,
        /// success is set whatever fillAgent returns, so the result means a match was found, not
        /// that every field was applied.
        /// </summary>
        public bool patchCharacter(GameAgent agent)
        {
            bool success = false;
            if (charData.TryGetValue(agent.GameUniqueIdentifier, out CharacterData characterData))
            {
                characterData.fillAgent(agent);
                success = true;
            }

            if (movesetData.TryGetValue(agent.GameUniqueIdentifier, out MovesetData agentMoveset))
            {
                // Walks the layers in order and replaces them by name; the break after the agent's
                // own layer leaves later test layers untouched. Example: layers [A, TEST,
                // Moveset_id, TEST] end as [A, test source, agent source, TEST].
                for (int i = 0; i < agent.statemachine.stateLayers.Length; i++)
                {
                    TextAsset layer = agent.statemachine.stateLayers[i];
                    if (layer.name == Consts.TEST_MOVESET)
                    {
                        agent.statemachine.stateLayers[i] = movesetData[Consts.TEST_MOVESET].moversrc;
                    }
                    if (layer.name == "Moveset_" + agent.gameUniqueIdentifier)
                    {
                        agent.statemachine.stateLayers[i] = agentMoveset.moversrc;
                        break;
                    }
                }

                //If gunz, initiate the dash gauge things
                if (Consts.CHARS_WITH_GUNZ_DASH.Contains(agent.GameUniqueIdentifier))
                {
                    // Runs only on a moveset hit, so a gunz character without moveset data gets no
                    // dash setup, although patchCC still appends its dash manager.
                    GunzDashHolder.InitiateDashes(agent);
                    
                }
                // Runs after the layer swap and the dash setup. Agents that have only charData
                // never reach it.
                agent.statemachine.PrepareStateMachine(false);
                success = true;

            }

            return success;

        }

        /// <summary>
        /// The two checks are independent, so a gunz character with moveset data gets two objects
        /// appended. Each call appends again, so calling it twice on one agent leaves duplicate
        /// entries.
        /// </summary>
        public bool patchCC(GameAgent agent)
        {
            string idString = agent.GameUniqueIdentifier;

            bool success = false;

            if (movesetData.ContainsKey(idString))
            {
                // The array is copied into a list, extended and written back as a new array, so
                // customCallObjects is replaced rather than resized.
                List<GameObject> list = new List<GameObject>(agent.customcalls.customCallObjects);

                // Add an element to the list
                list.Add(SDI_CC);
                agent.customcalls.customCallObjects = list.ToArray();
                success = true;
            }

            if (Consts.CHARS_WITH_GUNZ_DASH.Contains(idString))
            {
                List<GameObject> list = new List<GameObject>(agent.customcalls.customCallObjects);
                list.Add(GUNZDASH_CC);
                agent.customcalls.customCallObjects = list.ToArray();
                success = true;
            }

            return success;

        }

        
        /// <summary>
        /// Each direct subfolder is tried for both files independently, so a folder may supply
        /// character data, moveset data, both or neither. Folders nested deeper than one level are
        /// not visited.
        /// </summary>
        public static void LoadFromSubDirectories(string parentFolderName)
        {
            //Exit if the folder doesn't exist
            if (!Directory.Exists(Path.Combine(rootCharsPath, parentFolderName)))
            {
                return;
            }
            // Get all subdirectories
            string[] subDirectories = Directory.GetDirectories(Path.Combine(rootCharsPath, parentFolderName));

            Plugin.LogInfo("Looping through sub directories in \"" + parentFolderName + "\"");
            // Loop through each subdirectory
            foreach (string directory in subDirectories)
            {
                var dirInfo = new DirectoryInfo(directory);
                string folderName = dirInfo.Name;
                LoadCharacterDataFromFolder(parentFolderName, folderName);
                LoadMovesetDataFromFolder(parentFolderName, folderName);
            }
        }
        

        /// <summary>
        /// A missing file only logs. The early return skips the failure message once the file has
        /// been loaded.
        /// </summary>
        public static void LoadCharacterDataFromFolder(string parentFolderName, string folderName)
        {
            Plugin.LogInfo("LoadCharacterDataFromFolder \"" + folderName + "\"");
            string folderPath = Path.Combine(rootCharsPath, parentFolderName, folderName);

            if (File.Exists(Path.Combine(folderPath, Consts.CHARDATA_FILENAME)))
            {
                // fillFromFile returns null only for a missing file, which the check above rules
                // out. A YAML error throws out of this call and out of the whole directory loop in
                // Init.
                CharacterData data = CharacterData.fillFromFile(Path.Combine(folderPath, Consts.CHARDATA_FILENAME));
                charData.Add(folderName, data);
                return;
            }
            Plugin.LogInfo("Failed to find character data in the folder for \"" + folderName + "\"");
        }

        public static void LoadMovesetDataFromFolder(string parentFolderName, string folderName)
        {
            Plugin.LogInfo("LoadMovesetDataFromFolder \"" + folderName + "\"");
            string folderPath = Path.Combine(rootCharsPath, parentFolderName, folderName);

            if (File.Exists(Path.Combine(folderPath, Consts.MOVESETDATA_FILENAME)))
            {
                // The file text is wrapped as it is; nothing here checks its content.
                MovesetData data = MovesetData.fromTextFile(Path.Combine(folderPath, Consts.MOVESETDATA_FILENAME));
                movesetData.Add(folderName, data);
                return;
            }
            Plugin.LogInfo("Failed to find movement data in the folder for \"" + folderName + "\"");
        }
    }

    /// <summary>
    /// The deserializer fills these public fields by name. The dictionary keys are later used as
    /// field names or ids on game objects.
    /// </summary>
    public class CharacterData
    {
        public string charname = "";
        /// <summary>
        /// Key is a public field name on the movement config, and value is written as a boxed
        /// float. A key that names no public field makes GetField return null, and the SetValue
        /// call then throws.
        /// </summary>
        public Dictionary<string, float> movementData = new Dictionary<string, float>();
        /// <summary>
        /// Key is a float id in the agent's floatIdDict. Existing ids are overwritten and unknown
        /// ids are appended.
        /// </summary>
        public Dictionary<string, float> agentData = new Dictionary<string, float>();
        /// <summary>
        /// Outer key is an attack prop id; the inner map goes from AtkProp field name to float
        /// value.
        /// </summary>
        public Dictionary<string, Dictionary<string, float>> atkProps = new Dictionary<string, Dictionary<string, float>>();

        //Return true when successful
        public bool fillAgent(GameAgent agent)
        {
            // Without movement support the method returns false before touching attacks or float
            // data, so nothing is patched. Every later step leads to true, even if it patched
            // nothing.
            if (agent.TryGetMovement(out GameAgentMovement movementMod))
            {
                var config1 = movementMod.config;
                foreach (var key in movementData.Keys)
                    config1.GetType().GetField(key).SetValue(config1, movementData[key]);
            }
            else
            {
                Plugin.LogWarning($"Couldn't find movement data for \"{agent.GameUniqueIdentifier}\". Not loading movement Data.");
                return false;

            }

            //exceptions
            if (Consts.exceptions.ContainsKey(agent.gameUniqueIdentifier))
            {
                // Fixed per-character overrides from Consts are written onto the existing prop
                // objects in place, and only for ids the agent already has. They run before
                // atkProps, so a field set in both ends with the atkProps value.
                var atkPropExceptions = Consts.exceptions[agent.gameUniqueIdentifier];
                foreach (var atkPropKey in atkPropExceptions.Keys)
                {
                    if (agent.attack.propIdDict.TryGetValue(atkPropKey, out var index1))
                    {
                        foreach (var atkPropException in atkPropExceptions[atkPropKey].Keys)
                            agent.attack.propList[index1].GetType().GetField(atkPropException).SetValue(agent.attack.propList[index1], atkPropExceptions[atkPropKey][atkPropException]);
                    }

                }
            }

            foreach (var atkPropId in atkProps.Keys)
            {
                if (agent.attack.propIdDict.TryGetValue(atkPropId, out var index1))
                {
                    // The overrides are set on the object CreateCopy returns, and that object then
                    // takes the list slot. propIdDict keeps pointing at the same index.
                    AtkProp atkPropCopy = AtkProp.CreateCopy(agent.attack.propList[index1]);

                    foreach (var key in atkProps[atkPropId].Keys)
                        atkPropCopy.GetType().GetField(key).SetValue(atkPropCopy, atkProps[atkPropId][key]);

                    agent.attack.propList[index1] = atkPropCopy;
                    continue;
                }
                else
                {
                    // An unknown id gets a new prop starting from Empty(), so every field the file
                    // does not set keeps what Empty() leaves.
                    AtkProp atkPropCopy = new AtkProp();
                    atkPropCopy.Empty();
                    foreach (var key in atkProps[atkPropId].Keys)
                        atkPropCopy.GetType().GetField(key).SetValue(atkPropCopy, atkProps[atkPropId][key]);

                    // The new index is propCount before the increment, which matches the list
                    // position only while propCount equals propList.Count. Example: with 12 props,
                    // the id maps to 12, the prop lands at position 12 and propCount becomes 13.
                    agent.attack.propIdDict.Add(atkPropId, agent.attack.propCount);
                    agent.attack.propList.Add(atkPropCopy);
                    agent.attack.propCount++;
                }


            }
            // Without a data component, agentData is skipped but the method still returns true.
            if (agent.TryGetData(out GameAgentData agentData1))
            {
                Plugin.LogInfo("Patching floatLayerData for \"" + agent.GameUniqueIdentifier + "\".");

                foreach (var agentDataKey in agentData.Keys)
                {
                    //Edit the float layer data if it exists.
                    if (agentData1.floatIdDict.TryGetValue(agentDataKey, out var index1))
                    {
                        // Both the default and the current value receive the override.
                        GameAgentData.FloatData floatData = agentData1.floatList[index1];
                        floatData.valueDefault = agentData[agentDataKey];
                        floatData.val = agentData[agentDataKey];
                        // Insert then RemoveAt writes the changed entry back at the same position.
                        // For [a, b, c] at index 1, Insert gives [a, x, b, c] and RemoveAt(2)
                        // leaves [a, x, c], so stored indices in floatIdDict stay valid.
                        agentData1.floatList.Insert(index1, floatData);
                        agentData1.floatList.RemoveAt(index1 + 1);
                        continue;
                    }
                    // Unknown ids are appended. The dictionary records Count - 1 after the Add,
                    // and floatCount advances with them.
                    GameAgentData.FloatData floatData1 = new GameAgentData.FloatData();
                    floatData1.val = agentData[agentDataKey];
                    floatData1.valueDefault = agentData[agentDataKey];
                    agentData1.floatList.Add(floatData1);
                    agentData1.floatIdDict.Add(agentDataKey, agentData1.floatList.Count - 1);
                    agentData1.floatCount++;
                }

            }

            return true;
        }

        /// <summary>
        /// Returns null for a missing file. The builder sets no naming convention and does not
        /// ignore unmatched keys, so YAML keys must match the field names exactly, and an unknown
        /// key throws.
        /// </summary>
        public static CharacterData fillFromFile(string filename)
        {
            if (!File.Exists(filename))
            {
                Plugin.LogWarning($"Filename \"{filename}\" does not exist or was not found.");
                return null;
            }

            string yamlString = File.ReadAllText(filename);

            Plugin.LogInfo("Starting YAML Deserializer");
            YamlDotNet.Serialization.IDeserializer deserializer = new YamlDotNet.Serialization.DeserializerBuilder().Build();
            Plugin.LogInfo("Attempting Deserialization");
            return deserializer.Deserialize<CharacterData>(yamlString);
        }

    }//EndClass

    /// <summary>
    /// Holds one moveset's text as a TextAsset, so patchCharacter can put it straight into a state
    /// layer slot.
    /// </summary>
    public class MovesetData
    {

        public TextAsset moversrc;

        /// <summary>
        /// ReadAllText throws for a missing file; the caller checks that the file exists first.
        /// </summary>
        public static MovesetData fromTextFile(string filename)
        {
            string text = File.ReadAllText(filename);
            var src = new MovesetData();

            src.moversrc = new TextAsset(text);
            return src;
        }

    }//EndClass
}
