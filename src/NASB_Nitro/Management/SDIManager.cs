/*
 * Turns eight custom-call indices into small nudges through the agent's BasicMovement, with the
 * index choosing both the direction and the strength.
 */
using Nick;
using System;
using UnityEngine;
using NASB_Nitro.Utils;

namespace NASB_Nitro.Management{
	internal class SDIManager : CustomCallMB{

		private String[] idarr;
		public override string[] GetIdArray() {
			if(idarr == null) {
				idarr = new String[]{ "sdi_down", "sdi_up", "sdi_left", "sdi_right", "asdi_down", "asdi_up","asdi_left","asdi_right"};
			}
			return idarr;
		}

		private enum Direction {
			DOWN, UP, LEFT, RIGHT
		}
		public override void CallIndex(int i, GameAgent agent, GameInstance context) {
			// Indices 0 to 3 are the sdi ids and use half of SDI_AMOUNT, while 4 to 7 are the asdi
			// ids and use the full amount. i % 4 maps both groups to down, up, left and right; for
			// example, 6 ("asdi_left") gives LEFT at full strength.
			if(i > 3) {
				AttemptSDI((Direction)(i % 4), false, agent);
			} else {
				AttemptSDI((Direction)(i % 4), true, agent);
			}
		}

		private void AttemptSDI(Direction dir, bool halve, GameAgent ag) {
			Vector2 vect = new Vector2(0, 0);
			switch (dir) {
				case Direction.DOWN:
					vect.y = -1 * Consts.SDI_AMOUNT * (halve ? 0.5f : 1);
					break;
				case Direction.UP:
					vect.y = Consts.SDI_AMOUNT * (halve ? 0.5f : 1);
					break;
				case Direction.RIGHT:
					// The horizontal sign is +1 when the agent faces the requested side and -1
					// otherwise.
					vect.x = (ag.movement.direction == GameAgentMovement.Direction.RIGHT ? 1 : -1) * Consts.SDI_AMOUNT * (halve ? 0.5f : 1);
					break;
				case Direction.LEFT:
					vect.x = (ag.movement.direction == GameAgentMovement.Direction.LEFT ? 1 : -1) * Consts.SDI_AMOUNT * (halve ? 0.5f : 1);
					break;
			}
			ag.movement.BasicMovement(vect);
		}
	}
}
