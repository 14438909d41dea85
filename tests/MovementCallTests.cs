/*
 * Runs movement custom calls and jump classes on fighters from Setup.Fighter: the sdi and asdi
 * nudges, the gunz dash built from the fighter's data, and ClampMomentumJump's per-update writes
 * into agent.data.scratch. Calls go through agent.customcalls.Call by name, and the results are
 * read from position, moveVel, the live config and the current jump.
 */
using NASB_Nitro.Management;
using NASB_Nitro.Utils;
using Nick;
using UnityEngine;
using Xunit;

namespace NASB_Nitro.Tests
{
    public class MovementCallTests
    {
        [Fact]
        public void SdiMovesHalfAndAsdiTheWholeAmountInTheCalledDirection()
        {
            GameAgent agent = Setup.Fighter("gunz");
            // sdi moves half of SDI_AMOUNT.
            Assert.True(agent.customcalls.Call("sdi_up"));
            Assert.Equal(new Vector2(0f, Consts.SDI_AMOUNT * 0.5f), agent.position);
            agent.customcalls.Call("asdi_down");
            // A full SDI_AMOUNT step down from +half lands at -half, which is how the whole asdi
            // amount shows.
            Assert.Equal(new Vector2(0f, -Consts.SDI_AMOUNT * 0.5f), agent.position);
        }

        [Theory]
        [InlineData(GameAgentMovement.Direction.RIGHT)]
        [InlineData(GameAgentMovement.Direction.LEFT)]
        public void SdiSidewaysMovesThatWayWhicheverWayTheFighterFaces(GameAgentMovement.Direction facing)
        {
            GameAgent agent = Setup.Fighter("gunz");
            agent.movement.direction = facing;
            // Left and right are screen directions here, so the expected positions are the same
            // for either facing.
            agent.customcalls.Call("sdi_left");
            Assert.Equal(-Consts.SDI_AMOUNT * 0.5f, agent.position.x, 5);
            agent.customcalls.Call("asdi_right");
            // A full step right from -half lands at +half.
            Assert.Equal(Consts.SDI_AMOUNT * 0.5f, agent.position.x, 5);
        }

        [Fact]
        public void GunzDashRunsFromTheFightersData()
        {
            GameAgent agent = Setup.Fighter("gunz");
            GameAgentMovement m = agent.movement;
            Assert.True(agent.customcalls.Call("dash-right"));
            var dash = (GunZDash)agent.jumps.currentJump;
            Assert.Equal("dash-right", dash.id);
            // In the air: start speed along the facing, y from gravity; the live config is eased for the dash.
            Assert.Equal(new Vector2(30f, -60f / Consts.GUNZ_DASH_GRAVITY), m.moveVel);
            // The end and redirect frame counts come from the gunz fighter data.
            Assert.Equal(12f, dash.timerEnd);
            Assert.Equal(4f, dash.timerRedirect);
            Assert.Equal(-30f, m.liveconfig.gravity);
            Assert.Equal(-10f, m.liveconfig.fallSpeed);
            Assert.Equal(0f, m.liveconfig.allowCtrl);
            Assert.Equal(0f, m.liveconfig.floorAcc);
            Assert.True(m.moveState.config.getParented && m.moveState.config.leaveEdges);

            dash.UpdateJump(6f);
            // At 6 of 12 frames the start speed is still held.
            Assert.Equal(30f, m.moveVel.x);
            dash.UpdateJump(6f);
            Assert.Equal(20f, m.moveVel.x);
            // Once the timer reaches timerEnd after 6 + 6 frames, the speed drops and the gravity
            // returns to its normal value.
            Assert.Equal(-60f, m.liveconfig.gravity);

            m.moveState.grounded = true;
            dash.EndJump();
            // Ending on the ground leaves a flat velocity of 10 and restores floorAcc.
            Assert.Equal(new Vector2(10f, 0f), m.moveVel);
            Assert.Equal(45f, m.liveconfig.floorAcc);
        }

        [Fact]
        public void DashWithoutARegisteredJumpStartsNothing()
        {
            GameAgent agent = Setup.Fighter("gunz");
            agent.jumps.registeredJumps.Clear();
            agent.jumps.registeredJumpsCount = 0;
            // The call still reports itself as handled even though no dash jump is registered.
            Assert.True(agent.customcalls.Call("dash-left"));
            Assert.Null(agent.jumps.currentJump);
            Assert.Equal(Vector2.zero, agent.movement.moveVel);
        }

