using HarmonyLib;
using Nick;
using NASB_Nitro.Management;
using UnityEngine;
using NASB_Nitro;
namespace NASB_Nitro.Patches
{
    [HarmonyPatch(typeof(GameAgent), "Initiate")]
    internal class GameAgent_Initiate
    { 
        // This is a modified version of the original function that includes a call to read the character configs.
        private static bool Prefix(bool recycled = false, bool nosort = false, GameAgent __instance = null)
        {
            // Lag is cleared first, so no leftover hitlag from a recycled agent carries into
            // setup.
            __instance.lagState.ResetLag();
            __instance.lagMovement.ResetLag();
            if (__instance.skins != null)
            {
                __instance.skins.AttachToAgentInContext(__instance, __instance.context);
                __instance.skins.Prepare();
            }
            if (__instance.colors != null)
            {
                __instance.colors.AttachToAgentInContext(__instance, __instance.context);
                __instance.colors.PrepareColors();
            }
            if (__instance.fx != null)
            {
                __instance.fx.AttachToAgentInContext(__instance, __instance.context);
                __instance.fx.PrepareFX();
                // Recycled agents restart their local effects, since they may still be in a
                // finished state.
                if (recycled)
                {
                    __instance.fx.fx.RestartAllLocalFX();
                }
            }
            if (__instance.sfx != null)
            {
                __instance.sfx.AttachToAgentInContext(__instance, __instance.context);
                __instance.sfx.PrepareSFX();
            }
            if (__instance.data != null)
            {
                __instance.data.AttachToAgentInContext(__instance, __instance.context);
                __instance.data.PrepareData();
            }
            if (__instance.bones != null)
            {
                __instance.bones.AttachToAgentInContext(__instance, __instance.context);
                __instance.bones.PrepareBones(recycled);
            }
            if (__instance.caminfo != null)
            {
                __instance.caminfo.AttachToAgentInContext(__instance, __instance.context);
                __instance.caminfo.Prepare();
            }
            if (__instance.grabs != null)
            {
                __instance.grabs.AttachToAgentInContext(__instance, __instance.context);
                __instance.grabs.PrepareGrabs();
            }
            if (__instance.attack != null)
            {
                __instance.attack.AttachToAgentInContext(__instance, __instance.context);
                __instance.attack.PrepareAttack();
            }
            if (__instance.hurtset != null)
            {
                __instance.hurtset.AttachToAgentInContext(__instance, __instance.context);
                __instance.hurtset.PrepareHurtset();
            }
            if (__instance.combat != null)
            {
                __instance.combat.AttachToAgentInContext(__instance, __instance.context);
                __instance.combat.PrepareCombat();
            }
            if (__instance.anim != null)
            {
                __instance.anim.AttachToAgentInContext(__instance, __instance.context);
                __instance.anim.PrepareAnimation();
            }
            if (__instance.stage != null)
            {
                __instance.stage.AttachToAgentInContext(__instance, __instance.context);
                __instance.stage.PrepareStage();
            }
            if (__instance.controls != null)
            {
                __instance.controls.AttachToAgentInContext(__instance, __instance.context);
                __instance.controls.PrepareControls();
            }
            if (__instance.standardinput != null)
            {
                __instance.standardinput.AttachToAgentInContext(__instance, __instance.context);
                // Standard input and jumps are prepared pre-moveset here and finished after
                // patchCC, so the config is read between the two phases.
                __instance.standardinput.PrepareStandardInputPreMoveset(recycled);
            }
            if (__instance.jumps != null)
            {
                __instance.jumps.AttachToAgentInContext(__instance, __instance.context);
                __instance.jumps.PrepareJumpsPreMoveset(recycled);
            }
            // patchCC runs after jumps pre-moveset and before custom calls, so custom call setup
            // sees the patched values.
            Plugin.Instance.charManager.patchCC(__instance);
            if (__instance.customcalls != null)
            {
                __instance.customcalls.AttachToAgentInContext(__instance, __instance.context);
                __instance.customcalls.PrepareCustomCalls(recycled);
            }
            // The second jumps phase needs no attach call; the agent was attached above.
            if (__instance.jumps != null)
            {
                __instance.jumps.PrepareJumps();
            }
            if (__instance.statemachine != null)
            {
                __instance.statemachine.AttachToAgentInContext(__instance, __instance.context);
                __instance.statemachine.PrepareStateMachine(recycled);
            }
            // patchCharacter runs after the state machine is built and before movement, combat ids
            // and standard input finish preparing, so those steps see its changes.
            Plugin.Instance.charManager.patchCharacter(__instance);
            if (__instance.movement != null)
            {
                __instance.movement.AttachToAgentInContext(__instance, __instance.context);
                __instance.movement.PrepareMovement();
            }
            if (__instance.combat != null)
            {
                __instance.combat.PrepareCombatIds();
            }
            if (__instance.standardinput != null)
            {
                __instance.standardinput.PrepareStandardInput();
            }
            if (__instance.cpu != null)
            {
                __instance.cpu.AttachToAgentInContext(__instance, __instance.context);
                __instance.cpu.PrepareCPU();
            }
            if (__instance.sports != null)
            {
                __instance.sports.AttachToAgentInContext(__instance, __instance.context);
                __instance.sports.PrepareBall();
            }
            if (__instance.decor != null)
            {
                __instance.decor.Prepare();
            }
            // miscUpdate is read without a null check and must never be null.
            for (int i = 0; i < __instance.miscUpdate.Length; i++)
            {
                __instance.miscUpdate[i].restart();
            }
            if (__instance.customcalls != null)
            {
                __instance.customcalls.PrepareCustomCallsPostStateMachine(false);
            }
            if (__instance.statemachine != null)
            {
                // OnInitiate and OnBegin run only after every component is prepared, in that
                // order.
                __instance.statemachine.DoAllActionsInState(__instance.statemachine.GetStateId("OnInitiate"));
                __instance.statemachine.DoAllActionsInState(__instance.statemachine.GetStateId("OnBegin"));
            }
            // The agent joins the context last, once fully set up.
            if (nosort) __instance.context.IncorporateAgentNoSort(__instance); else __instance.context.IncorporateAgent(__instance);
            return false;
        }
    }
}
