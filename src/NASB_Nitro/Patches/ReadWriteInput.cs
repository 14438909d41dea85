using HarmonyLib;
using Nick;
using NASB_Nitro.Management;
using UnityEngine;
using NASB_Nitro.Utils;
using BepInEx;
namespace NASB_Nitro.Patches
{
    // input series config
    [HarmonyPatch(typeof(CTInputSeries), "Check")]
    internal class CTInputSeries_Check
    {
        /// <summary>
        /// Replaces CTInputSeries.Check; the game's method never runs.
        /// </summary>
        private static bool Prefix(GameAgent ga, CTInputSeries __instance, ref bool __result)
        {
            // An empty series never matches.
            if (__instance.inputseries.Length == 0)
            {
                __result = false;
                return false;
            }
            GameAgentControls gameAgentControls;
            if (!ga.TryGetControls(out gameAgentControls))
            {
                __result = false;
                return false;
            }
            // The slice covers checkFrames frames of the latest buffer.
            BufferHelp.SlicedBuffer slicedBuffer = BufferHelp.BufferSlice(gameAgentControls.LastBuffer, __instance.checkFrames);
            // The series is matched from its last entry toward the first, one frame at a time.
            int entry = __instance.inputseries.Length - 1;
            int matchedFrames = 0;
            for (int i = 0; i < slicedBuffer.Length; i++)
            {
                GameInputFrame gameInputFrame = slicedBuffer[i];
                int j = 0;
                while (j < __instance.stoplooking.Length)
                {
                    // Any stop-looking input in a frame before the series completes fails the
                    // whole check.
                    if (__instance.stoplooking[j].iv.Validate(ga, gameInputFrame))
                    {
                        __result = false;
                        return false;
                    }
                    else
                    {
                        j++;
                    }
                }
                CTInputSeries.LookForInput lookForInput = __instance.inputseries[entry];
                if (lookForInput.iv.Validate(ga, gameInputFrame))
                {
                    // Consecutive-or-not, an entry must validate on matchMinFrames frames before
                    // the next entry is sought; the counter is not reset on a miss.
                    matchedFrames++;
                    if (matchedFrames >= lookForInput.matchMinFrames)
                    {
                        matchedFrames = 0;
                        entry--;
                        // Success once every entry, index 0 included, has been matched.
                        if (entry < 0)
                        {
                            __result = true;
                            return false;
                        }
                    }
                }
            }
            __result = false;
            return false;
        }
    }
    [HarmonyPatch(typeof(CTInput), "Check")]
    internal class CTInput_Check
    {
        /// <summary>
        /// Replaces CTInput.Check: a null validator or no controls yields false.
        /// </summary>
        private static bool Prefix(GameAgent ga, CTInput __instance, ref bool __result)
        {
            if (__instance.iv == null)
            {
                __result = false;
                return false;
            }
            GameAgentControls gameAgentControls;
            if (!ga.TryGetControls(out gameAgentControls))
            {
                __result = false;
                return false;
            }
            bool found = false;
            // A frames value below 1 falls back to the mod's INPUT_ASSIST window rather than the
            // game's.
            BufferHelp.SlicedBuffer slicedBuffer = BufferHelp.BufferSlice(gameAgentControls.LastBuffer, ((__instance.frames < 1) ? Consts.INPUT_ASSIST : __instance.frames));
            // The scan stops at the first frame holding the blockedBy event, so input before that
            // frame is ignored; default(GIEV) means no blocker.
            for (int i = 0; i < slicedBuffer.Length && (__instance.blockedBy == default(GIEV) || !slicedBuffer[i].ContainsEvent(__instance.blockedBy)); i++)
            {
                if (__instance.iv.Validate(ga, slicedBuffer[i]))
                {
                    found = true;
                    break;
                }
            }
            __result = found;
            return false;
        }
    }
}
