/*
 * Replaces the standard input trigger check with a Harmony prefix that decides the state change
 * itself. It looks back over recent input frames: several on a trigger's first check, one
 * afterwards. For each frame it tries the allowed actions in a fixed priority, grounded or
 * airborne, and stops at the first action whose validators pass. The matched frame is then tagged
 * with the event kinds the action consumed, and the state machine is cancelled into the chosen
 * state. Event kinds already present in a frame block the matching actions for that frame and for
 * every later frame of the slice.
 */
using HarmonyLib;
using Nick;

namespace NASB_Nitro.Patches
{
    [HarmonyPatch(typeof(GameAgentStandardInput.StandardInputTrigger), "Check")]
    internal class StandardInputTrigger_Check
    {
        /// <summary>
        /// Harmony passes the original method's arguments by name and the trigger itself as
        /// __instance.
        /// </summary>
        private static bool Prefix(
            GameAgent ga,
            GameAgentControls controls,
            GameAgentStateMachine sm,
            bool grounded,
            int jumpsLeft,
            int airDashesLeft,
            float framesInAir,
            GameAgentStandardInput.StandardInputTrigger __instance)
        {
            // The first check by this trigger looks back Consts.INPUT_ASSIST frames, so an input
            // from several frames back can still start a move. Later calls, while sniffed stays
            // true, see a single frame.
            int lookBack = !__instance.sniffed ? NASB_Nitro.Utils.Consts.INPUT_ASSIST : 1;
            __instance.sniffed = true;
            // The slice is built from the controller's last buffer and lookBack. The loop visits
            // its frames by ascending index and stops at the first frame with a match.
            BufferHelp.SlicedBuffer slicedBuffer = BufferHelp.BufferSlice(controls.LastBuffer, lookBack);
            bool isBusy = false;
            // p is the chosen state id, and -1 means nothing matched. Both blocks after the loop
            // test p >= 0.
            int p = -1;
            // flag1, flag2, flag4 and flag3 record which event kinds the winning action consumes:
            // Special, Strong, Shield and Jump. They are applied to the matched frame after the
            // loop.
            bool flag1 = false;
            bool flag2 = false;
            bool flag3 = false;
            bool flag4 = false;
            // flag5 to flag8 mark that Jump, Special, Strong or Shield was already present in a
            // frame. They are never cleared, so once seen they block the matching actions for the
            // rest of the slice as well.
            bool flag5 = false;
            bool flag6 = false;
            bool flag7 = false;
            bool flag8 = false;
            // Declared outside the loop because after a break it holds the matched frame's
            // position, which the tagging below indexes. When no break happens, p stays -1 and the
            // end value is never used as an index.
            int index =0;
            for (; index < slicedBuffer.Length; ++index)
            {
                GameInputFrame gameInputFrame = slicedBuffer[index];

                // These run before the action checks of the same frame, so a frame that already
                // carries an event cannot fire an action that would consume it again. Example: a
                // frame tagged Special sets flag6, and no special check runs from that frame on.
                if (gameInputFrame.ContainsEvent(GIEV.Jump))
                    flag5 = true;
                if (gameInputFrame.ContainsEvent(GIEV.Special))
                    flag6 = true;
                if (gameInputFrame.ContainsEvent(GIEV.Strong))
                    flag7 = true;
                if (gameInputFrame.ContainsEvent(GIEV.Shield))
                    flag8 = true;
                // Ground priority is jump, grab, special, strong, attack, then block; the first
                // match breaks out of the loop.
                if (grounded)
                {
                    // Jump needs at least one jump left and no Jump event seen so far.
                    if (!flag5 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Jump) && jumpsLeft > 0 && __instance.iv_jump.Validate(ga, gameInputFrame))
                    {
                        flag3 = true;
                        p = __instance.JumpId;
                        break;
                    }
                    // Grab is refused once Shield or Strong has been seen. It consumes both Strong
                    // and Shield, so the same press cannot later become a strong or a block.
                    if (!flag8 && !flag7 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Grab) && __instance.iv_grab.Validate(ga, gameInputFrame))
                    {
                        flag2 = flag4 = true;
                        p = __instance.GrabId;
                        break;
                    }
                    // Each move family tries the first-stick checks under its button validator,
                    // then the second-stick checks. Each check pairs a config bit, a direction
                    // validator and a state id, and the first check that passes wins.
                    if (!flag6 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Special))
                    {
                        if (__instance.iv_special.Validate(ga, gameInputFrame))
                        {
                            // Directions are tried mid, up, down in that order, so mid wins when
                            // more than one validator would pass.
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialNeutral) && __instance.iv_ctrl_mid.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialMidId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialSide) && __instance.iv_ctrl_up.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialUpId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialUp) && __instance.iv_ctrl_down.Validate(ga, gameInputFrame))
                            {
                                flag1 = true;
                                p = __instance.SpecialDownId;
                                break;
                            }
                        }
                        // The second-stick path needs the second stick off neutral and the ground
                        // stick action set to Special. It does not need the special button
                        // validator, so it can still fire after that validator has failed.
                        if (!__instance.iv_ctrl2_neutral.Validate(ga, gameInputFrame) && controls.controller.sync.stickActionGround == GameController.StickAction.Special)
                        {
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialNeutral) && __instance.iv_ctrl2_mid.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialMidId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialSide) && __instance.iv_ctrl2_up.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialUpId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialUp) && __instance.iv_ctrl2_down.Validate(ga, gameInputFrame))
                            {
                                flag1 = true;
                                p = __instance.SpecialDownId;
                                break;
                            }
                        }
                    }
                    // Strong and attack share this gate because both consume Strong. Once a Strong
                    // event is present, neither can fire.
                    if (!flag7)
                    {
                        if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Strong))
                        {
                            // The first-stick strong checks need the strong button validator. If
                            // none of their three directions passes, the second-stick checks below
                            // still run on the same frame.
                            if (__instance.iv_strong.Validate(ga, gameInputFrame))
                            {
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.StrongNeutral) && __instance.iv_ctrl_mid.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.StrongMidId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.StrongSide) && __instance.iv_ctrl_up.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.StrongUpId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.StrongUp) && __instance.iv_ctrl_down.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.StrongDownId;
                                    break;
                                }
                            }
                            // The second-stick strong path also opens when the ground stick action
                            // is None, not only when it is Strong.
                            if (!__instance.iv_ctrl2_neutral.Validate(ga, gameInputFrame))
                            {
                                if (controls.controller.sync.stickActionGround == GameController.StickAction.Strong || controls.controller.sync.stickActionGround == GameController.StickAction.None)
                                {
                                    if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.StrongNeutral) && __instance.iv_ctrl2_mid.Validate(ga, gameInputFrame))
                                    {
                                        flag2 = true;
                                        p = __instance.StrongMidId;
                                        break;
                                    }
                                    if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.StrongSide) && __instance.iv_ctrl2_up.Validate(ga, gameInputFrame))
                                    {
                                        flag2 = true;
                                        p = __instance.StrongUpId;
                                        break;
                                    }
                                    if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.StrongUp) && __instance.iv_ctrl2_down.Validate(ga, gameInputFrame))
                                    {
                                        flag2 = true;
                                        p = __instance.StrongDownId;
                                        break;
                                    }
                                }
                            }
                        }
                        // Attack is tried only after strong has failed on this frame. Its
                        // second-stick path opens only for the Attack stick action.
                        if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Attack))
                        {
                            if (__instance.iv_attack.Validate(ga, gameInputFrame))
                            {
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AttackNeutral) && __instance.iv_ctrl_mid.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AttackMidId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AttackSide) && __instance.iv_ctrl_up.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AttackUpId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AttackUp) && __instance.iv_ctrl_down.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.AttackDownId;
                                    break;
                                }
                            }
                            if (!__instance.iv_ctrl2_neutral.Validate(ga, gameInputFrame) && controls.controller.sync.stickActionGround == GameController.StickAction.Attack)
                            {
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AttackNeutral) && __instance.iv_ctrl2_mid.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AttackMidId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AttackSide) && __instance.iv_ctrl2_up.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AttackUpId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AttackUp) && __instance.iv_ctrl2_down.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.AttackDownId;
                                    break;
                                }
                            }
                        }
                    }
                    // Block comes last on the ground, so any other action validated on the same
                    // frame wins over it. Block consumes Shield.
                    if (!flag8 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Block) && __instance.iv_defend.Validate(ga, gameInputFrame))
                    {
                        flag4 = true;
                        p = __instance.BlockId;
                        break;
                    }
                }
                else
                {
                    // In the air, the grounded jump id is still chosen while framesInAir is within
                    // coyoteFrames. Example: with coyoteFrames 3, framesInAir 2 gives JumpId, and
                    // framesInAir 4 gives AirJumpId.
                    if (!flag5 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Jump) && jumpsLeft > 0 && __instance.iv_jump.Validate(ga, gameInputFrame))
                    {
                        flag3 = true;
                        p = framesInAir > __instance.coyoteFrames ? __instance.AirJumpId : __instance.JumpId;
                        break;
                    }
                    // Its other conditions are the same as the jump check above, so it can only
                    // pass when the Jump config bit is off. It then always picks AirJumpId.
                    if (!flag5 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirJump) && jumpsLeft > 0 && __instance.iv_jump.Validate(ga, gameInputFrame))
                    {
                        flag3 = true;
                        p = __instance.AirJumpId;
                        break;
                    }
                    // Air dash is refused while the grab validator passes, so a grab input falls
                    // through to the air grab check. It also needs an air dash left and no Shield
                    // seen so far, and it consumes Shield.
                    if (!flag8 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirDash) && !__instance.iv_grab.Validate(ga, gameInputFrame) && (__instance.iv_airdash.Validate(ga, gameInputFrame) && airDashesLeft > 0))
                    {
                        flag4 = true;
                        p = __instance.AirDashId;
                        break;
                    }
                    // Air grab consumes both Strong and Shield, like the ground grab.
                    if (!flag8 && !flag7 &&__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirGrab) && __instance.iv_grab.Validate(ga, gameInputFrame))
                    {
                        flag4 = flag2 = true;
                        p = __instance.AirGrabId;
                        break;
                    }
                    // Same special layout as on the ground.
                    if (!flag6 && __instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.Special))
                    {
                        if (__instance.iv_special.Validate(ga, gameInputFrame))
                        {
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialNeutral) && __instance.iv_ctrl_mid.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialMidId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialSide) && __instance.iv_ctrl_up.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialUpId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialUp) && __instance.iv_ctrl_down.Validate(ga, gameInputFrame))
                            {
                                flag1 = true;
                                p = __instance.SpecialDownId;
                                break;
                            }
                        }
                        // The air second-stick paths read stickActionAir instead of
                        // stickActionGround, so the two settings can send the second stick to
                        // different families.
                        if (!__instance.iv_ctrl2_neutral.Validate(ga, gameInputFrame) && controls.controller.sync.stickActionAir == GameController.StickAction.Special)
                        {
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialNeutral) && __instance.iv_ctrl2_mid.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialMidId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialSide) && __instance.iv_ctrl2_up.Validate(ga, gameInputFrame) )
                            {
                                flag1 = true;
                                p = __instance.SpecialUpId;
                                break;
                            }
                            if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.SpecialUp) && __instance.iv_ctrl2_down.Validate(ga, gameInputFrame))
                            {
                                flag1 = true;
                                p = __instance.SpecialDownId;
                                break;
                            }
                        }
                    }
                    if (!flag7)
                    {
                        // The air strong second-stick path opens only for the Strong stick action.
                        // On the ground, None opens the strong path as well.
                        if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirStrong))
                        {
                            if (__instance.iv_strong.Validate(ga, gameInputFrame))
                            {
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirStrongNeutral) && __instance.iv_ctrl_mid.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AirStrMidId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirStrongSide) && __instance.iv_ctrl_up.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AirStrUpId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirStrongUp) && __instance.iv_ctrl_down.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.AirStrDownId;
                                    break;
                                }
                            }
                            if (!__instance.iv_ctrl2_neutral.Validate(ga, gameInputFrame) && controls.controller.sync.stickActionAir == GameController.StickAction.Strong)
                            {
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirStrongNeutral) && __instance.iv_ctrl2_mid.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AirStrMidId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirStrongSide) && __instance.iv_ctrl2_up.Validate(ga, gameInputFrame) )
                                {
                                    flag2 = true;
                                    p = __instance.AirStrUpId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirStrongUp) && __instance.iv_ctrl2_down.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.AirStrDownId;
                                    break;
                                }
                            }
                        }
                        // Air attack is the last air action. A frame that passes no earlier check
                        // and fails here leaves p at -1, and the loop moves on to the next frame.
                        if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirAttack))
                        {
                            if (__instance.iv_attack.Validate(ga, gameInputFrame))
                            {
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirAttackNeutral) && __instance.iv_ctrl_mid.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.AirAtkMidId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirAttackSide) && __instance.iv_ctrl_up.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.AirAtkUpId;
                                    break;
                                }
                                if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirAttackUp) && __instance.iv_ctrl_down.Validate(ga, gameInputFrame))
                                {
                                    flag2 = true;
                                    p = __instance.AirAtkDownId;
                                    break;
                                }
                            }
                            // In the air, None opens the second-stick attack path; on the ground,
                            // None feeds strong instead.
                            if (!__instance.iv_ctrl2_neutral.Validate(ga, gameInputFrame))
                            {
                                if (controls.controller.sync.stickActionAir == GameController.StickAction.Attack || controls.controller.sync.stickActionAir == GameController.StickAction.None)
                                {
                                    if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirAttackNeutral) && __instance.iv_ctrl2_mid.Validate(ga, gameInputFrame) )
                                    {
                                        flag2 = true;
                                        p = __instance.AirAtkMidId;
                                        break;
                                    }
                                    if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirAttackSide) && __instance.iv_ctrl2_up.Validate(ga, gameInputFrame))
                                    {
                                        flag2 = true;
                                        p = __instance.AirAtkUpId;
                                        break;
                                    }
                                    if (__instance.cfg.Check(GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves.AirAttackUp) && __instance.iv_ctrl2_down.Validate(ga, gameInputFrame))
                                    {
                                        flag2 = true;
                                        p = __instance.AirAtkDownId;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
            // Tags the matched frame with the consumed kinds. When a later check sees this frame,
            // the event checks at the top of the loop block the same input from firing a second
            // action.
            if (p >= 0 && !isBusy)
            {
                if (flag1)
                    slicedBuffer[index].AddEvent(GIEV.Special);
                if (flag2)
                    slicedBuffer[index].AddEvent(GIEV.Strong);
                if (flag4)
                    slicedBuffer[index].AddEvent(GIEV.Shield);
                if (flag3)
                    slicedBuffer[index].AddEvent(GIEV.Jump);
            }
            // Moves the state machine into the chosen state. With no match, the state is left
            // alone.
            if (p >= 0)
                sm.CancelToState(p);
            // Returning false tells Harmony to skip the original Check, so only this logic runs.
            return false;
        }
    }
}
