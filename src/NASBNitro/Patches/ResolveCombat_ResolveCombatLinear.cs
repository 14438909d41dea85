using System;
using System.Linq;
using HarmonyLib;
using Nick;
using UnityEngine;

namespace NASBNitro.Patches
{
    /// <summary>
    /// Replaces the game's per-frame combat resolution. The prefix returns false, so the original
    /// method body never runs and everything it did must happen here.
    /// </summary>
    [HarmonyPatch(typeof(ResolveCombat), "ResolveCombatLinear")]
    class ResolveCombat_ResolveCombatLinear
    {
        /// <summary>
        /// Runs in four passes over one shared set of per-agent arrays: build data and overlap
        /// lists, mark projectiles that will be grabbed or destroyed, resolve each overlapping
        /// pair, then settle grabs. Each later pass reads flags the earlier ones wrote, so the
        /// passes cannot be reordered.
        /// </summary>
        static unsafe bool Prefix(GameAgent[] agents, GameInstance context, ResolveCombat __instance)
        {
            int index = -1;
            int index2 = -1;
            int index3 = -1;
            GameAgentAttack value = default;
            CombatFate fates = context.fates;
            fates.BeginFates();
            int num = 0;
            // At most 64 agents take part; any beyond that are never given combat data or a combat
            // index this frame. num always equals i here, so combatLoops[i] and combatData[num]
            // refer to the same slot.
            for (int i = 0; i < agents.Length && i < 64; i++)
            {
                agents[i].UpdateCombatBBoxes();
                __instance.combatData[num] = agents[i].GetCombatInfo(num);
                ref ResolveCombat.CombatData ptr = ref __instance.combatData[num];
                __instance.combatHasBbox[num] = ptr.hasCombatBBox;
                __instance.combatBboxes[num] = ptr.combatBBox;
                __instance.combatProjectileGettingGrabbed[num] = false;
                __instance.combatProjectileGettingDestroyed[num] = false;
                // An agent is "projectile useful" only if it has an attack with at least one
                // hitbox. It is "generally useful" if it can hit or be hit, so a pure hurtbox
                // agent still enters the overlap lists.
                __instance.combatProjectileUseful[num] = (ptr.hasAttack && ptr.hitboxCount > 0);
                __instance.combatGeneralUseful[num] = (__instance.combatProjectileUseful[num] || (ptr.hasHurtset && ptr.hurtboxCount > 0));
                __instance.combatLoops[i] = default(ResolveCombat.AgentLoop);
                int num2 = num;
                num = num2 + 1;
                // The combat index is the slot in the per-frame arrays. Later passes compare
                // combat indices to pick one side of a pair for shared effects.
                agents[i].combatIndex = num2;
            }
            for (int j = 0; j < num; j++)
            {
                if (__instance.combatHasBbox[j] && __instance.combatGeneralUseful[j])
                {
                    ResolveCombat.AgentLoop agentLoop = __instance.combatLoops[j];
                    // Each agent records at most 15 neighbours. Indices are stored as bytes, which
                    // holds because there are at most 64 agents. When a list is full, later
                    // overlaps are dropped for that agent only.
                    for (int k = j + 1; k < num && agentLoop.length < 15; k++)
                    {
                        if (__instance.combatHasBbox[k] && __instance.combatGeneralUseful[k] && __instance.combatBboxes[j].Intersects(__instance.combatBboxes[k]))
                        {
                            agentLoop.indices[agentLoop.length] = (byte)k;
                            agentLoop.length++;
                            // The pair is written into both agents' lists, so the main pass visits
                            // every overlapping pair twice, once from each side. The back-link is
                            // skipped when the other list is full, which can leave a pair that
                            // only one side sees.
                            ResolveCombat.AgentLoop agentLoop2 = __instance.combatLoops[k];
                            if (agentLoop2.length < 15)
                            {
                                agentLoop2.indices[agentLoop2.length] = (byte)j;
                                agentLoop2.length++;
                                // AgentLoop is copied out, edited and written back. Editing the
                                // copy alone would not change the stored list.
                                __instance.combatLoops[k] = agentLoop2;
                            }
                        }
                    }
                    __instance.combatLoops[j] = agentLoop;
                }
            }
            // Cleared up front as well as at the end, so a frame that stopped early cannot leave
            // stale grabs behind.
            __instance.potentialGrabs.Clear();
            // Pre-pass over attacker pairs. It only marks projectiles that are about to be grabbed
            // or destroyed. Both sides of a pair in the main pass must see these flags, whichever
            // of them is visited first.
            for (int l = 0; l < num; l++)
            {
                ResolveCombat.AgentLoop agentLoop3 = __instance.combatLoops[l];
                if (agentLoop3.length <= 0 || !__instance.combatProjectileUseful[l])
                {
                    continue;
                }
                ref ResolveCombat.CombatData ptr2 = ref __instance.combatData[l];
                for (int m = 0; m < agentLoop3.length; m++)
                {
                    int num3 = 0;
                    num3 = agentLoop3.indices[m];
                    if (__instance.combatProjectileUseful[num3])
                    {
                        ref ResolveCombat.CombatData ptr3 = ref __instance.combatData[num3];
                        bool num4 = GameRules.EnemyTeams(ptr2.attackTeam, ptr3.attackTeam);
                        bool flag = GameRules.EnemyTeams(ptr2.attackTeam, ptr3.defendTeam);
                        // True when this side cannot act on the other: it has no hitboxes, or its
                        // attack already ignores the other agent's context order because it hit it
                        // earlier.
                        bool flag2 = ptr2.hitboxCount == 0 || ptr2.atk.Ignores(ptr3.contextOrder);
                        bool num5 = ptr3.hitboxCount == 0 || ptr3.atk.Ignores(ptr2.contextOrder);
                        if (!flag2 || !num5)
                        {
                            // Hitbox-on-hitbox contact between enemy attack teams. Both sides must
                            // still be able to act.
                            bool num6 = !flag2 && !num5 && num4 && ptr2.hitboxCount > 0 && ptr3.hitboxCount > 0 && ptr2.atkBBox.Intersects(ptr3.atkBBox);
                            // Only a projectile on the receiving side can be grabbed or destroyed
                            // by another attack.
                            if (num6 && ptr3.isProjectile)
                            {
                                HitBox ptr4 = null;
                                HitBox ptr5 = null;
                                int ptr6 = -1;
                                ResolveCombat.ATKHIT aTKHIT = (flag2 || !num6) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackGrabsAttack(ptr2.atk, ptr3.atk, ptr3.invincible, ptr2.hitboxCount, ptr3.hitboxCount, ref ptr4, ref ptr5, ref ptr6, ptr2.direction, ptr2.center, ptr3.center, ptr3.grounded, ptr3.grabInvulnerability, ptr3.grabType);
                                // A grab on a projectile shows up as Armor or Block. It counts
                                // only if the projectile is on an enemy defend team and allows
                                // being grabbed.
                                if ((aTKHIT == ResolveCombat.ATKHIT.Armor || aTKHIT == ResolveCombat.ATKHIT.Block) && flag && ptr3.getGrabbed)
                                {
                                    __instance.combatProjectileGettingGrabbed[num3] = true;
                                }
                                Vector3 ptr7 = Vector3.zero;
                                AtkProp.Direction ptr8 = AtkProp.Direction.Stop;
                                bool ptr9 = false;
                                bool ptr10 = false;
                                float ptr11 = 0f;
                                float ptr12 = 0f;
                                // The projectile's attack is passed first, so a Destroyed result
                                // means this projectile loses the clash.
                                ResolveCombat.ATKINTERACT aTKINTERACT = (!num4 || flag2 || num5 || !num6) ? ResolveCombat.ATKINTERACT.NotHit : __instance.AttackInteractionProjectile(ptr3.atk, ptr2.atk, ptr3.hitboxCount, ptr2.hitboxCount, ptr3.projectileLevel, ptr2.projectileLevel, ref ptr7, ref ptr10, ref ptr8, ref ptr9, ref ptr11, ref ptr12);
                                if (aTKINTERACT == ResolveCombat.ATKINTERACT.Destroyed)
                                {
                                    __instance.combatProjectileGettingDestroyed[num3] = true;
                                }
                            }
                        }
                    }
                }
            }
            // Main pass. For agent n (ptr13) against each overlapping agent (ptr14), it fills n's
            // fate: hits it deals, hurts it takes, clash outcomes and a grab candidate.
            for (int n = 0; n < num; n++)
            {
                ResolveCombat.AgentLoop agentLoop4 = __instance.combatLoops[n];
                if (agentLoop4.length <= 0)
                {
                    continue;
                }
                ref ResolveCombat.CombatData ptr13 = ref __instance.combatData[n];
                // Set when n is hit cleanly this frame. A hit agent does not register a grab.
                bool flag3 = false;
                int num7 = -1;
                // Distance to the current grab candidate. num7 holds its combat index, or -1 if
                // there is none.
                float num8 = float.MaxValue;
                for (int num9 = 0; num9 < agentLoop4.length; num9++)
                {
                    int num10 = 0;
                    num10 = agentLoop4.indices[num9];
                    ref ResolveCombat.CombatData ptr14 = ref __instance.combatData[num10];
                    bool num11 = GameRules.EnemyTeams(ptr13.attackTeam, ptr14.attackTeam);
                    bool num12 = GameRules.EnemyTeams(ptr13.attackTeam, ptr14.defendTeam);
                    bool num13 = GameRules.EnemyTeams(ptr13.defendTeam, ptr14.attackTeam);
                    bool num14 = ptr13.hitboxCount == 0 || ptr13.atk.Ignores(ptr14.contextOrder);
                    bool num15 = ptr14.hitboxCount == 0 || ptr14.atk.Ignores(ptr13.contextOrder);
                    if (num14 && num15)
                    {
                        continue;
                    }
                    // n's hitbox reaches the other agent's hurtbox. num17 is the reverse, and
                    // num18 is hitbox against hitbox.
                    bool num16 = !num14 && num12 && ptr13.hitboxCount > 0 && ptr14.hurtboxCount > 0 && ptr13.atkBBox.Intersects(ptr14.hrtBBox);
                    bool num17 = !num15 && num13 && ptr14.hitboxCount > 0 && ptr13.hurtboxCount > 0 && ptr14.atkBBox.Intersects(ptr13.hrtBBox);
                    bool num18 = !num14 && !num15 && num11 && ptr13.hitboxCount > 0 && ptr14.hitboxCount > 0 && ptr13.atkBBox.Intersects(ptr14.atkBBox);
                    // Attack interactions such as clangs only happen when both sides have a hitbox
                    // that interacts or grabs.
                    bool interacting = num18 && (ptr13.hasInteractingHitbox || ptr13.atk.hasGrabbingHitbox) && (ptr14.hasInteractingHitbox || ptr14.atk.hasGrabbingHitbox);
                    if (!(num16 || num17 || num18))
                    {
                        continue;
                    }
                    // Takes the fate by value. It has to go back through ReturnFate at the end of
                    // this pair, or the changes are lost.
                    CombatFate.Fate fate = fates.GetFate(ptr13.agent, ref index);
                    GameAgentCombat.CombatMessage combatMessage = fate.combatmessage;
                    Vector3 ptr15 = Vector3.zero;
                    AtkProp.Direction ptr16 = AtkProp.Direction.Stop;
                    bool ptr17 = false;
                    bool ptr18 = false;
                    bool ptr19 = false;
                    float ptr20 = 0f;
                    float ptr21 = 0f;
                    // Other side's attack against n's attack. This tells what happens to the other
                    // agent's attack.
                    ResolveCombat.ATKINTERACT aTKINTERACT = (!num11 || num14 || num15 || !interacting) ? ResolveCombat.ATKINTERACT.NotHit : __instance.AttackInteraction(ptr14.atk, ptr13.atk, ptr14.hitboxCount, ptr13.hitboxCount, ptr14.projectileLevel, ptr13.projectileLevel, ref ptr15, ref ptr19, ref ptr16, ref ptr17, ref ptr20, ref ptr21);
                    // Pre-pass flags override the computed interaction. Grabbed is applied after
                    // Destroyed, so Grabbed wins if both flags are set.
                    if (__instance.combatProjectileGettingDestroyed[num10])
                    {
                        aTKINTERACT = ResolveCombat.ATKINTERACT.Destroyed;
                    }
                    if (__instance.combatProjectileGettingGrabbed[num10])
                    {
                        aTKINTERACT = ResolveCombat.ATKINTERACT.Grabbed;
                    }
                    // Roles swapped: this result tells what happens to n. The hitpoint, direction,
                    // lag and damage outputs are shared with the earlier call, so the later call's
                    // values are the ones used. Only the two "other side" flags differ between the
                    // calls.
                    ResolveCombat.ATKINTERACT aTKINTERACT2 = (!num11 || num14 || num15 || !interacting) ? ResolveCombat.ATKINTERACT.NotHit : __instance.AttackInteraction(ptr13.atk, ptr14.atk, ptr13.hitboxCount, ptr14.hitboxCount, ptr13.projectileLevel, ptr14.projectileLevel, ref ptr15, ref ptr18, ref ptr16, ref ptr17, ref ptr20, ref ptr21);
                    if (__instance.combatProjectileGettingDestroyed[n])
                    {
                        aTKINTERACT2 = ResolveCombat.ATKINTERACT.Destroyed;
                    }
                    if (__instance.combatProjectileGettingGrabbed[n])
                    {
                        aTKINTERACT2 = ResolveCombat.ATKINTERACT.Grabbed;
                    }
                    // A projectile whose attack met any interaction cannot also hit n's hurtbox
                    // this frame.
                    bool flag4 = aTKINTERACT != ResolveCombat.ATKINTERACT.NotHit && ptr14.isProjectile;
                    HitBox ptr4;
                    HurtBox ptr5;
                    // n hits the other agent's hurtbox only if n's own attack was not stopped in a
                    // clash and the target is not a projectile being grabbed.
                    if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.NotHit && num16 && !__instance.combatProjectileGettingGrabbed[num10])
                    {
                        // Two projectiles never hurt each other.
                        if (!ptr13.isProjectile || !ptr14.isProjectile)
                        {
                            // The standard hit path runs only when the first hitbox deals
                            // damage. Attacks with no damage and no knockback take the special
                            // path below instead.
                            if(ptr13.atk.GetHitBox(0).prop.dmg > 0)
                            {
                                HitBox ptr24 = null;
                                HurtBox ptr25 = null;
                                int ptr34 = -1;
                                // Passes false for grabbing, so this call only asks whether the
                                // hitbox lands, not whether it grabs.
                                ResolveCombat.ATKHIT aTKHIT4 = (!num14) ? __instance.AttackOnHurtSet(ptr13.atk, ptr14.hrt, ptr14.invincible, ptr13.hitboxCount, ptr14.hurtboxCount, ref ptr24, ref ptr25, ref ptr34, ptr13.direction, ptr13.center, ptr14.center, ptr14.grounded, false, 0, default(AtkProp.GrabType)) : ResolveCombat.ATKHIT.NotHit;
                                if (aTKHIT4 > ResolveCombat.ATKHIT.NotHit)
                                {
                                    ref CombatFate.EndResult reference = ref fate.result;
                                    reference |= CombatFate.EndResult.Hit;
                                    // Marks the target as already hit so this attack does not hit
                                    // it again on later frames.
                                    ptr13.atk.ReadyIgnore(ptr14.contextOrder);
                                    bool ptr32 = false;
                                    bool ptr33 = false;
                                    if (aTKHIT4 == ResolveCombat.ATKHIT.Block && !ptr24.prop.unblockable)
                                    {
                                        // Block quality depends on block timing and held direction
                                        // relative to the attacker. Only an agent with combat
                                        // state can block well or perfectly.
                                        ResolveCombat.BlockQuality blockQuality = __instance.GetBlockQuality(context.gpSettings.blockTimingWindow, ptr14.blockTimingFrames, ptr14.blockHoldVertical, ptr14.blockHoldHorizontal, ptr24.prop.dir, ptr14.center, ptr13.center, (int)ptr13.direction);
                                        if (ptr14.hasCombat && blockQuality > ResolveCombat.BlockQuality.Missed)
                                        {
                                            ptr32 = true;
                                            ptr33 = blockQuality == ResolveCombat.BlockQuality.Perfect;
                                            if (ptr33)
                                            {
                                                // Hitlag for n, the attacker, on a perfect block.
                                                // Projectiles use their own setting.
                                                combatMessage.lag = Mathf.Max(combatMessage.lag, (!ptr13.isProjectile) ? context.gpSettings.blockPerfectLagFrames : context.gpSettings.blockProjectilePerfectLagFrames);
                                                context.fx.SpawnFX(__instance.perfectBlockFX, ptr24.cb.IntersectPointAccurateOnRadius(ptr25.cb, ptr25.cb.Radius), Vector3.forward, 1f);
                                            }
                                            else
                                            {
                                                context.fx.SpawnFX(__instance.wellBlockFX, ptr24.cb.IntersectPointAccurateOnRadius(ptr25.cb, ptr25.cb.Radius), Vector3.forward, 1f);
                                            }
                                        }
                                        else
                                        {
                                            context.fx.SpawnFX(__instance.blockFX, ptr24.cb.IntersectPointAccurateOnRadius(ptr25.cb, ptr25.cb.Radius), Vector3.forward, 1f);
                                        }



                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr24.prop.blocklag);
                                        
                                    }
                                    else if (aTKHIT4 == ResolveCombat.ATKHIT.Invincible && !ptr24.prop.pierceinvincible)
                                    {
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr24.prop.hitlagself);
                                        context.fx.SpawnFX(__instance.invincibleFX, ptr24.cb.IntersectPointAccurateOnRadius(ptr25.cb, ptr25.cb.Radius), Vector3.forward, 1f);
                                        context.sfxhandler.PlaySFX(__instance.invincibleSFX, context.NextFrameIndex - 1);
                                    }
                                    else if (ptr34 >= 0)
                                    {
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr24.prop.hitlagself);
                                        ptr13.atk.SpawnFX(ptr34, ptr24.cb.IntersectPointAccurateOnRadius(ptr25.cb, ptr25.cb.Radius), Vector3.right * ptr13.direction);
                                        ptr13.atk.PlaySFX(ptr34);
                                        if (ptr14.isPlayer)
                                        {
                                            float num19 = ptr24.prop.dmgtot(context);
                                            context.stats.Damage(ptr13.playerIndex, ptr14.playerIndex, num19);
                                            // Records the moment the target crosses its critical
                                            // damage threshold. The stat fires only when the old
                                            // damage is below the threshold and the new total
                                            // reaches it. For example, threshold 100, damage 95
                                            // and a 10 damage hit enter critical. At damage 100 it
                                            // does not fire again.
                                            if (ptr14.damage < ptr14.criticalDamage && ptr14.damage + num19 >= ptr14.criticalDamage)
                                            {
                                                context.stats.EnterCritDamage(ptr14.playerIndex);
                                            }
                                        }
                                    }
                                    // Records the hit on n's fate. Each side's own fate applies
                                    // the matching hurt when the pair is visited from the other
                                    // side.
                                    __instance.AddHit(fate.hitlist, aTKHIT4, ptr32, ptr33, ptr24, ptr25, ptr13.position, ptr14.position, ptr13.direction, ref ptr13, ref ptr14);
                                }
                            }
                        }
                    }
                    // Special case: n's first hitbox has zero damage and zero knockback, touches
                    // an enemy hitbox that neither attack ignores, and the other attack did nothing
                    // to n's attack. This counts as a hit with a parry-style effect instead of a
                    // clash, once per target like a normal hit.
                    if (aTKINTERACT == ResolveCombat.ATKINTERACT.NotHit && num18 && ptr13.atk.GetHitBox(0).prop.dmg == 0 && ptr13.atk.GetHitBox(0).prop.knockback == 0)
                    {
                        // Skipped when n's own attack was stopped by a non-projectile, and for
                        // grabbing attacks.
                        if (((aTKINTERACT2 == ResolveCombat.ATKINTERACT.NotHit) || ptr14.isProjectile) && !ptr13.atk.hasGrabbingHitbox)
                        {
                            executeAangCode(ref fate, ref combatMessage, context, ref ptr13, ref ptr14, ptr15, ref __instance);
                            ptr13.atk.ReadyIgnore(ptr14.contextOrder);
                        }



                    }

                 

