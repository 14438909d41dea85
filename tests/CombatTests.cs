/*
 * Exercises ResolveCombatLinear on small scenes of fighters that each sit on their own team, with
 * one hurtbox and hitboxes offset along x. Outcomes are read back from each agent's
 * receivedMessage and from the shared GameInstance, which records fx, sounds, damage stats and
 * grabs. xUnit builds a new class instance for each test case, so every case starts with a fresh
 * context. Most cases place fighters at distances chosen so that particular circles just overlap.
 */
using Nick;
using UnityEngine;
using Xunit;
using End = Nick.CombatFate.EndResult;

namespace NASB_Nitro.Tests
{
    public class CombatTests
    {
        private readonly GameInstance context = new GameInstance();

        /// <summary>A set-up fighter on its own team with one hurtbox of radius 0.5 at its position.</summary>
        private GameAgent Fighter(float x, int team, bool faceLeft = false)
        {
            // The "other" fighter is replaced with fresh combat, hurtset and combat data before
            // Initiate. Its team number also serves as the fighter's order and player index in
            // grab results.
            GameAgent agent = Setup.Spawn("other", context);
            agent.position = new Vector2(x, 0f);
            if (faceLeft) agent.movement.direction = GameAgentMovement.Direction.LEFT;
            agent.combat = new GameAgentCombat();
            agent.hurtset = new GameAgentHurtset();
            agent.hurtset.hurtboxes.Add(new HurtBox { cb = { radius = 0.5f } });
            agent.combatInfo = new ResolveCombat.CombatData { attackTeam = team, defendTeam = team, gameTeam = team, contextOrder = team, playerIndex = team, isPlayer = true, getGrabbed = true };
            agent.Initiate();
            return agent;
        }

        private static HitBox Hitbox(GameAgent agent, float offset, float radius, float dmg, bool grab = false, bool interacts = false)
        {
            var h = new HitBox { offset = new Vector2(offset, 0f), cb = { radius = radius }, grab = grab, interacts = interacts };
            // Knockback equals damage, and each lag field has its own value: 4 lands on the
            // target, 3 on the attacker and 2 on a block. That way every lag assertion shows which
            // field fed it.
            h.prop = new AtkProp { dmg = dmg, knockback = dmg, hitlag = 4f, hitlagself = 3f, blocklag = 2f, blockpush = 1.5f, blockstun = 6f };
            agent.attack.hitboxes.Add(h);
            return h;
        }

        private void Resolve(params GameAgent[] agents) => new ResolveCombat().ResolveCombatLinear(agents, context);

        [Fact]
        public void ACleanHitLandsOnce()
        {
            // A's hitbox is centred at x 1 with radius 0.5, and b's hurtbox is at 1.6 with radius
            // 0.5. The centres are 0.6 apart, less than the combined 1.0, so the two overlap.
            GameAgent a = Fighter(0f, 0), b = Fighter(1.6f, 1);
            Hitbox(a, 1f, 0.5f, 10f);
            // A critical threshold of 5 sits below the hit's 10 damage, and one critical entry is
            // expected.
            b.combatInfo.criticalDamage = 5f;
            Resolve(a, b);

            GameAgentCombat.CombatMessage hit = a.receivedMessage, hurt = b.receivedMessage;
            Assert.True(hit.result.HasFlag(End.Hit));
            Assert.Equal(1, hit.hits);
            Assert.Same(b, hit.hitlist[0].target);
            Assert.Equal(3f, hit.lag);
            Assert.Equal(1, hurt.hurts);
            Assert.Equal(ResolveCombat.ATKHIT.Hit, hurt.hurtlist[0].result);
            Assert.Equal(4f, hurt.lag);
            Assert.True(hurt.result.HasFlag(End.CheckHurtPointers | End.Hurt));
            Assert.False(hurt.result.HasFlag(End.Hit));
            Assert.False(hurt.result.HasFlag(End.Blocked));
            Assert.Equal((0, 1, 10f), Assert.Single(context.stats.damage));
            Assert.Equal(1, Assert.Single(context.stats.critical));

            // Clearing the messages and resolving again yields no result, which shows that a
            // hitbox does not land twice on the same target.
            a.receivedMessage = b.receivedMessage = default;
            Resolve(a, b);
            Assert.Equal(End.None, a.receivedMessage.result);
            Assert.Equal(End.None, b.receivedMessage.result);

            // A single point of damage is still a hit.
            GameAgent c = Fighter(0f, 2), d = Fighter(1.6f, 3);
            Hitbox(c, 1f, 0.5f, 1f);
            Resolve(c, d);
            Assert.Equal(1, c.receivedMessage.hits);
        }

