using HarmonyLib;
using Nick;
using UnityEngine;

namespace NASBNitro.Patches
{
    /// <summary>
    /// Harmony patch on the private-by-name FinishFates; the string must match the method name
    /// exactly or the patch silently finds nothing.
    /// </summary>
    [HarmonyPatch(typeof(CombatFate), "FinishFates")]
    internal class CombatFate_FinishFates
    {
        /// <summary>
        /// patches:
        /// - CombatFate.FinishFates => Changes the condition that controls when a fate gets "finished" to fix an oversight regarding proper handling of attack variants
        /// 
        /// Attack variants sometimes do not get "cancelled" properly which can leave fates getting stuck in an indeterminate state
        /// </summary>

        static bool Prefix(CombatFate __instance)
        {
            // Stops at whichever is smaller, list count or usedFates, so a stale usedFates larger
            // than the list never indexes past the end.
            for (int i = __instance.fateList.Count, x = 0; x < i && x < __instance.usedFates; x++)
            {
                CombatFate.Fate fate = __instance.fateList[x];
                // Low 15 bits of result must be nonzero; fates with no target or an empty hit
                // result are skipped.
                if (fate.ga != null && ((int)fate.result & 0x7fff) > 0)
                {
                    GameAgentCombat.CombatMessage combatmessage = fate.combatmessage;
                    combatmessage.result = fate.result;
                    combatmessage.hitlist = fate.hitlist;
                    combatmessage.hits = fate.hitlist.Count;
                    combatmessage.hurtlist = fate.hurtlist;
                    combatmessage.hurts = fate.hurtlist.Count;
                    fate.ga.CombatMessageAgent(combatmessage);
                }
            }

            // Returning false skips the original FinishFates entirely.
            return false;
        }
    }
}
