/*
 * Exposes the two dashes as custom calls. Index 0 starts "dash-left" and index 1 starts
 * "dash-right", each with the position found by scanning the agent's registered jumps for a
 * GunZDash with that id.
 */
using UnityEngine;
using Nick;
using NASB_Nitro.Utils;

namespace NASB_Nitro.Management{
	internal class GunzDashCC : CustomCallMB{
		private string[] idarr;
		public override string[] GetIdArray() {
			if(idarr == null) {
				idarr = new string[] { "dash-left", "dash-right" };
			}
			return idarr;
		}

		public override void CallIndex(int i, GameAgent agent, GameInstance context) {
			// Indices other than 0 and 1 match no case and start nothing.
			switch((Direction)i){
				case Direction.LEFT:
					agent.jumps.StartJump("dash-left", fetchJumpIndex(agent.jumps, "dash-left"));
					break;
				case Direction.RIGHT:
					agent.jumps.StartJump("dash-right", fetchJumpIndex(agent.jumps, "dash-right"));
					break;
			}
		}

		private int fetchJumpIndex(GameAgentJumps jmps, string id) {
			for(int i = 0; i < jmps.registeredJumpsCount; i++) {
				if(jmps.registeredJumps[i] is GunZDash) {
					if((jmps.registeredJumps[i] as GunZDash).id == id) {
						return i;
					}
				}
			}
			// -1 means no GunZDash with that id is registered, and it is passed to StartJump
			// unchanged.
			return -1;
		}
	}
	internal enum Direction {
		LEFT, 
		RIGHT
	}
}
