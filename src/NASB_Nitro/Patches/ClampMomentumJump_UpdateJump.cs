using HarmonyLib;
using Nick;
using NASB_Nitro.Management;
using UnityEngine;
namespace NASB_Nitro.Patches
{
    [HarmonyPatch(typeof(ClampMomentumJump), "UpdateJump")]
    internal class ClampMomentumJump_UpdateJump
    {
        /// <summary>
        /// Replaces UpdateJump entirely: returning false always skips the game's own method.
        /// </summary>
        public static bool Prefix(float dt, ClampMomentumJump __instance)
        {
            // Once the timer reaches its end nothing is updated, including the scratch values.
            if (__instance.timer >= __instance.timerEnd) return false;
            // The timer runs at 1.5 times real time, so the clamp phase ends sooner; a timerEnd of
            // 0.3 is reached after 0.2 seconds.
            __instance.timer += 1.5f * dt;
            __instance.speedClamp = new Vector2(Mathf.MoveTowards(__instance.speedClamp.x, -__instance.speedStart.x, dt), Mathf.MoveTowards(__instance.speedClamp.y, -__instance.speedStart.y, dt));
                GameAgentMovement gameAgentMovement;
            if (__instance.agent.TryGetMovement(out gameAgentMovement))
            {
                // Resistance is 5% of how far the current velocity exceeds the clamp in the facing
                // direction, and never negative.
                __instance.speedResist.x = 0.05f * __instance.sign * Mathf.Max(0f, gameAgentMovement.moveVel.x * __instance.sign - __instance.speedClamp.x * __instance.sign);
            }
            GameAgentData gameAgentData;
            // Without agent data the scratch slots are not written.
            if (!__instance.agent.TryGetData(out gameAgentData)) return false;
            // Scratch slots 9 to 15 hold the jump state each frame; the slot numbers must match
            // whatever reads them.
            gameAgentData.SetScratch(9, __instance.timer);
            gameAgentData.SetScratch(10, __instance.timerEnd);
            gameAgentData.SetScratch(11, __instance.speedStart.x);
            gameAgentData.SetScratch(12, __instance.speedClamp.x);
            gameAgentData.SetScratch(13, __instance.speedResist.x);
            gameAgentData.SetScratch(14, __instance.sign);
            gameAgentData.SetScratch(15, __instance.damage);
            return false;
        }
    }
}
