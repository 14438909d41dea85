using HarmonyLib;
using Nick;
using NASB_Nitro.Management;
using System;
using UnityEngine;
using BepInEx;
namespace NASB_Nitro.Patches
{
    //removes the input zones
    [HarmonyPatch(typeof(GameController), "GetZonedCtrlDir", new Type[] { typeof(Vector2)})]
    internal class GameController_GetZonedCtrlDir
    {
        // Returns the raw stick direction unchanged; zones are never applied.
        private static bool Prefix(Vector2 rawDir, ref Vector2 __result)
        {
            __result = rawDir;
            return false;
        }
    }
    [HarmonyPatch(typeof(GameController), "GetZonedCtrlDirMenu")]
    internal class GameController_GetZonedCtrlDirMenu
    {
        /// <summary>
        /// Menu input also uses the raw direction, with no zone snapping.
        /// </summary>
        private static bool Prefix(Vector2 rawDir, ref Vector2 __result)
        {
            __result = rawDir;
            return false;
        }
    }
}
