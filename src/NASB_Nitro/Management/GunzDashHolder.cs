/*
 * Builds two dash jumps for a game agent and registers them under the ids "dash-left" and
 * "dash-right". Both read their speeds, multipliers and frame counts from the agent's named data
 * values, and both use a constant zero vertical direction. They differ only in how the horizontal
 * direction source is built. Each dash is bound to the agent and prepared before registration. Its
 * id must match the one GunzDashCC searches for when it starts a dash.
 */
using UnityEngine;
using Nick;
using BepInEx;
using HarmonyLib;

namespace NASB_Nitro.Management{
	internal class GunzDashHolder{
		public static void InitiateDashes(GameAgent ga) {
			GunZDash gd = new GunZDash();
			// The left dash's x direction is a LERP function over the agent's facing x, a constant
			// -1 and a constant 0, whereas the right dash reads facing x directly.
			gd.xDir = new FloatSourceContainer(new FSFunc { way = FSFunc.FuncWay.LERP, fsca = new FloatSourceContainer(new FSMovement { attr = FSMovement.Attributes.FACINGX }), fscb = new FloatSourceContainer(new FloatSource(-1)), fscc = new FloatSourceContainer(new FloatSource(0)) });
			gd.yDir = new FloatSourceContainer(new FloatSource(0));
			// Start and end speeds pass the named data value through a LERP function with
			// constants 2 and 0 rather than using it raw.
			gd.speedStart = new FloatSourceContainer(new FSFunc { way = FSFunc.FuncWay.LERP, fsca = new FloatSourceContainer(new FSData { id = "airDashSpeedStart" }), fscb = new FloatSourceContainer(new FloatSource(2)), fscc = new FloatSourceContainer(new FloatSource(0)) });
			gd.speedEnd = new FloatSourceContainer(new FSFunc { way = FSFunc.FuncWay.LERP, fsca = new FloatSourceContainer(new FSData{ id = "airDashSpeedEnd" }), fscb = new FloatSourceContainer(new FloatSource(2)), fscc = new FloatSourceContainer(new FloatSource(0)) });
			gd.speedUpMult = new FloatSourceContainer(new FSData { id = "airDashUpMult" });
			gd.speedDownMult = new FloatSourceContainer(new FSData { id = "airDashDownMult" });
			gd.frames = new FloatSourceContainer(new FSData { id = "airDashFrames" });
			gd.redirectFrames = new FloatSourceContainer(new FSData { id = "airDashRedirectFrames" });

			gd.agent = ga;

			GunZDash gDash = new GunZDash();
			gDash.xDir = new FloatSourceContainer(new FSMovement { attr = FSMovement.Attributes.FACINGX });
			gDash.yDir = new FloatSourceContainer(new FloatSource(0));
			gDash.speedStart = new FloatSourceContainer(new FSFunc { way = FSFunc.FuncWay.LERP, fsca = new FloatSourceContainer(new FSData { id = "airDashSpeedStart" }), fscb = new FloatSourceContainer(new FloatSource(2)), fscc = new FloatSourceContainer(new FloatSource(0)) });
			gDash.speedEnd = new FloatSourceContainer(new FSFunc { way = FSFunc.FuncWay.LERP, fsca = new FloatSourceContainer(new FSData { id = "airDashSpeedEnd" }), fscb = new FloatSourceContainer(new FloatSource(2)), fscc = new FloatSourceContainer(new FloatSource(0)) });
			gDash.speedUpMult = new FloatSourceContainer(new FSData { id = "airDashUpMult" });
			gDash.speedDownMult = new FloatSourceContainer(new FSData { id = "airDashDownMult" });
			gDash.frames = new FloatSourceContainer(new FSData { id = "airDashFrames" });
			gDash.redirectFrames = new FloatSourceContainer(new FSData { id = "airDashRedirectFrames" });
			gDash.agent = ga;

			// Both dashes are prepared with the agent before being registered.
			gd.PrepareJump(ga);
			gDash.PrepareJump(ga);

			// Each id is set before registration so that GunzDashCC's id search can find the dash.
			gd.id = "dash-left";
			ga.jumps.RegisterJump(gd);
			gDash.id = "dash-right";
			ga.jumps.RegisterJump(gDash);
		}
	}
}
