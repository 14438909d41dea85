/*
 * Exercises the input checks on fighters built over hand-made input buffers: series and
 * single-input conditions, timed input triggers, the standard move priority on ground and in the
 * air, second-stick mapping, and controller axis handling. Buffers are newest first, so index 0 is
 * the current frame and higher indices reach back in time. Most tests run a Check or update method
 * and then read back statemachine.currentState, StateCanceled, sniffed flags or events stamped
 * into the buffer frames. Choose resets the state machine before each Check, so successive Choose
 * calls on one agent see the events earlier calls stamped into the same frames.
 */
using NASB_Nitro.Utils;
using Nick;
using UnityEngine;
using Xunit;
using Moves = Nick.GameAgentStandardInput.StandardInputTrigger.Config.CheckMoves;

namespace NASB_Nitro.Tests
{
    public class InputTests
    {
        /// <summary>A set-up fighter with controls and standard input; frames are newest first.</summary>
        private static GameAgent Fighter(params GameInputFrame[] buffer)
        {
            // Spawn is used instead of Setup.Fighter so that the controls and standard input
            // assigned below exist before the single Initiate call.
            GameAgent agent = Setup.Spawn("other");
            agent.controls = new GameAgentControls { LastBuffer = buffer };
            agent.standardinput = new GameAgentStandardInput();
            agent.Initiate();
            return agent;
        }

        /// <summary>
        /// Each string becomes one frame, with its space-separated words as the held inputs, and
        /// the strings keep argument order, so the first one is the newest frame.
        /// </summary>
        private static GameInputFrame[] Frames(params string[] held) => System.Array.ConvertAll(held, h => new GameInputFrame(h.Split(' ')));

        /// <summary>
        /// min sets matchMinFrames, the number of frames on which the entry's input must match.
        /// </summary>
        private static CTInputSeries.LookForInput Look(string input, int min = 1) => new CTInputSeries.LookForInput { iv = new InputValidator(input), matchMinFrames = min };

        [Fact]
        public void InputSeriesMatchesItsEntriesInOrder()
        {
            var series = new CTInputSeries { inputseries = new[] { Look("down"), Look("forward") }, checkFrames = 4 };
            // Read oldest to newest, this buffer is empty, down, empty, forward, so down comes
            // before forward in time and the series matches.
            Assert.True(series.Check(Fighter(Frames("forward", "", "down", ""))));
            // Oldest to newest this is empty, empty, forward, down, so the entries occur in the
            // wrong order.
            Assert.False(series.Check(Fighter(Frames("down", "forward", "", ""))));
        }

        [Fact]
        public void InputSeriesRules()
        {
            var series = new CTInputSeries { inputseries = new[] { Look("down"), Look("forward", 2) }, checkFrames = 4 };
            // Forward matches on only one frame after down, but the second entry needs two.
            Assert.False(series.Check(Fighter(Frames("forward", "down", "", ""))));
            // Oldest to newest this is down, forward, empty, forward, so two matching frames count
            // even when they are not adjacent.
            Assert.True(series.Check(Fighter(Frames("forward", "", "forward", "down"))));
            // Only checkFrames frames are looked at.
            series.checkFrames = 3;
            // A window of three drops the oldest frame, which holds the down press.
            Assert.False(series.Check(Fighter(Frames("forward", "", "forward", "down"))));
            // A stop-looking input met before the series completes fails the check.
            series.checkFrames = 4;
            series.stoplooking = new[] { Look("shield") };
            // Without the stop list this buffer would pass: down, then forward on two frames, with
            // the shield falling between them.
            Assert.False(series.Check(Fighter(Frames("forward", "forward shield", "down", ""))));
            // A default series with no entries set fails rather than passing.
            Assert.False(new CTInputSeries().Check(Fighter(Frames("down"))));
            GameAgent noControls = Setup.Fighter("other");
            // A fighter whose controls these tests never set fails the check instead of throwing.
            Assert.False(new CTInputSeries { inputseries = new[] { Look("down") }, checkFrames = 1 }.Check(noControls));
        }

