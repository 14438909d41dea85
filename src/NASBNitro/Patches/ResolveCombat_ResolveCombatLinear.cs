/*
 * Replaces the game's per-frame combat resolution for up to 64 agents with a Harmony prefix that
 * fully takes over ResolveCombatLinear. The work runs in four passes. The first gathers each
 * agent's combat data into the arrays on __instance and builds, for each agent, a list of up to 15
 * partners whose bounding boxes overlap. The second marks projectiles that are about to be grabbed
 * or destroyed. The main pass writes hits, hurts, clash outcomes and a nearest grab candidate into
 * each agent's fate. The last registers grabs with context.grabindex and flags their start or
 * finish. All passes index the shared arrays by combat index, and every fate access sits between
 * fates.BeginFates and fates.FinishFates. Two rules differ from a plain hit test: an agent's
 * attack only hits a hurtbox through the standard path when its first hitbox deals damage, and a
 * harmless first hitbox that meets an enemy hitbox goes through executeAangCode instead.
 */
using System;
using System.Linq;
using HarmonyLib;
using Nick;
using UnityEngine;

namespace NASBNitro.Patches
{
    /// <summary>
    /// Harmony applies this class as a patch on the ResolveCombatLinear method of ResolveCombat. It
    /// finds the Prefix method by its name, and matches the parameters agents and context by name
    /// and __instance as the patched object.
    /// </summary>
    [HarmonyPatch(typeof(ResolveCombat), "ResolveCombatLinear")]
    class ResolveCombat_ResolveCombatLinear
    {
        /// <summary>
        /// Always returns false, which makes Harmony skip the patched method's own body, so
        /// everything that method would compute for this frame must be done here.
        /// </summary>
        static unsafe bool Prefix(GameAgent[] agents, GameInstance context, ResolveCombat __instance)
        {
            // Slot handed out by fates.GetFate in the main pass. It must be passed back unchanged
            // to ReturnFate with that same fate.
            int index = -1;
            // Filled by TryGetPotentialGrab with the position in potentialGrabs of an existing
            // entry for the grab target.
            int index2 = -1;
            // Slot for the fates fetched in the grab-flag pass, returned through ReturnFate the
            // same way as index.
            int index3 = -1;
            // Reused as the ref target of TryGetAttack in the closing loop over all agents.
            GameAgentAttack value = default;
            CombatFate fates = context.fates;
            // Must run before any GetFate call below. FinishFates near the end closes the same
            // cycle.
            fates.BeginFates();
            int agentCount = 0;
            // At most 64 agents take part; any beyond that are never given combat data or a combat
            // index this frame. agentCount always equals i here, so combatLoops[i] and combatData[agentCount]
            // refer to the same slot.
            for (int i = 0; i < agents.Length && i < 64; i++)
            {
                agents[i].UpdateCombatBBoxes();
                // The agent's position in the loop is its combat index. It is passed to
                // GetCombatInfo and is also written to agents[i].combatIndex below.
                __instance.combatData[agentCount] = agents[i].GetCombatInfo(agentCount);
                ref ResolveCombat.CombatData data = ref __instance.combatData[agentCount];
                __instance.combatHasBbox[agentCount] = data.hasCombatBBox;
                __instance.combatBboxes[agentCount] = data.combatBBox;
                __instance.combatProjectileGettingGrabbed[agentCount] = false;
                __instance.combatProjectileGettingDestroyed[agentCount] = false;
                // An agent is useful in the projectile sense when it has an attack with at least
                // one hitbox, and useful in general when it also or instead has hurtboxes. For
                // example, an agent with three hurtboxes and no attack is useful in general only,
                // so it joins overlap lists but is skipped by the projectile pre-pass.
                __instance.combatProjectileUseful[agentCount] = (data.hasAttack && data.hitboxCount > 0);
                __instance.combatGeneralUseful[agentCount] = (__instance.combatProjectileUseful[agentCount] || (data.hasHurtset && data.hurtboxCount > 0));
                // Cleared every frame so overlap lists from the previous frame never carry over
                // into this one.
                __instance.combatLoops[i] = default(ResolveCombat.AgentLoop);
                agents[i].combatIndex = agentCount++;
            }
            // Builds the overlap lists. Each pair is tested once, because k starts at j + 1, and
            // is recorded in both agents' lists. For example, if agents 0, 1 and 2 all overlap,
            // the lists become 0:[1,2], 1:[0,2] and 2:[0,1]. When k's list already holds 15
            // entries, k is still added to j's list but j is not added to k's, so that pair is
            // then seen only from j's side.
            for (int j = 0; j < agentCount; j++)
            {
                if (__instance.combatHasBbox[j] && __instance.combatGeneralUseful[j])
                {
                    // AgentLoop is copied out of the array. The write-back after the inner loop is
                    // what stores the new entries, just as the write-back for k does for the
                    // partner list.
                    ResolveCombat.AgentLoop agentLoop = __instance.combatLoops[j];
                    for (int k = j + 1; k < agentCount && agentLoop.length < 15; k++)
                    {
                        if (__instance.combatHasBbox[k] && __instance.combatGeneralUseful[k] && __instance.combatBboxes[j].Intersects(__instance.combatBboxes[k]))
                        {
                            agentLoop.indices[agentLoop.length] = (byte)k;
                            agentLoop.length++;
                            ResolveCombat.AgentLoop agentLoop2 = __instance.combatLoops[k];
                            if (agentLoop2.length < 15)
                            {
                                agentLoop2.indices[agentLoop2.length] = (byte)j;
                                agentLoop2.length++;
                                __instance.combatLoops[k] = agentLoop2;
                            }
                        }
                    }
                    __instance.combatLoops[j] = agentLoop;
                }
            }
            // Emptied before the main pass, because TryGetPotentialGrab and Add below work on this
            // list.
            __instance.potentialGrabs.Clear();
            // Projectile pre-pass. It runs over every pair before the main pass so that the
            // grabbed and destroyed flags are complete no matter which of the two agents the main
            // pass reaches first. Only pairs where both agents have hitboxes are considered, and
            // only pairs whose other agent is a projectile.
            for (int l = 0; l < agentCount; l++)
            {
                ResolveCombat.AgentLoop agentLoop3 = __instance.combatLoops[l];
                if (agentLoop3.length <= 0 || !__instance.combatProjectileUseful[l])
                {
                    continue;
                }
                ref ResolveCombat.CombatData self = ref __instance.combatData[l];
                for (int m = 0; m < agentLoop3.length; m++)
                {
                    int otherIndex = agentLoop3.indices[m];
                    if (__instance.combatProjectileUseful[otherIndex])
                    {
                        ref ResolveCombat.CombatData other = ref __instance.combatData[otherIndex];
                        bool enemyAttacks = GameRules.EnemyTeams(self.attackTeam, other.attackTeam);
                        bool selfMayHitOther = GameRules.EnemyTeams(self.attackTeam, other.defendTeam);
                        // An attack with no hitboxes counts as ignoring everything. An attack that
                        // has already registered the other agent's context order also counts as
                        // ignoring it.
                        bool selfIgnoresOther = self.hitboxCount == 0 || self.atk.Ignores(other.contextOrder);
                        bool otherIgnoresSelf = other.hitboxCount == 0 || other.atk.Ignores(self.contextOrder);
                        if (!selfIgnoresOther || !otherIgnoresSelf)
                        {
                            // True only when both attacks are live against each other, the
                            // attacking teams are enemies and the two hitbox bounding boxes
                            // overlap.
                            bool hitboxesTouch = !selfIgnoresOther && !otherIgnoresSelf && enemyAttacks && self.hitboxCount > 0 && other.hitboxCount > 0 && self.atkBBox.Intersects(other.atkBBox);
                            if (hitboxesTouch && other.isProjectile)
                            {
                                HitBox ptr4 = null;
                                HitBox ptr5 = null;
                                int ptr6 = -1;
                                // Tests whether self's attack grabs the projectile's attack. The
                                // hitbox outputs are not read afterwards in this pass.
                                ResolveCombat.ATKHIT grabResult = (selfIgnoresOther || !hitboxesTouch) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackGrabsAttack(self.atk, other.atk, other.invincible, self.hitboxCount, other.hitboxCount, ref ptr4, ref ptr5, ref ptr6, self.direction, self.center, other.center, other.grounded, other.grabInvulnerability, other.grabType);
                                // An Armor or Block result from a grab check counts as a
                                // successful grab. It also needs the teams to allow self to hit
                                // the other agent and the projectile to accept being grabbed, the
                                // same rule the main pass applies.
                                if ((grabResult == ResolveCombat.ATKHIT.Armor || grabResult == ResolveCombat.ATKHIT.Block) && selfMayHitOther && other.getGrabbed)
                                {
                                    __instance.combatProjectileGettingGrabbed[otherIndex] = true;
                                }
                                Vector3 ptr7 = Vector3.zero;
                                AtkProp.Direction ptr8 = AtkProp.Direction.Stop;
                                bool ptr9 = false;
                                bool ptr10 = false;
                                float ptr11 = 0f;
                                float ptr12 = 0f;
                                // The projectile's attack is passed first, and the result is read
                                // as what happens to the projectile. Only a Destroyed result is
                                // kept, as a flag for the main pass.
                                ResolveCombat.ATKINTERACT interaction = (!enemyAttacks || selfIgnoresOther || otherIgnoresSelf || !hitboxesTouch) ? ResolveCombat.ATKINTERACT.NotHit : __instance.AttackInteractionProjectile(other.atk, self.atk, other.hitboxCount, self.hitboxCount, other.projectileLevel, self.projectileLevel, ref ptr7, ref ptr10, ref ptr8, ref ptr9, ref ptr11, ref ptr12);
                                if (interaction == ResolveCombat.ATKINTERACT.Destroyed)
                                {
                                    __instance.combatProjectileGettingDestroyed[otherIndex] = true;
                                }
                            }
                        }
                    }
                }
            }
            // Main pass. For agent n (self) against each overlapping agent (other), it fills n's
            // fate: hits it deals, hurts it takes, clash outcomes and a grab candidate.
            for (int n = 0; n < agentCount; n++)
            {
                // Agents without overlap partners get no fate changes in this pass.
                ResolveCombat.AgentLoop agentLoop4 = __instance.combatLoops[n];
                if (agentLoop4.length <= 0)
                {
                    continue;
                }
                ref ResolveCombat.CombatData self = ref __instance.combatData[n];
                // Set when this agent takes a clean hurt from any partner. In that case it
                // registers no grab at the end of its pass, even if it found a candidate.
                bool cleanlyHit = false;
                int grabTarget = -1;
                // Distance to the current grab candidate. grabTarget holds its combat index, or -1 if
                // there is none.
                float grabDistance = float.MaxValue;
                for (int m = 0; m < agentLoop4.length; m++)
                {
                    int otherIndex = agentLoop4.indices[m];
                    ref ResolveCombat.CombatData other = ref __instance.combatData[otherIndex];
                    bool enemyAttacks = GameRules.EnemyTeams(self.attackTeam, other.attackTeam);
                    bool selfMayHitOther = GameRules.EnemyTeams(self.attackTeam, other.defendTeam);
                    bool otherMayHitSelf = GameRules.EnemyTeams(self.defendTeam, other.attackTeam);
                    bool selfIgnoresOther = self.hitboxCount == 0 || self.atk.Ignores(other.contextOrder);
                    bool otherIgnoresSelf = other.hitboxCount == 0 || other.atk.Ignores(self.contextOrder);
                    // Pairs where neither attack can act on the other are skipped before any fate
                    // is fetched.
                    if (selfIgnoresOther && otherIgnoresSelf)
                    {
                        continue;
                    }
                    bool selfReachesOther = !selfIgnoresOther && selfMayHitOther && self.hitboxCount > 0 && other.hurtboxCount > 0 && self.atkBBox.Intersects(other.hrtBBox);
                    bool otherReachesSelf = !otherIgnoresSelf && otherMayHitSelf && other.hitboxCount > 0 && self.hurtboxCount > 0 && other.atkBBox.Intersects(self.hrtBBox);
                    bool hitboxesTouch = !selfIgnoresOther && !otherIgnoresSelf && enemyAttacks && self.hitboxCount > 0 && other.hitboxCount > 0 && self.atkBBox.Intersects(other.atkBBox);
                    bool interacting = hitboxesTouch && (self.hasInteractingHitbox || self.atk.hasGrabbingHitbox) && (other.hasInteractingHitbox || other.atk.hasGrabbingHitbox);
                    // Pairs with no hitbox-to-hurtbox or hitbox-to-hitbox contact are skipped
                    // before any fate is fetched.
                    if (!(selfReachesOther || otherReachesSelf || hitboxesTouch))
                    {
                        continue;
                    }
                    // Each pair fetches this agent's fate afresh. combatMessage is written back
                    // into fate and fate is handed back through ReturnFate at the end of the pair,
                    // so every change below goes through those two steps.
                    CombatFate.Fate fate = fates.GetFate(self.agent, ref index);
                    GameAgentCombat.CombatMessage combatMessage = fate.combatmessage;
                    // Filled by the interaction checks. It stays zero when neither check runs. The
                    // clash effects use it, executeAangCode falls back to the attacker's position
                    // when it is zero, and a grab clash replaces it.
                    Vector3 hitPoint = Vector3.zero;
                    AtkProp.Direction ptr16 = AtkProp.Direction.Stop;
                    bool ptr17 = false;
                    bool ptr18 = false;
                    bool ptr19 = false;
                    float ptr20 = 0f;
                    float ptr21 = 0f;
                    // What happens to the other agent's attack when it meets this agent's attack.
                    // The pre-pass flags then override the result, and because the grabbed check
                    // comes last, a projectile flagged as both destroyed and grabbed ends up as
                    // Grabbed.
                    ResolveCombat.ATKINTERACT otherInteraction = (!enemyAttacks || selfIgnoresOther || otherIgnoresSelf || !interacting) ? ResolveCombat.ATKINTERACT.NotHit : __instance.AttackInteraction(other.atk, self.atk, other.hitboxCount, self.hitboxCount, other.projectileLevel, self.projectileLevel, ref hitPoint, ref ptr19, ref ptr16, ref ptr17, ref ptr20, ref ptr21);
                    if (__instance.combatProjectileGettingDestroyed[otherIndex])
                    {
                        otherInteraction = ResolveCombat.ATKINTERACT.Destroyed;
                    }
                    if (__instance.combatProjectileGettingGrabbed[otherIndex])
                    {
                        otherInteraction = ResolveCombat.ATKINTERACT.Grabbed;
                    }
                    // The mirror check, for what happens to this agent's attack. It shares ptr16,
                    // ptr17, ptr20 and ptr21 with the check above, so the values left in them
                    // after this call are the ones the outcome switch below reads.
                    ResolveCombat.ATKINTERACT selfInteraction = (!enemyAttacks || selfIgnoresOther || otherIgnoresSelf || !interacting) ? ResolveCombat.ATKINTERACT.NotHit : __instance.AttackInteraction(self.atk, other.atk, self.hitboxCount, other.hitboxCount, self.projectileLevel, other.projectileLevel, ref hitPoint, ref ptr18, ref ptr16, ref ptr17, ref ptr20, ref ptr21);
                    if (__instance.combatProjectileGettingDestroyed[n])
                    {
                        selfInteraction = ResolveCombat.ATKINTERACT.Destroyed;
                    }
                    if (__instance.combatProjectileGettingGrabbed[n])
                    {
                        selfInteraction = ResolveCombat.ATKINTERACT.Grabbed;
                    }
                    // A projectile whose attack was already used in an interaction does not also
                    // get to hurt this agent in the hurt path below.
                    bool otherAttackUsed = otherInteraction != ResolveCombat.ATKINTERACT.NotHit && other.isProjectile;
                    HitBox ptr4;
                    HurtBox ptr5;
                    // This agent hits the other agent's hurtboxes only when its own attack took no
                    // clash result, it reaches a hurtbox, and the other agent is not being grabbed
                    // as a projectile.
                    if (selfInteraction == ResolveCombat.ATKINTERACT.NotHit && selfReachesOther && !__instance.combatProjectileGettingGrabbed[otherIndex])
                    {
                        // Two projectiles never hit each other's hurtboxes through this path.
                        if (!self.isProjectile || !other.isProjectile)
                        {
                            // The standard hit path runs only when the first hitbox deals
                            // damage. Attacks with no damage and no knockback take the special
                            // path below instead.
                            if(self.atk.GetHitBox(0).prop.dmg > 0)
                            {
                                HitBox ptr24 = null;
                                HurtBox ptr25 = null;
                                int ptr34 = -1;
                                // Grab checking is off here. ptr24 and ptr25 receive the hitbox
                                // and hurtbox involved, and ptr34 receives the slot that the
                                // clean-hit branch passes to the attack's SpawnFX and PlaySFX.
                                ResolveCombat.ATKHIT hitResult = (!selfIgnoresOther) ? __instance.AttackOnHurtSet(self.atk, other.hrt, other.invincible, self.hitboxCount, other.hurtboxCount, ref ptr24, ref ptr25, ref ptr34, self.direction, self.center, other.center, other.grounded, false, 0, default(AtkProp.GrabType)) : ResolveCombat.ATKHIT.NotHit;
                                // Every result ranked above NotHit counts as a hit for this
                                // agent's fate, including block and invincible outcomes.
                                if (hitResult > ResolveCombat.ATKHIT.NotHit)
                                {
                                    ref CombatFate.EndResult reference = ref fate.result;
                                    reference |= CombatFate.EndResult.Hit;
                                    // Records the other agent's context order on this attack. The
                                    // closing loop calls EffectIgnore on every agent's attack.
                                    self.atk.ReadyIgnore(other.contextOrder);
                                    bool ptr32 = false;
                                    bool ptr33 = false;
                                    // An unblockable hitbox skips the block branch even when the
                                    // result is Block, and goes on to the remaining branches.
                                    if (hitResult == ResolveCombat.ATKHIT.Block && !ptr24.prop.unblockable)
                                    {
                                        ResolveCombat.BlockQuality blockQuality = __instance.GetBlockQuality(context.gpSettings.blockTimingWindow, other.blockTimingFrames, other.blockHoldVertical, other.blockHoldHorizontal, ptr24.prop.dir, other.center, self.center, self.direction);
                                        // A good or perfect block needs the defender to have
                                        // combat. Otherwise the plain block effect plays.
                                        if (other.hasCombat && blockQuality > ResolveCombat.BlockQuality.Missed)
                                        {
                                            ptr32 = true;
                                            ptr33 = blockQuality == ResolveCombat.BlockQuality.Perfect;
                                            if (ptr33)
                                            {
                                                // Lag is combined with Mathf.Max throughout, so
                                                // several sources in one frame keep the largest. For
                                                // example, lag 8 from one partner and 12 from
                                                // another leaves 12.
                                                combatMessage.lag = Mathf.Max(combatMessage.lag, (!self.isProjectile) ? context.gpSettings.blockPerfectLagFrames : context.gpSettings.blockProjectilePerfectLagFrames);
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



                                        // This agent is the attacker here, so it takes the
                                        // hitbox's block lag whatever the block quality was.
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr24.prop.blocklag);
                                        
                                    }
                                    else if (hitResult == ResolveCombat.ATKHIT.Invincible && !ptr24.prop.pierceinvincible)
                                    {
                                        // A hitbox that pierces invincibility skips this branch
                                        // and is treated as a normal hit if a slot was returned.
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr24.prop.hitlagself);
                                        context.fx.SpawnFX(__instance.invincibleFX, ptr24.cb.IntersectPointAccurateOnRadius(ptr25.cb, ptr25.cb.Radius), Vector3.forward, 1f);
                                        context.sfxhandler.PlaySFX(__instance.invincibleSFX, context.NextFrameIndex - 1);
                                    }
                                    else if (ptr34 >= 0)
                                    {
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr24.prop.hitlagself);
                                        self.atk.SpawnFX(ptr34, ptr24.cb.IntersectPointAccurateOnRadius(ptr25.cb, ptr25.cb.Radius), Vector3.right * self.direction);
                                        self.atk.PlaySFX(ptr34);
                                        if (other.isPlayer)
                                        {
                                            // Damage statistics are recorded only for player
                                            // targets.
                                            float damage = ptr24.prop.dmgtot(context);
                                            context.stats.Damage(self.playerIndex, other.playerIndex, damage);
                                            // The critical entry is recorded only on the hit that
                                            // crosses the threshold. For example, with a threshold
                                            // of 100, going from 95 to 105 records it, while going
                                            // from 100 to 110 does not.
                                            if (other.damage < other.criticalDamage && other.damage + damage >= other.criticalDamage)
                                            {
                                                context.stats.EnterCritDamage(other.playerIndex);
                                            }
                                        }
                                    }
                                    // Every counted result is added to this agent's hitlist,
                                    // whichever branch ran above.
                                    __instance.AddHit(fate.hitlist, hitResult, ptr32, ptr33, ptr24, ptr25, self.position, other.position, self.direction, ref self, ref other);
                                }
                            }
                        }
                    }
                    // Special case: n's first hitbox has zero damage and zero knockback, touches
                    // an enemy hitbox that neither attack ignores, and the other attack did nothing
                    // to n's attack. This counts as a hit with a parry-style effect instead of a
                    // clash, once per target like a normal hit.
                    if (otherInteraction == ResolveCombat.ATKINTERACT.NotHit && hitboxesTouch && self.atk.GetHitBox(0).prop.dmg == 0 && self.atk.GetHitBox(0).prop.knockback == 0)
                    {
                        // The standard path needs a first hitbox with damage above zero and this
                        // one needs zero damage, so a single attack never takes both. Grabbing
                        // attacks are excluded, as are attacks whose own clash result was not
                        // NotHit, unless the other agent is a projectile.
                        if (((selfInteraction == ResolveCombat.ATKINTERACT.NotHit) || other.isProjectile) && !self.atk.hasGrabbingHitbox)
                        {
                            executeAangCode(ref fate, ref combatMessage, context, ref self, ref other, hitPoint, ref __instance);
                            // Records the other agent so the parry outcome follows the same
                            // once-per-target rule as a normal hit.
                            self.atk.ReadyIgnore(other.contextOrder);
                        }



                    }

                 

                    // Reset so the hurt check below starts with empty hitbox and hurtbox outputs.
                    ptr4 = null;
                    ptr5 = null;

                    
                    // The other agent hurts this one only when its attack took no clash result,
                    // reaches this agent's hurtboxes, was not used as a projectile, and is not
                    // being destroyed or grabbed.
                    if (otherInteraction == ResolveCombat.ATKINTERACT.NotHit && otherReachesSelf && !otherAttackUsed && !__instance.combatProjectileGettingDestroyed[otherIndex] && !__instance.combatProjectileGettingGrabbed[otherIndex])
                    {
                        if (!self.isProjectile || !other.isProjectile)
                        {
                            int ptr35 = -1;

                            ResolveCombat.ATKHIT hurtResult = (!otherIgnoresSelf) ? __instance.AttackOnHurtSet(other.atk, self.hrt, self.invincible, other.hitboxCount, self.hurtboxCount, ref ptr4, ref ptr5, ref ptr35, other.direction, other.center, self.center, self.grounded, false, 0, default(AtkProp.GrabType)) : ResolveCombat.ATKHIT.NotHit;
                            if (hurtResult > ResolveCombat.ATKHIT.NotHit)
                            {
                                // The launcher flag is set when the hitbox's launch armor level is
                                // at least the hurtbox's total armor and that armor is
                                // non-negative. For example, armor 2 against level 3 sets it,
                                // while armor -1 never does.
                                int totalArmor = ptr5.TotalArmor;
                                if (ptr4.prop.launcher && ptr4.prop.launcharmorlevel >= totalArmor && totalArmor >= 0)
                                {
                                    ref CombatFate.EndResult reference2 = ref fate.result;
                                    reference2 |= CombatFate.EndResult.LauncherHitAndNotBlocked;
                                }
                                bool ptr22 = false;
                                bool ptr23 = false;
                                // This agent is the defender here. Its block quality, taken from
                                // its timing and held directions, picks between three outcomes. A
                                // perfect block adds lag and at least 0.1 stun but no push. A good
                                // block scales push and stun by the game settings. A missed block
                                // takes full push, lag and stun.
                                if (hurtResult == ResolveCombat.ATKHIT.Block && !ptr4.prop.unblockable)
                                {
                                    ref CombatFate.EndResult reference3 = ref fate.result;
                                    reference3 |= CombatFate.EndResult.Blocked;
                                    // The push direction comes from the two agents' x positions
                                    // and this agent's facing.
                                    Vector2 pushDir = GameRules.BlockPushDirection(other.position.x, self.position.x, self.direction);
                                    ResolveCombat.BlockQuality blockQuality = __instance.GetBlockQuality(context.gpSettings.blockTimingWindow, self.blockTimingFrames, self.blockHoldVertical, self.blockHoldHorizontal, ptr4.prop.dir, self.center, other.center, other.direction);
                                    if (self.hasCombat && blockQuality > ResolveCombat.BlockQuality.Missed)
                                    {
                                        ptr22 = true;
                                        ptr23 = blockQuality == ResolveCombat.BlockQuality.Perfect;
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.blocklag);
                                        if (ptr23)
                                        {
                                            combatMessage.lag = Mathf.Max(combatMessage.lag, other.isProjectile ? context.gpSettings.blockProjectilePerfectLagFrames : context.gpSettings.blockPerfectLagFrames);
                                            combatMessage.stunFrames = Mathf.Max(combatMessage.stunFrames, 0.1f);
                                        }
                                        else
                                        {
                                            combatMessage.pushVel += pushDir * ptr4.prop.blockpush * context.gpSettings.blockGoodReducePush;
                                            combatMessage.stunFrames = Mathf.Max(combatMessage.stunFrames, ptr4.prop.blockstun * context.gpSettings.blockGoodReduceStun);
                                        }
                                    }
                                    else
                                    {
                                        combatMessage.pushVel += pushDir * ptr4.prop.blockpush;
                                        combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.blocklag);
                                        combatMessage.stunFrames = Mathf.Max(combatMessage.stunFrames, ptr4.prop.blockstun);
                                    }
                                }
                                else if (hurtResult == ResolveCombat.ATKHIT.Invincible && !ptr4.prop.pierceinvincible)
                                {
                                    // An invincible defender still takes the hitbox's hitlag.
                                    combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.hitlag);
                                }
                                else if (ptr35 >= 0)
                                {
                                    // Only a clean hurt marks this agent as cleanly hit and adds
                                    // the Hurt flag. Blocked and invincible results do not.
                                    cleanlyHit = true;
                                    ref CombatFate.EndResult reference4 = ref fate.result;
                                    reference4 |= CombatFate.EndResult.Hurt;
                                    combatMessage.lag = Mathf.Max(combatMessage.lag, ptr4.prop.hitlag);
                                }
                                // Every counted result is added to this agent's hurtlist,
                                // whichever branch ran above.
                                __instance.AddHurt(fate.hurtlist, hurtResult, ptr22, ptr23, ptr4, ptr5, other.position, self.position, other.direction, ref other, ref self);
                            }
                            // Set whenever the hurt check ran, even when it returned NotHit.
                            ref CombatFate.EndResult reference5 = ref fate.result;
                            reference5 |= CombatFate.EndResult.CheckHurtPointers;
                        }
                    }
                    // Any clash result on this agent's own attack records the other agent on it
                    // and adds clash lag, using the power value when the result is PowerClang.
                    if (selfInteraction != ResolveCombat.ATKINTERACT.NotHit)
                    {
                        if (self.hasAttack)
                        {
                            self.atk.ReadyIgnore(other.contextOrder);
                        }
                        combatMessage.lag = Mathf.Max(combatMessage.lag, (selfInteraction == ResolveCombat.ATKINTERACT.PowerClang) ? context.gpSettings.clangPowerLagFrames : context.gpSettings.clangLagFrames);
                        ref CombatFate.EndResult reference6 = ref fate.result;
                        reference6 |= CombatFate.EndResult.CheckHurtPointers;
                    }
                    switch (selfInteraction)
                    {
                        case ResolveCombat.ATKINTERACT.Clang:
                        case ResolveCombat.ATKINTERACT.PowerClang:
                            {
                                ref CombatFate.EndResult reference9 = ref fate.result;
                                reference9 |= CombatFate.EndResult.Clang;
                                // Pushes the two agents apart by half of their hitbox overlap. For
                                // example, with widths 2 and 4, halfWidths is 3, and with centres
                                // 1 apart the push is (3 − 1) × 0.5 = 1. It points away from the
                                // other agent, or opposite to this agent's facing when both are
                                // centred at the same x.
                                float halfWidths = (self.atkBBox.width + other.atkBBox.width) * 0.5f;
                                float centreDistance = Mathf.Abs((self.atkBBox.center - other.atkBBox.center).x);
                                Vector2 push = new Vector2((halfWidths - centreDistance) * 0.5f * ((self.center.x == other.center.x) ? (0f - self.direction) : ((self.center.x > other.center.x) ? 1f : (-1f))), 0f);
                                combatMessage.pushVel += push;
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Rebound:
                            {
                                ref CombatFate.EndResult reference2 = ref fate.result;
                                reference2 |= CombatFate.EndResult.Rebound;
                                combatMessage.reboundFrames = Mathf.Max(combatMessage.reboundFrames, context.gpSettings.normalBeatByPowerReboundFrames);
                                break;
                            }
                        // The x of the redirect is the side this agent is on when ptr17 is set,
                        // and the other agent's facing otherwise. Its y comes from ptr16, and any
                        // direction not listed leaves y at 0.
                        case ResolveCombat.ATKINTERACT.Redirected:
                            {
                                ref CombatFate.EndResult reference18 = ref fate.result;
                                reference18 |= CombatFate.EndResult.Redirect;
                                Vector2 redirect = Vector2.zero;
                                if (ptr17)
                                {
                                    redirect.x = Mathf.Sign(self.center.x - other.center.x);
                                }
                                else
                                {
                                    redirect.x = other.direction;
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
                                combatMessage.redirectPlayerIndex = other.playerIndex;
                                combatMessage.redirectPlayerTeam = other.attackTeam;
                                combatMessage.redirectPlayerGameTeam = other.gameTeam;
                                break;
                            }
                        case ResolveCombat.ATKINTERACT.Redeflected:
                            {
                                ref CombatFate.EndResult reference13 = ref fate.result;
                                reference13 |= CombatFate.EndResult.Spinout;
                                // Turns toward the other agent. For example, with the other agent
                                // to the right the turn is 1, and with equal x the turn is the
                                // reverse of the other agent's facing.
                                combatMessage.turn = Mathf.RoundToInt((other.center.x == self.center.x) ? (other.direction * -1f) : ((other.center.x > self.center.x) ? 1 : (-1)));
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
                                // Turns away from the other agent, the reverse of the Redeflected
                                // case. With the other agent to the right the turn is -1, and with
                                // equal x the turn is the other agent's facing.
                                combatMessage.turn = Mathf.RoundToInt((other.center.x == self.center.x) ? other.direction : ((other.center.x > self.center.x) ? (-1) : 1));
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
                    // Both agents handle the same pair, each from its own side, so only the agent
                    // with the lower combat index plays the shared clash effects. Checking both
                    // interaction results covers either side's outcome.
                    if (self.combatIndex < other.combatIndex)
                    {
                        if (selfInteraction == ResolveCombat.ATKINTERACT.Clang || otherInteraction == ResolveCombat.ATKINTERACT.Clang)
                        {
                            context.fx.SpawnFX(__instance.clangFX, hitPoint, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.clangSFX, context.NextFrameIndex - 1);
                        }
                        if (selfInteraction == ResolveCombat.ATKINTERACT.PowerClang || otherInteraction == ResolveCombat.ATKINTERACT.PowerClang)
                        {
                            context.fx.SpawnFX(__instance.powerClangFX, hitPoint, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.powerClangSFX, context.NextFrameIndex - 1);
                        }
                        if (selfInteraction == ResolveCombat.ATKINTERACT.Rebound || otherInteraction == ResolveCombat.ATKINTERACT.Rebound)
                        {
                            context.fx.SpawnFX(__instance.reboundFX, hitPoint, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.reboundSFX, context.NextFrameIndex - 1);
                        }
                        if (selfInteraction == ResolveCombat.ATKINTERACT.Redeflected || otherInteraction == ResolveCombat.ATKINTERACT.Redeflected)
                        {
                            context.fx.SpawnFX(__instance.spinoutFX, hitPoint, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.spinoutSFX, context.NextFrameIndex - 1);
                        }
                        if (selfInteraction == ResolveCombat.ATKINTERACT.Restunned || otherInteraction == ResolveCombat.ATKINTERACT.Restunned)
                        {
                            context.fx.SpawnFX(__instance.stunFX, hitPoint, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.stunSFX, context.NextFrameIndex - 1);
                        }
                        if (selfInteraction == ResolveCombat.ATKINTERACT.Reflected || otherInteraction == ResolveCombat.ATKINTERACT.Reflected)
                        {
                            context.fx.SpawnFX(__instance.stunTurnFX, hitPoint, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.stunTurnSFX, context.NextFrameIndex - 1);
                        }
                        if (selfInteraction == ResolveCombat.ATKINTERACT.Redirected || otherInteraction == ResolveCombat.ATKINTERACT.Redirected)
                        {
                            // A redirect plays only a sound, with no visual effect.
                            context.sfxhandler.PlaySFX(__instance.redirectSFX, context.NextFrameIndex - 1);
                        }
                    }
                    // Set when the other agent becomes this agent's grab candidate for this pair.
                    bool vulnerable = false;
                    HitBox ptr26 = null;
                    HurtBox ptr27 = null;
                    int ptr28 = -1;
                    // Grab checks, with grabbing enabled this time. selfGrab is n grabbing the
                    // other agent, and otherGrab is the other agent grabbing n.
                    ResolveCombat.ATKHIT selfGrab = (selfIgnoresOther || !selfReachesOther) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackOnHurtSet(self.atk, other.hrt, other.invincible, self.hitboxCount, other.hurtboxCount, ref ptr26, ref ptr27, ref ptr28, self.direction, self.center, other.center, other.grounded, true, other.grabInvulnerability, other.grabType);
                    HitBox ptr29 = null;
                    HurtBox ptr30 = null;
                    int ptr31 = -1;
                    ResolveCombat.ATKHIT otherGrab = (otherIgnoresSelf || !otherReachesSelf) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackOnHurtSet(other.atk, self.hrt, self.invincible, other.hitboxCount, self.hurtboxCount, ref ptr29, ref ptr30, ref ptr31, other.direction, other.center, self.center, self.grounded, true, self.grabInvulnerability, self.grabType);
                    // As in the pre-pass, an Armor or Block result from a grab check counts as a
                    // grab. The teams must allow it and the target must accept being grabbed.
                    bool selfGrabsOther = (selfGrab == ResolveCombat.ATKHIT.Armor || selfGrab == ResolveCombat.ATKHIT.Block) && selfMayHitOther && other.getGrabbed;
                    bool otherGrabsSelf = (otherGrab == ResolveCombat.ATKHIT.Armor || otherGrab == ResolveCombat.ATKHIT.Block) && otherMayHitSelf && self.getGrabbed;
                    // When both agents grab each other, or both checks return Grabbed, the grab
                    // turns into a grab clash: a rebound, a push and an ignore entry, and no grab
                    // candidate.
                    if ((selfGrabsOther && otherGrabsSelf) || (selfGrab == ResolveCombat.ATKHIT.Grabbed && otherGrab == ResolveCombat.ATKHIT.Grabbed))
                    {
                        ref CombatFate.EndResult reference7 = ref fate.result;
                        reference7 |= CombatFate.EndResult.Rebound;
                        combatMessage.reboundFrames = Mathf.Max(combatMessage.reboundFrames, context.gpSettings.grabClangReboundFrames);
                        Vector2 pushDir = GameRules.BlockPushDirection(other.position.x, self.position.x, self.direction);
                        combatMessage.pushVel += pushDir * context.gpSettings.grabClangPush;
                        self.atk.ReadyIgnore(other.contextOrder);

                        hitPoint = __instance.GrabIntersectPoint(self.atk, other.atk, self.hitboxCount, other.hitboxCount);
                        // A zero point from GrabIntersectPoint is replaced by the midpoint between
                        // the two centres.
                        if (hitPoint == Vector3.zero)
                        {
                            hitPoint = (self.center + other.center) * 0.5f;
                        }
                        if (self.combatIndex < other.combatIndex)
                        {
                            context.fx.SpawnFX(__instance.grabClangFX, hitPoint, Vector3.forward, 1f);
                            context.sfxhandler.PlaySFX(__instance.grabClangSFX, context.NextFrameIndex - 1);
                        }
                    }
                    else if (selfGrabsOther)
                    {
                        vulnerable = true;
                    }
                    // Against a projectile, the grab is tested again as attack against attack,
                    // replacing the earlier result. This can make the projectile a candidate even
                    // after the checks above.
                    if (other.isProjectile)
                    {
                        ptr26 = null;
                        ptr29 = null;
                        ptr28 = -1;
                        selfGrab = ((selfIgnoresOther || !hitboxesTouch) ? ResolveCombat.ATKHIT.NotHit : __instance.AttackGrabsAttack(self.atk, other.atk, other.invincible, self.hitboxCount, other.hitboxCount, ref ptr26, ref ptr29, ref ptr28, self.direction, self.center, other.center, other.grounded, other.grabInvulnerability, other.grabType));
                        selfGrabsOther = ((selfGrab == ResolveCombat.ATKHIT.Armor || selfGrab == ResolveCombat.ATKHIT.Block) && selfMayHitOther && other.getGrabbed);
                        if (selfGrabsOther)
                        {
                            vulnerable = true;
                        }
                    }
                    // A projectile being destroyed this frame is never kept as a grab candidate.
                    if (__instance.combatProjectileGettingDestroyed[otherIndex])
                    {
                        vulnerable = false;
                    }
                    // Keeps the nearest candidate over all partners. For example, distances of 3
                    // and then 2 keep the second, while an equal distance keeps the earlier one.
                    if (vulnerable)
                    {
                        if (grabTarget == -1)
                        {
                            grabDistance = (other.center - self.center).magnitude;
                            grabTarget = other.combatIndex;
                        }
                        else
                        {
                            float distance = (other.center - self.center).magnitude;
                            if (distance < grabDistance)
                            {
                                grabDistance = distance;
                                grabTarget = other.combatIndex;
                            }
                        }
                    }
                    fate.combatmessage = combatMessage;
                    fates.ReturnFate(fate, index);
                }
                // Runs once all partners are handled. If another agent already claims this target,
                // the grabber closer to the target wins. For example, an existing grabber at 4
                // loses to this agent at 2.5, while a tie keeps the existing one.
                if (grabTarget > -1 && !cleanlyHit)
                {
                    if (__instance.TryGetPotentialGrab(grabTarget, ref index2))
                    {
                        ResolveCombat.PotentialGrab potentialGrab = __instance.potentialGrabs[index2];
                        Vector2 center = __instance.combatData[grabTarget].center;
                        float magnitude = (center - __instance.combatData[potentialGrab.grabbing].center).magnitude;
                        if ((center - self.center).magnitude < magnitude)
                        {
                            potentialGrab.grabbing = self.combatIndex;
                            __instance.potentialGrabs[index2] = potentialGrab;
                        }
                    }
                    else
                    {
                        ResolveCombat.PotentialGrab item = new ResolveCombat.PotentialGrab
                        {
                            grabbed = grabTarget,
                            grabbing = self.combatIndex
                        };
                        __instance.potentialGrabs.Add(item);
                    }
                }
            }
            // Registers every surviving grab with context.grabindex and collects each agent taking
            // part once, whether as grabbed or as grabbing.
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
            // Grabbed is tested first, so an agent that is both grabbed and grabbing gets only
            // FinishGrab.
            for (int num23 = 0; num23 < count2; num23++)
            {
                ref ResolveCombat.CombatData ptr23 = ref __instance.combatData[__instance.maybeInvolvedInGrabs[num23]];
                CombatFate.Fate fate2 = fates.GetFate(ptr23.agent, ref index3);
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
            // Covers every agent, including any past the 64 that took part in combat this frame.
            for (int num24 = 0; num24 < agents.Length; num24++)
            {
                if (agents[num24].TryGetAttack(ref value))
                {
                    value.EffectIgnore();
                }
            }
            // Closes the fate cycle after all GetFate and ReturnFate calls.
            fates.FinishFates();
            // Emptied again so no grab data stays on __instance between frames.
            __instance.maybeInvolvedInGrabs.Clear();
            __instance.potentialGrabs.Clear();
            return false;
        }

        
        /// <summary>
        /// Parry-style outcome for a harmless attack meeting an enemy attack. It marks a hit with 1
        /// frame of lag, shows the perfect-block effect at 2.7 scale, and records an Armor hit with
        /// zero direction, using the attacker's first hitbox and first hurtbox. target is the agent
        /// whose attack it met.
        /// </summary>
        public static void executeAangCode(ref CombatFate.Fate fate, ref GameAgentCombat.CombatMessage combatmessage, GameInstance context, ref ResolveCombat.CombatData attacker, ref ResolveCombat.CombatData target, Vector3 hitpos, ref ResolveCombat combatInstance)
        {

            // Unlike the standard path, lag is set directly to 1 rather than combined with
            // Mathf.Max, so it replaces any larger lag this pair or earlier pairs had set in
            // combatmessage.
            ref CombatFate.EndResult endResult = ref fate.result;
            endResult |= CombatFate.EndResult.Hit;
            combatmessage.lag = 1;

            HitBox atk = attacker.atk.GetHitBox(0);

            // A zero hit position means no interaction point was computed for this pair, so the
            // effect falls back to the attacker's position.
            if (hitpos == Vector3.zero)
            {
                hitpos = attacker.position;
            }

            context.fx.SpawnFX(combatInstance.perfectBlockFX, hitpos, Vector3.forward, 2.7f);
            // Both positions passed to AddHit are the effect point, and the direction argument is
            // 0.
            combatInstance.AddHit(fate.hitlist, ResolveCombat.ATKHIT.Armor, false, false, atk, attacker.hrt.GetHurtBox(0), hitpos, hitpos, 0, ref attacker, ref target);

        }
    }
}