        [Theory]
        [InlineData(10f, "block", 1.5f, 6f)]
        [InlineData(3f, "wellBlock", 0.75f, 3f)]
        [InlineData(1f, "perfectBlock", 0f, 0.1f)]
        public void ABlockPushesAndStunsByItsTiming(float blockTimingFrames, string fx, float push, float stun)
        {
            // The timing window is 4 frames. At 10 frames the target gets a plain block with the
            // prop's push of 1.5 and stun of 6. At 3 frames it gets a good block, halved to 0.75
            // and 3. At 1 frame it gets a perfect block with no push, a 0.1 stun and 9 frames of
            // lag on both sides.
            context.gpSettings.blockTimingWindow = 4f;
            context.gpSettings.blockGoodReducePush = context.gpSettings.blockGoodReduceStun = 0.5f;
            context.gpSettings.blockPerfectLagFrames = 9f;
            GameAgent a = Fighter(0f, 0), b = Fighter(1.6f, 1);
            Hitbox(a, 1f, 0.5f, 10f);
            b.hurtset.blocking = true;
            b.combatInfo.blockTimingFrames = blockTimingFrames;
            Resolve(a, b);

            Assert.Equal(fx, Assert.Single(context.fx.spawned).fx);
            Assert.True(b.receivedMessage.result.HasFlag(End.Blocked));
            Assert.Equal(push, b.receivedMessage.pushVel.x, 5);
            Assert.Equal(stun, b.receivedMessage.stunFrames, 5);
            Assert.Equal(fx == "perfectBlock" ? 9f : 2f, b.receivedMessage.lag);
            Assert.Equal(fx == "perfectBlock" ? 9f : 2f, a.receivedMessage.lag);
        }

        [Fact]
        public void AnInvincibleTargetIsNotHurt()
        {
            GameAgent a = Fighter(0f, 0), b = Fighter(1.6f, 1);
            Hitbox(a, 1f, 0.5f, 10f);
            // Invincibility still gives the attacker its 3 frames and the target 4 frames of lag.
            // It records no damage and asks for no hit fx, only the invincible effect and sound.
            b.combatInfo.invincible = true;
            Resolve(a, b);

            Assert.Equal(3f, a.receivedMessage.lag);
            Assert.Equal("invincible", Assert.Single(context.fx.spawned).fx);
            Assert.Equal("invincible", Assert.Single(context.sfxhandler.played));
            Assert.Equal(4f, b.receivedMessage.lag);
            Assert.Empty(context.stats.damage);
            Assert.Empty(a.attack.fxAsked);
        }

        [Fact]
        public void TouchingAttacksClangApart()
        {
            context.gpSettings.clangLagFrames = 5f;
            // B faces left, so its hitbox sits at 2.4 - 1 = 1.4, while a's sits at 1. The centres
            // are 0.4 apart and both hitboxes interact, so they clang. The fx lands at the
            // midpoint 1.2 and pushes a left and b right.
            GameAgent a = Fighter(0f, 0), b = Fighter(2.4f, 1, faceLeft: true);
            Hitbox(a, 1f, 0.5f, 10f, interacts: true);
            Hitbox(b, 1f, 0.5f, 10f, interacts: true);
            Resolve(a, b);

            Assert.True(a.receivedMessage.result.HasFlag(End.Clang));
            Assert.True(b.receivedMessage.result.HasFlag(End.Clang));
            Assert.Equal(-0.3f, a.receivedMessage.pushVel.x, 5);
            Assert.Equal(0.3f, b.receivedMessage.pushVel.x, 5);
            Assert.Equal(5f, a.receivedMessage.lag);
            Assert.Equal(0, a.receivedMessage.hits + b.receivedMessage.hurts);
            var clang = Assert.Single(context.fx.spawned);
            Assert.Equal(("clang", 1.2f), (clang.fx, clang.at.x));
        }

        [Fact]
        public void AHarmlessAttackMeetingAnEnemyAttackIsAHitWithOneFrameOfLag()
        {
            // A's zero-damage hitbox at 1.5 meets b's hitbox at 2.9 - 1 = 1.9. A's message is only
            // a Hit marked Armor with 1 frame of lag, and b gets nothing.
            GameAgent a = Fighter(0.5f, 0), b = Fighter(2.9f, 1, faceLeft: true);
            Hitbox(a, 1f, 0.5f, 0f);
            Hitbox(b, 1f, 0.5f, 10f);
            Resolve(a, b);

            Assert.Equal(End.Hit, a.receivedMessage.result);
            Assert.Equal(1f, a.receivedMessage.lag);
            Assert.Equal(ResolveCombat.ATKHIT.Armor, Assert.Single(a.receivedMessage.hitlist).result);
            var fx = Assert.Single(context.fx.spawned);
            Assert.Equal(("perfectBlock", new Vector3(0.5f, 0f, 0f), 2.7f), fx);
            Assert.Equal(End.None, b.receivedMessage.result);

            // Once per target, and not once the attack ignores the other, even if that one hurts it.
            a.receivedMessage = default;
            Resolve(a, b);
            Assert.Equal(End.None, a.receivedMessage.result);
            GameAgent c = Fighter(0.5f, 2), d = Fighter(2f, 3, faceLeft: true);
            Hitbox(c, 1f, 0.5f, 0f);
            Hitbox(d, 1f, 0.5f, 10f);
            // The 3 matches d's team number, which Fighter also used for d's order and player
            // index.
            c.attack.ReadyIgnore(3);
            c.attack.EffectIgnore();
            Resolve(c, d);
            Assert.Equal(1, c.receivedMessage.hurts);
            Assert.Equal(0, c.receivedMessage.hits);
        }