        [Fact]
        public void InputCheckLooksBackItsFramesOrTheAssistWindow()
        {
            var input = new CTInput { iv = new InputValidator("attack") };
            // One frame longer than the assist window, so the last index lies just outside it.
            var buffer = new GameInputFrame[Consts.INPUT_ASSIST + 1];
            for (int i = 0; i < buffer.Length; i++) buffer[i] = new GameInputFrame();
            buffer[Consts.INPUT_ASSIST - 1].held.Add("attack");
            // Index INPUT_ASSIST - 1 is the oldest frame the check reaches when frames is left
            // unset.
            Assert.True(input.Check(Fighter(buffer)));
            buffer[Consts.INPUT_ASSIST - 1].held.Clear();
            buffer[Consts.INPUT_ASSIST].held.Add("attack");
            Assert.False(input.Check(Fighter(buffer)));
            // A frames count one past the window lets the check reach index INPUT_ASSIST.
            input.frames = Consts.INPUT_ASSIST + 1;
            Assert.True(input.Check(Fighter(buffer)));
        }

        [Fact]
        public void InputCheckStopsAtItsBlockerAndNeedsAValidator()
        {
            // The attack is held on the older frame, index 1, which frames = 2 still reaches.
            GameInputFrame[] buffer = Frames("", "attack");
            var input = new CTInput { iv = new InputValidator("attack"), frames = 2, blockedBy = GIEV.Jump };
            Assert.True(input.Check(Fighter(buffer)));
            buffer[0].AddEvent(GIEV.Jump);
            // The Jump event sits on the newer frame, so the search meets the blocker before it
            // reaches the attack.
            Assert.False(input.Check(Fighter(buffer)));
            // With no validator the check fails even though an attack frame is in range.
            Assert.False(new CTInput { frames = 2 }.Check(Fighter(buffer)));
        }

        private static GameAgent TriggerFighter(GameAgentStandardInput.InputTriggerActive active, params string[] held)
        {
            GameAgent agent = Fighter(Frames(held));
            // The trigger registered at index 0 matches "taunt" and leads to state 7; active
            // entries refer to it through their trigger field.
            agent.standardinput.registeredInputTriggers.Add(new GameAgentStandardInput.InputTrigger { iv = new InputValidator("taunt"), state = 7 });
            agent.standardinput.inputTriggersActive.Add(active);
            return agent;
        }

        [Fact]
        public void JustAddedTriggersAreCheckedOverTheAssistWindow()
        {
            var fresh = new GameAgentStandardInput.InputTriggerActive { trigger = 0, justadded = true, timer = 5f };
            var held = new string[Consts.INPUT_ASSIST];
            for (int i = 0; i < held.Length; i++) held[i] = "";
            // The taunt is on the oldest frame of a buffer exactly one assist window long.
            held[Consts.INPUT_ASSIST - 1] = "taunt";
            GameAgent agent = TriggerFighter(fresh, held);
            agent.standardinput.CheckInputTriggersJustAdded();
            Assert.Equal(7, agent.statemachine.currentState);
            // Firing the trigger does not clear its justadded flag.
            Assert.True(agent.standardinput.inputTriggersActive[0].justadded);

            // With nothing held, the trigger does not fire, its justadded flag is cleared and it
            // is marked sniffed.
            GameAgent idle = TriggerFighter(fresh, "", "");
            idle.standardinput.standardInputActive = idle.standardinput.standardInputJustAdded = true;
            idle.standardinput.CheckInputTriggersJustAdded();
            Assert.False(idle.statemachine.StateCanceled);
            Assert.False(idle.standardinput.inputTriggersActive[0].justadded);
            Assert.True(idle.standardinput.inputTriggersActive[0].sniffed);
            Assert.False(idle.standardinput.standardInputJustAdded);

            // A fighter without movement is checked as airborne, with no frames in the air.
            GameAgent still = Setup.Spawn("other");
            still.movement = null;
            still.controls = new GameAgentControls { LastBuffer = Frames("", "") };
            still.standardinput = new GameAgentStandardInput { standardInputActive = true, standardInputJustAdded = true };
            still.Initiate();
            still.standardinput.CheckInputTriggersJustAdded();
            // Both the just-added check and the full update clear standardInputJustAdded on a
            // fighter with no movement, without throwing.
            Assert.False(still.standardinput.standardInputJustAdded);
            still.standardinput.standardInputJustAdded = true;
            still.standardinput.UpdateStandardInput();
            Assert.False(still.standardinput.standardInputJustAdded);
        }

