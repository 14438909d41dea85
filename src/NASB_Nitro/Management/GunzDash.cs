/*
 * Drives a timed dash on a game agent. BeginJump samples direction, speeds and frame counts once
 * and zeroes the timer. While the timer is inside the redirect window, UpdateJump may sample the
 * direction again. Each call then rewrites velocity and live movement config through
 * GunZSetVelocity and advances the timer. EndJump restores the config and applies the final eased
 * velocity.
 */
using System;
using UnityEngine;
using Nick;
using NASB_Nitro.Utils;

namespace NASB_Nitro.Management{
	internal class GunZDash : AirDashJump{
		public String id;
		public override void BeginJump() {
			this.dir.x = this.xDir.GetValue(this.agent);
			this.dir.y = this.yDir.GetValue(this.agent);
			this.FineAdjustDir();
			this.speedA = this.speedStart.GetValue(this.agent);
			this.speedB = this.speedEnd.GetValue(this.agent);
			this.speedM = this.speedUpMult.GetValue(this.agent);
			this.speedD = this.speedDownMult.GetValue(this.agent);
			this.timerEnd = this.frames.GetValue(this.agent);
			this.timerRedirect = this.redirectFrames.GetValue(this.agent);
			// Clamping to 1 keeps timer / timerEnd finite in the speed easing, since a frames
			// value of 0 would divide by zero and a negative one would flip the ratio's sign.
			if (this.timerEnd <= 0f) {
				this.timerEnd = 1f;
			}
			this.timer = 0f;
			GunZSetVelocity();
		}

		public override void UpdateJump(float dt) {
			if(this.timer < this.timerRedirect) {
				float x = this.xDir.GetValue(this.agent);
				float y = this.yDir.GetValue(this.agent);
				// A zero sample keeps the previous direction, so an empty input during the
				// redirect window does not cancel the dash.
				if(x != 0f || y != 0f) {
					this.dir.x = x;
					this.dir.y = y;
					this.FineAdjustDir();
				}
			}
			GunZSetVelocity();
			this.timer += dt;
			GameAgentMovement gam;
			// Reaching timerEnd restores the movement config, but velocity is still rewritten on
			// every later call.
			if (this.timer >= this.timerEnd && this.agent.TryGetMovement(out gam)) {
				gam.ResetConfig();
			}
		}

		public override void EndJump() {
			GameAgentMovement gameAgentMovement;
			if (this.agent.TryGetMovement(out gameAgentMovement)) {
				gameAgentMovement.ResetConfig();
				gameAgentMovement.moveVel = this.dir * Mathf.Lerp(this.speedA, this.speedB, EliasEase.Evaluate(0f, 1f, this.timer / this.timerEnd, this.easeSpeed));
				if (!gameAgentMovement.moveState.grounded) {
					gameAgentMovement.moveVel.y = gameAgentMovement.config.gravity / Consts.GUNZ_DASH_GRAVITY;
				}
			}
		}

		private void GunZSetVelocity() {
			GameAgentMovement gameAgentMovement;
			if (this.agent.TryGetMovement(out gameAgentMovement)) {
				// Speed eases from speedA to speedB by timer / timerEnd; for example, timer 5 with
				// timerEnd 10 evaluates the ease at 0.5.
				gameAgentMovement.moveVel = this.dir * Mathf.Lerp(this.speedA, this.speedB, EliasEase.Evaluate(0f, 1f, this.timer / this.timerEnd, this.easeSpeed));
				if (!gameAgentMovement.moveState.grounded) {
					gameAgentMovement.moveVel.y = gameAgentMovement.config.gravity / Consts.GUNZ_DASH_GRAVITY;
				}
				// These live values are derived from config on each call, so repeated calls never
				// compound them, and ResetConfig undoes them.
				gameAgentMovement.liveconfig.gravity = gameAgentMovement.config.gravity / 2f;
				gameAgentMovement.liveconfig.antigravity = gameAgentMovement.config.antigravity / 2f;
				gameAgentMovement.liveconfig.allowCtrl = 0f;
				gameAgentMovement.liveconfig.fallSpeed = gameAgentMovement.config.fallSpeed / 2f;
				gameAgentMovement.moveState.config.getParented = true;
				gameAgentMovement.moveState.config.leaveEdges = true;
				gameAgentMovement.liveconfig.floorAcc = 0f;
				gameAgentMovement.liveconfig.floorBrake = 0f;
			}
		}
	}
} 