        [Fact]
        public void AProjectileOfLowerLevelIsDestroyed()
        {
            context.gpSettings.clangLagFrames = 5f;
            GameAgent projectile = Fighter(0f, 0), b = Fighter(0.8f, 1);
            // The projectile has no hurtbox and b's hurtbox is raised to y 5, so only the two
            // hitboxes can meet. B's projectile level of 1 is what destroys the projectile, which
            // takes the clang lag of 5.
            projectile.hurtset.hurtboxes.Clear();
            b.hurtset.hurtboxes[0].offset = new Vector2(0f, 5f);
            projectile.combatInfo.isProjectile = true;
            b.combatInfo.projectileLevel = 1;
            Hitbox(projectile, 0f, 0.5f, 10f, interacts: true);
            Hitbox(b, 0f, 0.5f, 10f, interacts: true);
            Resolve(projectile, b);

            Assert.True(projectile.receivedMessage.result.HasFlag(End.ProjectileDestroyed));
            Assert.Equal(5f, projectile.receivedMessage.lag);
            Assert.False(b.receivedMessage.result.HasFlag(End.ProjectileDestroyed));
        }

        [Fact]
        public void TheNearerGrabberGrabs()
        {
            // Far faces left, so its grab box sits at 1.3 with radius 1 and reaches the target's
            // hurtbox. Near's box sits at -0.5 and also reaches it. Only the pair (0, 1) is
            // recorded: near, with order 0, grabs the target, with order 1, and far gets no
            // result.
            GameAgent far = Fighter(1.8f, 2, faceLeft: true), target = Fighter(0f, 1), near = Fighter(-1f, 0);
            Hitbox(far, 0.5f, 1f, 0f, grab: true);
            Hitbox(near, 0.5f, 0.5f, 0f, grab: true);
            Resolve(far, target, near);

            Assert.Equal((0, 1), Assert.Single(context.grabindex.grabs));
            Assert.True(near.receivedMessage.result.HasFlag(End.StartGrab));
            Assert.True(target.receivedMessage.result.HasFlag(End.FinishGrab));
            Assert.Equal(End.None, far.receivedMessage.result);
        }

        [Fact]
        public void MutualGrabsClang()
        {
            context.gpSettings.grabClangReboundFrames = 8f;
            context.gpSettings.grabClangPush = 2f;
            // Each grab box sits at x 0.5 and reaches the other fighter's hurtbox, so the grabs
            // meet. Both rebound for 8 frames and are pushed 2 apart, and no grab is recorded.
            GameAgent a = Fighter(0f, 0), b = Fighter(1f, 1, faceLeft: true);
            Hitbox(a, 0.5f, 0.5f, 0f, grab: true);
            Hitbox(b, 0.5f, 0.5f, 0f, grab: true);
            Resolve(a, b);

            Assert.True(a.receivedMessage.result.HasFlag(End.Rebound));
            Assert.Equal(8f, b.receivedMessage.reboundFrames);
            Assert.Equal(-2f, a.receivedMessage.pushVel.x);
            Assert.Equal(2f, b.receivedMessage.pushVel.x);
            Assert.Equal("grabClang", Assert.Single(context.fx.spawned).fx);
            Assert.Empty(context.grabindex.grabs);
        }

        [Fact]
        public void FinishingSkipsFatesWithoutFighterOrResult()
        {
            GameAgent hit = Fighter(0f, 0), idle = Fighter(5f, 1), late = Fighter(9f, 2);
            CombatFate fates = context.fates;
            // Fates are filled in by hand. One has a fighter and a hit. Idle's fate is taken but
            // never given a result. One has a result but no fighter and is counted in usedFates.
            // Late's fate is appended without raising usedFates. Only the first should reach its
            // fighter.
            fates.BeginFates();
            int index = -1;
            CombatFate.Fate fate = fates.GetFate(hit, ref index);
            fate.result = End.Hit;
            fate.hitlist.Add(default);
            fates.ReturnFate(fate, index);
            fates.GetFate(idle, ref index);
            fates.fateList.Add(new CombatFate.Fate { result = End.Hit });
            fates.usedFates++;
            fates.fateList.Add(new CombatFate.Fate { ga = late, result = End.Hit, hitlist = new(), hurtlist = new() });
            fates.FinishFates();

            Assert.Equal(End.Hit, hit.receivedMessage.result);
            Assert.Equal(1, hit.receivedMessage.hits);
            Assert.Equal(0, hit.receivedMessage.hurts);
            Assert.Equal(End.None, idle.receivedMessage.result);
            Assert.Equal(End.None, late.receivedMessage.result);
        }
    }
}