        [Fact]
        public void StandardInputUpdateCountsDownAndDropsExpiredTriggers()
        {
            GameAgent agent = TriggerFighter(new GameAgentStandardInput.InputTriggerActive { trigger = 0, timer = 5f }, "", "");
            GameAgentStandardInput si = agent.standardinput;
            // This entry has an invalid trigger index and a timer below one step, and it is gone
            // after the first update.
            si.inputTriggersActive.Insert(0, new GameAgentStandardInput.InputTriggerActive { trigger = -1, timer = 0.5f });
            si.standardInputActive = true;
            // 1.5 frames of standard input outlast one update but not two, as the asserts below
            // show.
            si.standardInputFrames = 1.5f;
            agent.movement.moveState.grounded = true;

            si.UpdateStandardInput();
            Assert.True(agent.controls.LastBuffer[0].ContainsEvent(GIEV.NOTCANCELLING));
            // Only the newest frame gets NOTCANCELLING while standard input is active.
            Assert.False(agent.controls.LastBuffer[1].ContainsEvent(GIEV.NOTCANCELLING));
            Assert.True(si.standardInputActive);
            Assert.Single(si.inputTriggersActive);
            // The surviving entry's timer drops from 5 to 4, one unit per update.
            Assert.Equal(4f, si.inputTriggersActive[0].timer);
            Assert.True(si.inputTriggersActive[0].sniffed);

            si.UpdateStandardInput();
            Assert.False(si.standardInputActive);
            agent.controls.LastBuffer[0].held.Add("taunt");
            si.UpdateStandardInput();
            // Once standard input has ended, a taunt held on the newest frame fires the
            // still-timed trigger.
            Assert.Equal(7, agent.statemachine.currentState);
        }

        private static GameAgentStandardInput.StandardInputTrigger Trigger(Moves moves)
        {
            // coyoteFrames is 3, so framesInAir up to that count still allows a ground jump in the
            // air tests.
            var t = new GameAgentStandardInput.StandardInputTrigger { cfg = { moves = moves }, coyoteFrames = 3f };
            t.iv_jump = new InputValidator("jump");
            t.iv_attack = new InputValidator("attack");
            t.iv_strong = new InputValidator("strong");
            t.iv_grab = new InputValidator("grab");
            t.iv_defend = new InputValidator("shield");
            // Defend and airdash both read "shield", so one press can become either a block or an
            // air dash depending on where the fighter is.
            t.iv_airdash = new InputValidator("shield");
            t.iv_ctrl_mid = new InputValidator("mid");
            t.iv_ctrl2_mid = new InputValidator("c-mid");
            t.iv_ctrl2_neutral = new InputValidator("c-neutral");
            (t.JumpId, t.AirJumpId, t.GrabId, t.AirDashId, t.BlockId, t.AirGrabId) = (1, 2, 3, 4, 5, 6);
            (t.AttackMidId, t.StrongMidId, t.AirAtkMidId, t.AirStrMidId) = (10, 11, 20, 21);
            return t;
        }