        [Fact]
        public void DashHoldsAZeroFrameCountAtOne()
        {
            GameAgent agent = Setup.Fighter("gunz");
            int i = agent.data.floatIdDict["airDashFrames"];
            agent.data.floatList[i] = new GameAgentData.FloatData { val = 0f };
            agent.customcalls.Call("dash-left");
            // An airDashFrames of 0 still gives a one-frame dash.
            Assert.Equal(1f, ((GunZDash)agent.jumps.currentJump).timerEnd);
        }

        [Fact]
        public void DashRedirectsOnlyInsideItsWindowAndKeepsDirectionOnZeroInput()
        {
            GameAgent agent = Setup.Fighter("gunz");
            agent.customcalls.Call("dash-right");
            var dash = (GunZDash)agent.jumps.currentJump;
            agent.movement.direction = GameAgentMovement.Direction.LEFT;
            dash.UpdateJump(1f);
            // Inside the window, the dash direction follows the fighter's facing.
            Assert.Equal(new Vector2(-1f, 0f), dash.dir);

            dash.xDir = new FloatSourceContainer(new FloatSource(0f));
            dash.UpdateJump(1f);
            // A zero x input keeps the current direction instead of zeroing it.
            Assert.Equal(new Vector2(-1f, 0f), dash.dir);

            dash.xDir = new FloatSourceContainer(new FloatSource(1f));
            dash.UpdateJump(2f);
            // After 1 + 1 + 2 frames the dash still turns to follow the input.
            Assert.Equal(new Vector2(1f, 0f), dash.dir);
            dash.xDir = new FloatSourceContainer(new FloatSource(-1f));
            dash.UpdateJump(1f);
            // One frame later the redirect window of 4 has passed, so the input is ignored.
            Assert.Equal(new Vector2(1f, 0f), dash.dir);
        }

        [Fact]
        public void ClampMomentumJumpWritesItsStateUntilTheTimerEnds()
        {
            GameAgent agent = Setup.Fighter("gunz");
            agent.movement.moveVel = new Vector2(1f, 0f);
            var jump = new ClampMomentumJump { timerEnd = 0.3f, speedStart = new Vector2(2f, 0f), sign = 1, damage = 5f };
            jump.PrepareJump(agent);
            jump.UpdateJump(0.1f);
            float[] s = agent.data.scratch;
            // The timer advances 0.15 for a 0.1 step, and scratch slot 9 holds it.
            Assert.Equal(0.15f, s[9], 5);
            Assert.Equal(0.3f, s[10]);
            Assert.Equal(2f, s[11]);
            Assert.Equal(-0.1f, s[12], 5);
            // Slot 13 holds the resistance, which is the speedResist.x value checked in the next
            // test.
            Assert.Equal(0.05f * 1.1f, s[13], 5);
            Assert.Equal(1f, s[14]);
            // Slot 15 holds the jump's damage.
            Assert.Equal(5f, s[15]);

            // No resistance while the velocity stays within the clamp.
            agent.movement.moveVel = new Vector2(-1f, 0f);
            jump.UpdateJump(0.1f);
            Assert.Equal(0.3f, s[9], 5);
            // The timer keeps advancing while the resistance is 0.
            Assert.Equal(0f, s[13]);
            jump.UpdateJump(0.1f);
            // The timer stops at timerEnd 0.3, and slot 9 stops with it.
            Assert.Equal(0.3f, jump.timer, 5);
            Assert.Equal(0.3f, s[9], 5);
        }

        [Fact]
        public void ClampMomentumJumpWithoutDataStillClamps()
        {
            GameAgent agent = Setup.Fighter("other");
            agent.data = null;
            agent.movement.moveVel = new Vector2(1f, 0f);
            var jump = new ClampMomentumJump { timerEnd = 1f, speedStart = new Vector2(2f, 0f), sign = 1 };
            jump.PrepareJump(agent);
            jump.UpdateJump(0.1f);
            // With data null nothing is written to scratch, but the timer and speedResist are
            // still computed.
            Assert.Equal(0.15f, jump.timer, 5);
            Assert.Equal(0.055f, jump.speedResist.x, 5);
        }
    }
}
