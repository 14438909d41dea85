using HarmonyLib;
using Nick;
using NASB_Nitro.Management;
using UnityEngine;
using NASB_Nitro.Utils;
using BepInEx;
namespace NASB_Nitro.Patches
{
    // input latency overide
    [HarmonyPatch(typeof(GameAgentStandardInput), "CheckInputTriggersJustAdded")]
    internal class GameAgentStandardInput_CheckInputTriggersJustAdded
    {
        /// <summary>
        /// Replaces CheckInputTriggersJustAdded; without controls or a state machine nothing
        /// happens.
        /// </summary>
        private static bool Prefix(GameAgentStandardInput __instance)
        {
            if (!__instance.hasControls || !__instance.hasStateMachine)
            {
                return false;
            }
            // The standard trigger is checked once when just added, then the flag is cleared.
            if (__instance.standardInputActive && __instance.standardInputJustAdded && !__instance.stateMachine.StateCanceled && __instance.liveconfig.checkTriggers)
            {
                __instance.standardInputTrigger.Check(__instance.agent, __instance.controls, __instance.stateMachine, __instance.hasMovement && __instance.movement.MovementState.grounded, __instance.hasJumps ? __instance.jumps.JumpsLeft : 0, __instance.hasJumps ? __instance.jumps.AirDashesLeft : 0, __instance.hasMovement ? __instance.movement.FramesInAir : 0);
                __instance.standardInputJustAdded = false;
            }
            // Iterates backwards, newest triggers first, and stops as soon as the state is
            // cancelled.
            for (int i = __instance.inputTriggersActive.Count - 1; i > -1; i--)
            {
                if (__instance.hasStateMachine && __instance.stateMachine.StateCanceled)
                {
                    break;
                }
                GameAgentStandardInput.InputTriggerActive inputTriggerActive = __instance.inputTriggersActive[i];
                if (__instance.liveconfig.checkTriggers && inputTriggerActive.justadded)
                {
                    // InputTriggerActive is a value copy, so Checked and sniffed only stick when
                    // written back below.
                    inputTriggerActive.Checked();
                    if (inputTriggerActive.trigger > -1)
                    {
                        // Registered triggers use the mod's INPUT_ASSIST window instead of their
                        // own.
                        __instance.registeredInputTriggers[inputTriggerActive.trigger].Check(__instance.agent, Consts.INPUT_ASSIST, inputTriggerActive.sniffed, __instance.controls.LastBuffer);
                    }
                    inputTriggerActive.sniffed = true;
                }
                // The copy is not written back once the state is cancelled, so a trigger that
                // cancelled it keeps its old values.
                if (__instance.hasStateMachine && !__instance.stateMachine.StateCanceled)
                {
                    __instance.inputTriggersActive[i] = inputTriggerActive;
                }
            }
            return false;
        }
    }
    [HarmonyPatch(typeof(GameAgentStandardInput), "UpdateStandardInput")]
    internal class GameAgentStandardInput_UpdateStandardInput
    {
        /// <summary>
        /// Replaces UpdateStandardInput; returning false skips the game's method.
        /// </summary>
        private static bool Prefix(GameAgentStandardInput __instance)
        {
            if (!__instance.hasControls || !__instance.hasStateMachine)
            {
                return false;
            }
            // Every grounded frame tags the newest buffer frame with NOTCANCELLING.
            if (__instance.hasMovement && __instance.movement.MovementState.grounded) __instance.controls.LastBuffer[0].AddEvent(GIEV.NOTCANCELLING);
            if (__instance.standardInputActive && !__instance.stateMachine.StateCanceled)
            {
                if (!__instance.standardInputInfinite)
                {
                    // A non-infinite window counts down by state_dt and deactivates at zero or
                    // below.
                    __instance.standardInputFrames -= __instance.agent.state_dt;
                    if (__instance.standardInputFrames <= 0f)
                    {
                        __instance.standardInputActive = false;
                    }
                }
                if (__instance.liveconfig.checkTriggers)
                {
                    __instance.standardInputTrigger.Check(__instance.agent, __instance.controls, __instance.stateMachine, __instance.hasMovement && __instance.movement.MovementState.grounded, __instance.hasJumps ? __instance.jumps.JumpsLeft : 0, __instance.hasJumps ? __instance.jumps.AirDashesLeft : 0, __instance.hasMovement ? __instance.movement.FramesInAir : 0);
                    __instance.standardInputJustAdded = false;
                }
            }
            __instance.inputTriggerDeactivated = false;
            // Walks backwards so RemoveAt does not shift entries yet to be visited.
            for (int i = __instance.inputTriggersActive.Count - 1; i > -1; i--)
            {
                // Stops when a check deactivated a trigger or cancelled the state, since the list
                // may have changed.
                if (__instance.inputTriggerDeactivated || (__instance.hasStateMachine && __instance.stateMachine.StateCanceled))
                {
                    break;
                }
                GameAgentStandardInput.InputTriggerActive inputTriggerActive = __instance.inputTriggersActive[i];
                if (inputTriggerActive.UpdTimerKillMe(__instance.agent.state_dt))
                {
                    __instance.inputTriggersActive.RemoveAt(i);
                }
                else if (__instance.liveconfig.checkTriggers)
                {
                    inputTriggerActive.Checked();
                    int trigger = inputTriggerActive.trigger;
                    // The old sniffed value is passed on, but the written-back copy is marked
                    // sniffed before Check runs, in case Check alters the list.
                    bool sniffed = inputTriggerActive.sniffed;
                    inputTriggerActive.sniffed = true;
                    __instance.inputTriggersActive[i] = inputTriggerActive;
                    if (trigger > -1)
                    {
                        __instance.registeredInputTriggers[trigger].Check(__instance.agent, Consts.INPUT_ASSIST, sniffed, __instance.controls.LastBuffer);
                    }
                }
                else
                {
                    // Written back even without checks so the timer update is kept.
                    __instance.inputTriggersActive[i] = inputTriggerActive;
                }
            }
            return false;
        }
    }
}