        /// <summary>
        /// Ground and Air split the moves by context, and the tests OR them together to enable
        /// both.
        /// </summary>
        private const Moves Ground = Moves.Jump | Moves.Grab | Moves.Block | Moves.Strong | Moves.StrongNeutral | Moves.Attack | Moves.AttackNeutral;
        private const Moves Air = Moves.Jump | Moves.AirDash | Moves.AirGrab | Moves.AirStrong | Moves.AirStrongNeutral | Moves.AirAttack | Moves.AirAttackNeutral;

        private static int Choose(GameAgentStandardInput.StandardInputTrigger t, GameAgent agent, bool grounded, int jumpsLeft = 1, float framesInAir = 0f)
        {
            // Resetting to -1 and clearing StateCanceled first means a returned -1 shows that
            // Check chose nothing.
            agent.statemachine.currentState = -1;
            agent.statemachine.StateCanceled = false;
            t.Check(agent, agent.controls, agent.statemachine, grounded, jumpsLeft, 1, framesInAir);
            return agent.statemachine.currentState;
        }

        [Fact]
        public void MovePriorityPicksStampsAndCancels()
        {
            GameAgent agent = Fighter(Frames("c-neutral", "jump attack mid c-neutral", "c-neutral"));
            var t = Trigger(Ground);
            // Jump (id 1) beats the attack held on the same frame.
            Assert.Equal(1, Choose(t, agent, true));
            Assert.True(agent.statemachine.StateCanceled);
            // The chosen move is stamped on frame 1, where the press was found, not on the newest
            // frame.
            Assert.True(agent.controls.LastBuffer[1].ContainsEvent(GIEV.Jump));
            Assert.True(t.sniffed);
        }

        [Fact]
        public void GroundPriorityOrderAndStampedFrames()
        {
            GameAgent agent = Fighter(Frames("jump attack strong grab shield mid c-neutral"));
            var t = Trigger(Ground);
            Assert.Equal(1, Choose(t, agent, true));
            // The jump is spent; the rest fall in order: grab, strong, attack, block.
            Assert.Equal(3, Choose(t, agent, true));
            agent.controls.LastBuffer[0] = new GameInputFrame("jump", "attack", "strong", "shield", "mid", "c-neutral");
            // With jumpsLeft 0 the held jump cannot fire, and with no grab held the strong wins.
            Assert.Equal(11, Choose(t, agent, true, jumpsLeft: 0));
            agent.controls.LastBuffer[0] = new GameInputFrame("attack", "shield", "mid", "c-neutral");
            Assert.Equal(10, Choose(t, agent, true));
            Assert.Equal(5, Choose(t, agent, true));
            // Once every press has been stamped, nothing is left to choose.
            Assert.Equal(-1, Choose(t, agent, true));
            Assert.False(agent.statemachine.StateCanceled);
        }

        [Fact]
        public void AirPriorityCoyoteJumpAndDashAgainstGrab()
        {
            GameAgent agent = Fighter(Frames("jump shield mid c-neutral"));
            var t = Trigger(Air);
            t.sniffed = true;
            // framesInAir 2 is within the coyote window of 3, so the jump uses the ground jump id.
            Assert.Equal(1, Choose(t, agent, false, framesInAir: 2f));
            agent.controls.LastBuffer[0] = new GameInputFrame("jump", "c-neutral");
            // At 4 frames in the air the coyote window has passed and the air jump id is chosen.
            Assert.Equal(2, Choose(t, agent, false, framesInAir: 4f));
            agent.controls.LastBuffer[0] = new GameInputFrame("shield", "c-neutral");
            // Shield alone in the air gives the air dash.
            Assert.Equal(4, Choose(t, agent, false));
            agent.controls.LastBuffer[0] = new GameInputFrame("shield", "grab", "c-neutral");
            // Shield and grab together in the air give the air grab instead of the dash.
            Assert.Equal(6, Choose(t, agent, false));
            // The frame is checked against the combined Shield | Strong event mask.
            Assert.True(agent.controls.LastBuffer[0].ContainsEvent(GIEV.Shield | GIEV.Strong));
        }