                    ptr4 = null;
                    ptr5 = null;

                    
                    // n gets hurt by the other agent, unless that agent's attack was already used
                    // up in an interaction or it is a projectile being destroyed or grabbed.
                    if (aTKINTERACT == ResolveCombat.ATKINTERACT.NotHit && num17 && !flag4 && !__instance.combatProjectileGettingDestroyed[num10] && !__instance.combatProjectileGettingGrabbed[num10])
                    {
                        if (!ptr13.isProjectile || !ptr14.isProjectile)
                        {
                            int ptr35 = -1;

                            ResolveCombat.ATKHIT aTKHIT4 = (!num15) ? __instance.AttackOnHurtSet(ptr14.atk, ptr13.hrt, ptr13.invincible, ptr14.hitboxCount, ptr13.hurtboxCount, ref ptr4, ref ptr5, ref ptr35, ptr14.direction, ptr14.center, ptr13.center, ptr13.grounded, false, 0, default(AtkProp.GrabType)) : ResolveCombat.ATKHIT.NotHit;
                            if (aTKHIT4 > ResolveCombat.ATKHIT.NotHit)
                            {
                                int totalArmor = ptr5.TotalArmor;
                                // Launcher state applies only if the launcher's armor level
                                // reaches the hurtbox's total armor. A negative total armor never
                                // qualifies.
                                if (ptr4.prop.launcher && ptr4.prop.launcharmorlevel >= totalArmor && totalArmor >= 0)
                                {
                                    ref CombatFate.EndResult reference2 = ref fate.result;
                                    reference2 |= CombatFate.EndResult.LauncherHitAndNotBlocked;
                                }
                                bool ptr22 = false;
                                bool ptr23 = false;
                                if (aTKHIT4 == ResolveCombat.ATKHIT.Block && !ptr4.prop.unblockable)
                                {
                                    ref CombatFate.EndResult reference3 = ref fate.result;
                                    reference3 |= CombatFate.EndResult.Blocked;
                                    Vector2 vector = GameRules.BlockPushDirection(ptr14.position.x, ptr13.position.x, ptr13.direction);
                                    ResolveCombat.BlockQuality blockQuality2 = __instance.GetBlockQuality(context.gpSettings.blockTimingWindow, ptr13.blockTimingFrames, ptr13.blockHoldVertical, ptr13.blockHoldHorizontal, ptr4.prop.dir, ptr13.center, ptr14.center, (int)ptr14.direction);
                                    // A good block cuts push and stun by the game's reduce
                                    // factors. A perfect block gives no push and only a minimal
                                    // stun.
                                    if (ptr13.hasCombat && blockQuality2 > ResolveCombat.BlockQuality.Missed)
                                    {
                                        ptr22 = true;
                                        ptr23 = blockQuality2 == ResolveCombat.BlockQuality.Perfect;
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.blocklag);
                                        if (ptr23)
                                        {
                                            combatMessage.lag = Mathf.Max(combatMessage.lag, ptr14.isProjectile ? context.gpSettings.blockProjectilePerfectLagFrames : context.gpSettings.blockPerfectLagFrames);
                                            combatMessage.stunFrames = Mathf.Max(combatMessage.stunFrames, 0.1f);
                                        }
                                        else
                                        {
                                            combatMessage.pushVel += vector * ptr4.prop.blockpush * context.gpSettings.blockGoodReducePush;
                                            combatMessage.stunFrames = Mathf.Max(combatMessage.stunFrames, ptr4.prop.blockstun * context.gpSettings.blockGoodReduceStun);
                                        }
                                    }
                                    else
                                    {
                                        combatMessage.pushVel += vector * ptr4.prop.blockpush;
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.blocklag);
                                        combatMessage.stunFrames = Mathf.Max(combatMessage.stunFrames, ptr4.prop.blockstun);
                                    }
                                }
                                else if (aTKHIT4 == ResolveCombat.ATKHIT.Invincible && !ptr4.prop.pierceinvincible)
                                {
                                    combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.hitlag);
                                }
                                else if (ptr35 >= 0)
                                {
                                    // A clean hit on n. It also stops n from registering a grab
                                    // this frame.
                                    flag3 = true;
                                    ref CombatFate.EndResult reference4 = ref fate.result;
                                    reference4 |= CombatFate.EndResult.Hurt;
                                    combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.hitlag);
                                }
                                __instance.AddHurt(fate.hurtlist, aTKHIT4, ptr22, ptr23, ptr4, ptr5, ptr14.position, ptr13.position, ptr14.direction, ref ptr14, ref ptr13);
                            }
                            ref CombatFate.EndResult reference5 = ref fate.result;
                            // Set whenever the hurt check ran, even with no hit, so the fate
                            // rechecks hurt pointers.
                            reference5 |= CombatFate.EndResult.CheckHurtPointers;
                        }
                    }
                    // Any interaction with n's attack marks the other agent as ignored and adds
                    // clang lag. Power clangs use the longer setting.
                    if (aTKINTERACT2 != ResolveCombat.ATKINTERACT.NotHit)
                    {
                        if (ptr13.hasAttack)
                        {
                            ptr13.atk.ReadyIgnore(ptr14.contextOrder);
                        }
                        combatMessage.lag = Mathf.Max(combatMessage.lag, (aTKINTERACT2 == ResolveCombat.ATKINTERACT.PowerClang) ? context.gpSettings.clangPowerLagFrames : context.gpSettings.clangLagFrames);
                        ref CombatFate.EndResult reference6 = ref fate.result;
                        reference6 |= CombatFate.EndResult.CheckHurtPointers;
                    }
                    switch (aTKINTERACT2)
                    {
                        case ResolveCombat.ATKINTERACT.Clang:
                        case ResolveCombat.ATKINTERACT.PowerClang:
                            {
                                ref CombatFate.EndResult reference9 = ref fate.result;
                                reference9 |= CombatFate.EndResult.Clang;
                                // Pushes the two clashing attacks apart by half their horizontal
                                // overlap. For example, widths 2 and 4 give a half-sum of 3. With
                                // centres 1 apart, the overlap is 3 − 1 = 2, so n is pushed 1 away
                                // from the other agent. If the centres are equal, n is pushed
                                // against its own facing.
                                float num2 = (ptr13.atkBBox.width + ptr14.atkBBox.width) * 0.5f;
                                float num3 = Mathf.Abs((ptr13.atkBBox.center - ptr14.atkBBox.center).x);
                                Vector2 vector4 = new Vector2((num2 - num3) * 0.5f * ((ptr13.center.x == ptr14.center.x) ? (0f - ptr13.direction) : ((ptr13.center.x > ptr14.center.x) ? 1f : (-1f))), 0f);
                                combatMessage.pushVel += vector4;
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Rebound:
                            {
                                ref CombatFate.EndResult reference2 = ref fate.result;
                                reference2 |= CombatFate.EndResult.Rebound;
                                combatMessage.reboundFrames = Mathf.Max(combatMessage.reboundFrames, context.gpSettings.normalBeatByPowerReboundFrames);
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Redirected:
                            {
                                ref CombatFate.EndResult reference18 = ref fate.result;
                                reference18 |= CombatFate.EndResult.Redirect;
                                Vector2 redirect = Vector2.zero;
                                // Horizontal redirect is either away from the redirecting agent or
                                // along that agent's facing, as the interaction chose.
                                if (ptr17)
                                {
                                    redirect.x = Mathf.Sign(ptr13.center.x - ptr14.center.x);
                                }
                                else
                                {
                                    redirect.x = ptr14.direction;
                                }
                                switch (ptr16)
                                {
                                    case AtkProp.Direction.Stop:
                                        redirect.y = 0f;
                                        break;
                                    case AtkProp.Direction.Up:
                                        redirect.y = 1f;
                                        break;
                                    case AtkProp.Direction.Down:
                                        redirect.y = -1f;
                                        break;
                                }
                                combatMessage.redirect = redirect;
                                // Records who redirected the attack, so later hits can be credited
                                // to that player and team.
                                combatMessage.redirectPlayerIndex = ptr14.playerIndex;
                                combatMessage.redirectPlayerTeam = ptr14.attackTeam;
                                combatMessage.redirectPlayerGameTeam = ptr14.gameTeam;
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Redeflected:
                            {
                                ref CombatFate.EndResult reference13 = ref fate.result;
                                reference13 |= CombatFate.EndResult.Spinout;
                                // Spinout turns n toward the other agent, or the reverse of the
                                // other's facing when their centres match. Reflected below uses
                                // the opposite signs.
                                combatMessage.turn = Mathf.RoundToInt((ptr14.center.x == ptr13.center.x) ? (ptr14.direction * -1f) : ((ptr14.center.x > ptr13.center.x) ? 1 : (-1)));
                                combatMessage.lag = Mathf.Max(combatMessage.lag, ptr20);
                                combatMessage.damage = Mathf.Max(combatMessage.damage, ptr21);
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Restunned:
                            {
                                ref CombatFate.EndResult reference10 = ref fate.result;
                                reference10 |= CombatFate.EndResult.Stun;
                                combatMessage.lag = Mathf.Max(combatMessage.lag, ptr20);
                                combatMessage.damage = Mathf.Max(combatMessage.damage, ptr21);
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Reflected:
                            {
                                ref CombatFate.EndResult reference14 = ref fate.result;
                                reference14 |= CombatFate.EndResult.Stun;
                                ref CombatFate.EndResult reference15 = ref fate.result;
                                reference15 |= CombatFate.EndResult.SingleStunTurn;
                                combatMessage.turn = Mathf.RoundToInt((ptr14.center.x == ptr13.center.x) ? ((float)ptr14.direction) : ((ptr14.center.x > ptr13.center.x) ? (-1) : 1));
                                combatMessage.lag = Mathf.Max(combatMessage.lag, ptr20);
                                combatMessage.damage = Mathf.Max(combatMessage.damage, ptr21);
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Destroyed:
                            {
                                ref CombatFate.EndResult reference12 = ref fate.result;
                                reference12 |= CombatFate.EndResult.ProjectileDestroyed;
                                break;
                            }
                    }
                    // Each pair is visited from both sides. Effects and sounds play only from the
                    // side with the lower combat index, so they are not doubled.
                    if (ptr13.combatIndex < ptr14.combatIndex)
                    {
                        if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.Clang || aTKINTERACT == ResolveCombat.ATKINTERACT.Clang)
                        {
                            context.fx.SpawnFX(__instance.clangFX, ptr15, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.clangSFX, context.NextFrameIndex - 1);
                        }
                        if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.PowerClang || aTKINTERACT == ResolveCombat.ATKINTERACT.PowerClang)
                        {
                            context.fx.SpawnFX(__instance.powerClangFX, ptr15, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.powerClangSFX, context.NextFrameIndex - 1);
                        }
                        if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.Rebound || aTKINTERACT == ResolveCombat.ATKINTERACT.Rebound)
                        {
                            context.fx.SpawnFX(__instance.reboundFX, ptr15, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.reboundSFX, context.NextFrameIndex - 1);
                        }
                        if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.Redeflected || aTKINTERACT == ResolveCombat.ATKINTERACT.Redeflected)
                        {
                            context.fx.SpawnFX(__instance.spinoutFX, ptr15, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.spinoutSFX, context.NextFrameIndex - 1);
                        }
                        if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.Restunned || aTKINTERACT == ResolveCombat.ATKINTERACT.Restunned)
                        {
                            context.fx.SpawnFX(__instance.stunFX, ptr15, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.stunSFX, context.NextFrameIndex - 1);
                        }
                        if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.Reflected || aTKINTERACT == ResolveCombat.ATKINTERACT.Reflected)
                        {
                            context.fx.SpawnFX(__instance.stunTurnFX, ptr15, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.stunTurnSFX, context.NextFrameIndex - 1);
                        }
                        if (aTKINTERACT2 == ResolveCombat.ATKINTERACT.Redirected || aTKINTERACT == ResolveCombat.ATKINTERACT.Redirected)
                        {
                            context.sfxhandler.PlaySFX(__instance.redirectSFX, context.NextFrameIndex - 1);
                        }
                    }
                    bool vulnerable = false;
                    HitBox ptr26 = null;
                    HurtBox ptr27 = null;
                    int ptr28 = -1;
                    // Grab checks, with grabbing enabled this time. aTKHIT2 is n grabbing the
                    // other agent, and aTKHIT3 is the other agent grabbing n.
                    ResolveCombat.ATKHIT aTKHIT2 = (num14 || !num16) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackOnHurtSet(ptr13.atk, ptr14.hrt, ptr14.invincible, ptr13.hitboxCount, ptr14.hurtboxCount, ref ptr26, ref ptr27, ref ptr28, ptr13.direction, ptr13.center, ptr14.center, ptr14.grounded, true, ptr14.grabInvulnerability, ptr14.grabType);
                    HitBox ptr29 = null;
                    HurtBox ptr30 = null;
                    int ptr31 = -1;
                    ResolveCombat.ATKHIT aTKHIT3 = (num15 || !num17) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackOnHurtSet(ptr14.atk, ptr13.hrt, ptr13.invincible, ptr14.hitboxCount, ptr13.hurtboxCount, ref ptr29, ref ptr30, ref ptr31, ptr14.direction, ptr14.center, ptr13.center, ptr13.grounded, true, ptr13.grabInvulnerability, ptr13.grabType);
                    bool num20 = (aTKHIT2 == ResolveCombat.ATKHIT.Armor || aTKHIT2 == ResolveCombat.ATKHIT.Block) && num12 && ptr14.getGrabbed;
                    bool flag5 = (aTKHIT3 == ResolveCombat.ATKHIT.Armor || aTKHIT3 == ResolveCombat.ATKHIT.Block) && num13 && ptr13.getGrabbed;
                    // Mutual grabs cancel into a grab clang: both rebound and are pushed apart.
                    if ((num20 && flag5) || (aTKHIT2 == ResolveCombat.ATKHIT.Grabbed && aTKHIT3 == ResolveCombat.ATKHIT.Grabbed))
                    {
                        ref CombatFate.EndResult reference7 = ref fate.result;
                        reference7 |= CombatFate.EndResult.Rebound;
                        combatMessage.reboundFrames = Mathf.Max(combatMessage.reboundFrames, context.gpSettings.grabClangReboundFrames);
                        Vector2 vector3 = GameRules.BlockPushDirection(ptr14.position.x, ptr13.position.x, ptr13.direction);
                        combatMessage.pushVel += vector3 * context.gpSettings.grabClangPush;
                        ptr13.atk.ReadyIgnore(ptr14.contextOrder);

                        ptr15 = __instance.GrabIntersectPoint(ptr13.atk, ptr14.atk, ptr13.hitboxCount, ptr14.hitboxCount);
                        // A zero point means no grab intersection was found, so the midpoint of
                        // the centres is used.
                        if (ptr15 == Vector3.zero)
                        {
                            ptr15 = (ptr13.center + ptr14.center) * 0.5f;
                        }
                        if (ptr13.combatIndex < ptr14.combatIndex)
                        {
                            context.fx.SpawnFX(__instance.grabClangFX, ptr15, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.grabClangSFX, context.NextFrameIndex - 1);
                        }
                    }
                    else if (num20)
                    {
                        vulnerable = true;
                    }
                    // Projectiles are grabbed through their attack hitboxes, not through
                    // hurtboxes, so the grab check is redone against the attack.
                    if (ptr14.isProjectile)
                    {
                        ptr26 = null;
                        ptr29 = null;
                        ptr28 = -1;
                        aTKHIT2 = ((num14 || !num18) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackGrabsAttack(ptr13.atk, ptr14.atk, ptr14.invincible, ptr13.hitboxCount, ptr14.hitboxCount, ref ptr26, ref ptr29, ref ptr28, ptr13.direction, ptr13.center, ptr14.center, ptr14.grounded, ptr14.grabInvulnerability, ptr14.grabType));
                        num20 = ((aTKHIT2 == ResolveCombat.ATKHIT.Armor || aTKHIT2 == ResolveCombat.ATKHIT.Block) && num12 && ptr14.getGrabbed);
                        if (num20)
                        {
                            vulnerable = true;
                        }
                    }
                    // A projectile being destroyed cannot also be grabbed.
                    if (__instance.combatProjectileGettingDestroyed[num10])
                    {
                        vulnerable = false;
                    }
                    // Keeps the grab target for n. The first candidate is always taken, and later
                    // ones replace it only when nearer than the stored distance.
                    if (vulnerable)
                    {
                        if (num7 == -1)
                        {
                            num8 = (ptr14.center - ptr13.center).magnitude;
                            num7 = ptr14.combatIndex;
                        }
                        else
                        {
                            float num21 = (ptr14.center - ptr13.center).magnitude;
                            if (num21 < num8)
                            {
                                num8 = num21;
                                num7 = ptr14.combatIndex;
                            }
                        }
                    }
                    fate.combatmessage = combatMessage;
                    fates.ReturnFate(fate, index);
                }
                // Only one grab per grabbed agent is kept. If another agent already reached it,
                // the nearer grabber takes it.
                if (num7 > -1 && !flag3)
                {
                    if (__instance.TryGetPotentialGrab(num7, ref index2))
                    {
                        ResolveCombat.PotentialGrab potentialGrab = __instance.potentialGrabs[index2];
                        Vector2 center = __instance.combatData[num7].center;
                        float magnitude = (center - __instance.combatData[potentialGrab.grabbing].center).magnitude;
                        if ((center - ptr13.center).magnitude < magnitude)
                        {
                            potentialGrab.grabbing = ptr13.combatIndex;
                            __instance.potentialGrabs[index2] = potentialGrab;
                        }
                    }
                    else
                    {
                        ResolveCombat.PotentialGrab item = new ResolveCombat.PotentialGrab
                        {
                            grabbed = num7,
                            grabbing = ptr13.combatIndex
                        };
                        __instance.potentialGrabs.Add(item);
                    }
                }
            }
            // Registers each grab with the grab index, then lists every agent involved once, so
            // each fate is updated a single time.
            __instance.maybeInvolvedInGrabs.Clear();
            int count = __instance.potentialGrabs.Count;
            for (int num22 = 0; num22 < count; num22++)
            {
                context.grabindex.RegisterGrab(__instance.combatData[__instance.potentialGrabs[num22].grabbing].contextOrder, __instance.combatData[__instance.potentialGrabs[num22].grabbed].contextOrder);
                if (!__instance.maybeInvolvedInGrabs.Contains(__instance.potentialGrabs[num22].grabbed))
                {
                    __instance.maybeInvolvedInGrabs.Add(__instance.potentialGrabs[num22].grabbed);
                }
                if (!__instance.maybeInvolvedInGrabs.Contains(__instance.potentialGrabs[num22].grabbing))
                {
                    __instance.maybeInvolvedInGrabs.Add(__instance.potentialGrabs[num22].grabbing);
                }
            }
            int count2 = __instance.maybeInvolvedInGrabs.Count;
            for (int num23 = 0; num23 < count2; num23++)
            {
                ref ResolveCombat.CombatData ptr23 = ref __instance.combatData[__instance.maybeInvolvedInGrabs[num23]];
                CombatFate.Fate fate2 = fates.GetFate(ptr23.agent, ref index3);
                // Being grabbed takes precedence over grabbing for the same agent.
                if (context.grabindex.Grabbed(ptr23.contextOrder))
                {
                    ref CombatFate.EndResult reference16 = ref fate2.result;
                    reference16 |= CombatFate.EndResult.FinishGrab;
                }
                else if (context.grabindex.Grabbing(ptr23.contextOrder))
                {
                    ref CombatFate.EndResult reference17 = ref fate2.result;
                    reference17 |= CombatFate.EndResult.StartGrab;
                }
                fates.ReturnFate(fate2, index3);
            }
            // Applies the ignore marks set during this frame, after all pairs have been resolved,
            // so one pair's hit does not hide a later pair in the same frame.
            for (int num24 = 0; num24 < agents.Length; num24++)
            {
                if (agents[num24].TryGetAttack(ref value))
                {
                    value.EffectIgnore();
                }
            }
            fates.FinishFates();
            __instance.maybeInvolvedInGrabs.Clear();
            __instance.potentialGrabs.Clear();
            return (false);
        }

        
        /// <summary>
        /// Parry-style outcome for a harmless attack meeting an enemy attack. It marks a hit with 1
        /// frame of lag, shows the perfect-block effect at 2.7 scale, and records an Armor hit with
        /// zero direction, using the first hitbox and first hurtbox. ptr4 is the attacker and ptr5
        /// the other agent.
        /// </summary>
        public static void executeAangCode(ref CombatFate.Fate fate, ref GameAgentCombat.CombatMessage combatmessage, GameInstance context, ref ResolveCombat.CombatData ptr4, ref ResolveCombat.CombatData ptr5, Vector3 hitpos, ref ResolveCombat combatInstance)
        {

            ref CombatFate.EndResult endResult = ref fate.result;
            endResult |= CombatFate.EndResult.Hit;
            combatmessage.lag = 1;

            HitBox atk = ptr4.atk.GetHitBox(0);

            // A zero hit point means the interaction gave none, so the attacker's position is used
            // instead.
            if (hitpos == Vector3.zero)
            {
                hitpos = (Vector3)ptr4.position;
            }

            context.fx.SpawnFX(combatInstance.perfectBlockFX, hitpos, Vector3.forward, 2.7f);
            combatInstance.AddHit(fate.hitlist, ResolveCombat.ATKHIT.Armor, false, false, atk, ptr4.hrt.GetHurtBox(0), hitpos, hitpos, 0, ref ptr4, ref ptr5);

        }
        public ResolveCombat_ResolveCombatLinear()
        {
        }
    }
}