        [Fact]
        public void SecondStickFollowsTheStickActions()
        {
            GameAgent agent = Fighter(Frames("c-mid"));
            var t = Trigger(Ground | Air);
            t.sniffed = true;
            GameController.Sync sync = agent.controls.controller.sync;
            sync.stickActionGround = GameController.StickAction.Attack;
            sync.stickActionAir = GameController.StickAction.Strong;
            // Each Choose gets a fresh frame, because an earlier pick stamps the frame it used.
            Assert.Equal(10, Choose(t, agent, true));
            agent.controls.LastBuffer[0] = new GameInputFrame("c-mid");
            // In the air the same c-mid follows stickActionAir, so the air strong id 21 is chosen.
            Assert.Equal(21, Choose(t, agent, false));
            agent.controls.LastBuffer[0] = new GameInputFrame("c-mid");
            // An unassigned ground stick means strongs, whatever the air stick does.
            sync.stickActionGround = GameController.StickAction.None;
            Assert.Equal(11, Choose(t, agent, true));
            agent.controls.LastBuffer[0] = new GameInputFrame("c-mid");
            sync.stickActionGround = GameController.StickAction.Special;
            sync.stickActionAir = GameController.StickAction.None;
            // A ground stick set to specials opens no strong path; an unassigned air stick means attacks.
            Assert.Equal(-1, Choose(t, agent, true));
            agent.controls.LastBuffer[0] = new GameInputFrame("c-mid");
            // With stickActionAir unassigned, c-mid in the air gives the air attack.
            Assert.Equal(20, Choose(t, agent, false));
            agent.controls.LastBuffer[0] = new GameInputFrame("c-mid", "c-neutral");
            // Holding c-neutral on the same frame as c-mid leaves nothing to choose.
            Assert.Equal(-1, Choose(t, agent, false));
        }

        [Fact]
        public void ZonedDirectionsAreTheRawStick()
        {
            var controller = new GameController();
            var raw = new Vector2(0.3f, 0.1f);
            // Both zoning methods are expected to return the input vector unchanged.
            Assert.Equal(raw, controller.GetZonedCtrlDir(raw));
            Assert.Equal(raw, controller.GetZonedCtrlDirMenu(raw));
        }

        [Fact]
        public void GameCubeAxesAreRemapped()
        {
            var c = new WinGCNativeController();
            var s = new WinGCNativeController.GCState { stick = new Vector2(0.97f, 0f), cstick = new Vector2(-0.3f, 0f), RT = 0.8f, LT = 0.6f };
            // HandleAxes rewrites the state object it is given, so the asserts read s afterwards.
            c.HandleAxes(s);
            Assert.Equal(1f, s.stick.x, 4);
            Assert.Equal(-0.6f, s.cstick.x, 5);
            Assert.Equal(0f, s.cstick.y);
            Assert.Equal(0.1666666f, s.RT, 4);
            Assert.Equal(0.001f, s.LT);

            s = new WinGCNativeController.GCState { stick = new Vector2(-0.95f, -0.95f), cstick = new Vector2(0.5f, -0.5f), RT = 0.5f, LT = 1.6f };
            c.HandleAxes(s);
            // A stick pushed past the unit circle comes back with length 1, and its diagonal
            // direction is kept.
            Assert.Equal(1f, s.stick.magnitude, 4);
            Assert.Equal(-0.70710f, s.stick.x, 4);
            Assert.Equal(s.stick.x, s.stick.y, 5);
            Assert.Equal(1f, s.cstick.magnitude, 4);
            Assert.Equal(0f, s.RT);
            // An over-range left trigger comes back at 1, while a right trigger at 0.5 comes back
            // at 0.
            Assert.Equal(1f, s.LT, 4);
        }
    }
}
