// Stand-in for the game's combat (Nick): attacks and hurtsets with their boxes, the per-frame
// combat resolution, fates and combat messages, and the match's grab index, stats and settings.
// Where the game decides from its own content, a plain rule on the boxes and flags decides here:
// boxes that overlap, the invincible flag, a blocking hurtset, a grabbing hitbox, the projectile
// levels. Effects and sounds are only recorded.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Nick
{
    public class AtkProp
    {
        public enum Direction { Stop, Up, Down }
        public enum GrabType { Normal }

        public float dmg, knockback, hitlag, hitlagself, blocklag, blockpush, blockstun;
        public bool launcher, unblockable, pierceinvincible;
        public int launcharmorlevel;
        public Direction dir;

        public static AtkProp CreateCopy(AtkProp prop) => (AtkProp)prop.MemberwiseClone();
        public void Empty()
        {
            dmg = knockback = hitlag = hitlagself = blocklag = blockpush = blockstun = 0f;
            launcher = unblockable = pierceinvincible = false;
            launcharmorlevel = 0;
            dir = Direction.Stop;
        }
        public float dmgtot(GameInstance context) => dmg;
    }

    public class CollisionBubble
    {
        public Vector2 center;
        public float radius = 1f;
        public float Radius => radius;
        public bool Overlaps(CollisionBubble other) => (center - other.center).magnitude <= radius + other.radius;
        /// <summary>The point at the given distance from the other bubble's centre, toward this one.</summary>
        public Vector3 IntersectPointAccurateOnRadius(CollisionBubble other, float distance)
        {
            Vector2 toward = center - other.center;
            toward.Normalize();
            return other.center + toward * distance;
        }
    }

    /// <summary>An axis-aligned box around a set of bubbles.</summary>
    public struct BBox
    {
        public Vector2 min, max;
        public float width => max.x - min.x;
        public Vector2 center => (min + max) * 0.5f;
        public bool Intersects(BBox o) => min.x <= o.max.x && o.min.x <= max.x && min.y <= o.max.y && o.min.y <= max.y;
        public BBox Union(BBox o) => new BBox { min = new Vector2(Math.Min(min.x, o.min.x), Math.Min(min.y, o.min.y)), max = new Vector2(Math.Max(max.x, o.max.x), Math.Max(max.y, o.max.y)) };
        public static BBox Around(List<CollisionBubble> bubbles)
        {
            // Starts empty: a box that intersects nothing and leaves any box it is united with as it is.
            var box = new BBox { min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue) };
            if (bubbles != null) foreach (var b in bubbles) box = box.Union(Of(b));
            return box;
        }
        private static BBox Of(CollisionBubble b) => new BBox { min = b.center - new Vector2(b.radius, b.radius), max = b.center + new Vector2(b.radius, b.radius) };
    }

    public class HitBox
    {
        public Vector2 offset;
        public CollisionBubble cb = new CollisionBubble();
        public AtkProp prop = new AtkProp();
        /// <summary>A grabbing hitbox grabs instead of hitting.</summary>
        public bool grab;
        /// <summary>Takes part in attack-on-attack interactions (clangs).</summary>
        public bool interacts;
    }

    public class HurtBox
    {
        public Vector2 offset;
        public CollisionBubble cb = new CollisionBubble();
        public int armor;
        public int TotalArmor => armor;
    }

    public class GameAgentAttack : AgentModule
    {
        public Dictionary<string, int> propIdDict = new Dictionary<string, int>();
        public List<AtkProp> propList = new List<AtkProp>();
        public int propCount;
        public List<HitBox> hitboxes = new List<HitBox>();
        public HashSet<int> ignored = new HashSet<int>();
        public HashSet<int> readyIgnored = new HashSet<int>();
        public List<int> fxAsked = new List<int>();
        public List<int> sfxAsked = new List<int>();

        public bool hasGrabbingHitbox => hitboxes.Exists(h => h.grab);
        public void PrepareAttack() { }
        public HitBox GetHitBox(int i) => hitboxes[i];
        public bool Ignores(int contextOrder) => ignored.Contains(contextOrder);
        public void ReadyIgnore(int contextOrder) { readyIgnored.Add(contextOrder); }
        public void EffectIgnore() { ignored.UnionWith(readyIgnored); readyIgnored.Clear(); }
        public void SpawnFX(int hitbox, Vector3 at, Vector3 dir) { fxAsked.Add(hitbox); }
        public void PlaySFX(int hitbox) { sfxAsked.Add(hitbox); }
    }

    public class GameAgentHurtset : AgentModule
    {
        public List<HurtBox> hurtboxes = new List<HurtBox>();
        /// <summary>A blocking hurtset turns hits into blocks.</summary>
        public bool blocking;
        public void PrepareHurtset() { }
        public HurtBox GetHurtBox(int i) => hurtboxes[i];
    }

    public class GameAgentCombat : AgentModule
    {
        public struct CombatMessage
        {
            public CombatFate.EndResult result;
            public List<ResolveCombat.CombatHit> hitlist, hurtlist;
            public int hits, hurts, turn, redirectPlayerIndex, redirectPlayerTeam, redirectPlayerGameTeam;
            public float lag, damage, reboundFrames, stunFrames;
            public Vector2 pushVel, redirect;
        }

        public void PrepareCombat() { }
        public void PrepareCombatIds() { }
    }

    public class CombatFate
    {
        [Flags]
        public enum EndResult
        {
            None = 0, Hit = 1, Blocked = 2, CheckHurtPointers = 4, LauncherHitAndNotBlocked = 8, Clang = 16, Rebound = 32,
            Redirect = 64, Spinout = 128, Stun = 256, SingleStunTurn = 512, ProjectileDestroyed = 1024, StartGrab = 2048, FinishGrab = 4096, Hurt = 8192,
        }

        public struct Fate
        {
            public GameAgent ga;
            public EndResult result;
            public GameAgentCombat.CombatMessage combatmessage;
            public List<ResolveCombat.CombatHit> hitlist, hurtlist;
        }

        public List<Fate> fateList = new List<Fate>();
        public int usedFates;

        public void BeginFates() { fateList.Clear(); usedFates = 0; }

        /// <summary>A copy of the fighter's fate this frame (a new one the first time) and its slot.</summary>
        public Fate GetFate(GameAgent agent, ref int index)
        {
            for (index = 0; index < usedFates; index++)
                if (fateList[index].ga == agent) return fateList[index];
            fateList.Add(new Fate { ga = agent, hitlist = new List<ResolveCombat.CombatHit>(), hurtlist = new List<ResolveCombat.CombatHit>() });
            return fateList[usedFates++];
        }

        public void ReturnFate(Fate fate, int index) { fateList[index] = fate; }

        /// <summary>Sends each fate to its fighter; the plugin's prefix replaces it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FinishFates() { }
    }

    public static class GameRules
    {
        public static bool EnemyTeams(int a, int b) => a != b;
        /// <summary>Pushes away from fromX; against the facing when both stand at the same x.</summary>
        public static Vector2 BlockPushDirection(float fromX, float toX, int direction) => new Vector2(fromX == toX ? -direction : Mathf.Sign(toX - fromX), 0f);
    }

    public class GameplaySettings
    {
        public float blockTimingWindow, blockPerfectLagFrames, blockProjectilePerfectLagFrames, blockGoodReducePush, blockGoodReduceStun,
            clangLagFrames, clangPowerLagFrames, grabClangReboundFrames, grabClangPush, normalBeatByPowerReboundFrames;
    }

    public class MatchStats
    {
        public List<(int from, int to, float dmg)> damage = new List<(int, int, float)>();
        public List<int> critical = new List<int>();
        public void Damage(int from, int to, float dmg) { damage.Add((from, to, dmg)); }
        public void EnterCritDamage(int player) { critical.Add(player); }
    }

    public class GrabIndex
    {
        public List<(int grabbing, int grabbed)> grabs = new List<(int, int)>();
        public void RegisterGrab(int grabbing, int grabbed) { grabs.Add((grabbing, grabbed)); }
        public bool Grabbed(int contextOrder) => grabs.Exists(g => g.grabbed == contextOrder);
        public bool Grabbing(int contextOrder) => grabs.Exists(g => g.grabbing == contextOrder);
    }

    public class ResolveCombat
    {
        public enum ATKHIT { NotHit, Hit, Block, Armor, Invincible, Grabbed }
        public enum ATKINTERACT { NotHit, Clang, PowerClang, Rebound, Redirected, Redeflected, Restunned, Reflected, Destroyed, Grabbed }
        public enum BlockQuality { Missed, Well, Perfect }

        public struct CombatData
        {
            public GameAgent agent;
            public int combatIndex, contextOrder, attackTeam, defendTeam, gameTeam, playerIndex, direction, projectileLevel, hitboxCount, hurtboxCount, grabInvulnerability;
            public bool isPlayer, grounded, hasCombat, hasAttack, hasHurtset, hasCombatBBox, hasInteractingHitbox, isProjectile, invincible, getGrabbed;
            public Vector2 position, center;
            public GameAgentAttack atk;
            public GameAgentHurtset hrt;
            public BBox atkBBox, hrtBBox, combatBBox;
            public AtkProp.GrabType grabType;
            public float blockTimingFrames, blockHoldVertical, blockHoldHorizontal, damage, criticalDamage;
        }

        /// <summary>Up to 15 overlapping neighbours of one fighter, by combat index.</summary>
        public unsafe struct AgentLoop
        {
            public fixed byte indices[15];
            public int length;
        }

        public struct PotentialGrab { public int grabbing, grabbed; }

        public struct CombatHit
        {
            public ATKHIT result;
            public bool blocked, perfect;
            public HitBox hitbox;
            public HurtBox hurtbox;
            public GameAgent attacker, target;
        }

        public CombatData[] combatData = new CombatData[64];
        public bool[] combatHasBbox = new bool[64], combatProjectileGettingGrabbed = new bool[64], combatProjectileGettingDestroyed = new bool[64],
            combatProjectileUseful = new bool[64], combatGeneralUseful = new bool[64];
        public BBox[] combatBboxes = new BBox[64];
        public AgentLoop[] combatLoops = new AgentLoop[64];
        public List<PotentialGrab> potentialGrabs = new List<PotentialGrab>();
        public List<int> maybeInvolvedInGrabs = new List<int>();

        public string clangFX = "clang", powerClangFX = "powerClang", reboundFX = "rebound", spinoutFX = "spinout", stunFX = "stun", stunTurnFX = "stunTurn",
            perfectBlockFX = "perfectBlock", wellBlockFX = "wellBlock", blockFX = "block", invincibleFX = "invincible", grabClangFX = "grabClang";
        public string clangSFX = "clang", powerClangSFX = "powerClang", reboundSFX = "rebound", spinoutSFX = "spinout", stunSFX = "stun", stunTurnSFX = "stunTurn",
            redirectSFX = "redirect", invincibleSFX = "invincible", grabClangSFX = "grabClang";

        /// <summary>The game's combat pass; the plugin's prefix replaces it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResolveCombatLinear(GameAgent[] agents, GameInstance context) { }

        /// <summary>First hitbox of a (grabbing ones only, or non-grabbing ones only) touching a hitbox of b.</summary>
        private static bool Touch(GameAgentAttack a, GameAgentAttack b, int na, int nb, bool grabbing, out HitBox ha, out HitBox hb)
        {
            for (int i = 0; i < na; i++)
                for (int j = 0; j < nb; j++)
                    if (a.GetHitBox(i).grab == grabbing && a.GetHitBox(i).cb.Overlaps(b.GetHitBox(j).cb))
                    {
                        ha = a.GetHitBox(i);
                        hb = b.GetHitBox(j);
                        return true;
                    }
            ha = hb = null;
            return false;
        }

        private static Vector3 Midpoint(HitBox a, HitBox b) => (a.cb.center + b.cb.center) * 0.5f;

        public ATKHIT AttackOnHurtSet(GameAgentAttack atk, GameAgentHurtset hrt, bool invincible, int hitboxCount, int hurtboxCount, ref HitBox hitbox, ref HurtBox hurtbox, ref int index, int direction, Vector2 atkCenter, Vector2 hrtCenter, bool grounded, bool grabbing, int grabInvulnerability, AtkProp.GrabType grabType)
        {
            for (int i = 0; i < hitboxCount; i++)
                for (int j = 0; j < hurtboxCount; j++)
                    if (atk.GetHitBox(i).grab == grabbing && atk.GetHitBox(i).cb.Overlaps(hrt.GetHurtBox(j).cb))
                    {
                        hitbox = atk.GetHitBox(i);
                        hurtbox = hrt.GetHurtBox(j);
                        index = i;
                        if (invincible) return ATKHIT.Invincible;
                        // A grab that lands holds the target like armor.
                        if (grabbing) return ATKHIT.Armor;
                        return hrt.blocking ? ATKHIT.Block : ATKHIT.Hit;
                    }
            return ATKHIT.NotHit;
        }

        public ATKHIT AttackGrabsAttack(GameAgentAttack atk, GameAgentAttack other, bool invincible, int hitboxCount, int otherCount, ref HitBox hitbox, ref HitBox otherHitbox, ref int index, int direction, Vector2 atkCenter, Vector2 otherCenter, bool grounded, int grabInvulnerability, AtkProp.GrabType grabType)
        {
            if (!Touch(atk, other, hitboxCount, otherCount, true, out hitbox, out otherHitbox)) return ATKHIT.NotHit;
            index = atk.hitboxes.IndexOf(hitbox);
            return invincible ? ATKHIT.Invincible : ATKHIT.Armor;
        }

        /// <summary>What happens to a's attack when it meets b's: touching attacks clang.</summary>
        public ATKINTERACT AttackInteraction(GameAgentAttack a, GameAgentAttack b, int na, int nb, int levelA, int levelB, ref Vector3 point, ref bool awayA, ref AtkProp.Direction dir, ref bool awayB, ref float lag, ref float damage)
        {
            if (!Touch(a, b, na, nb, false, out HitBox ha, out HitBox hb)) return ATKINTERACT.NotHit;
            point = Midpoint(ha, hb);
            return ATKINTERACT.Clang;
        }

        /// <summary>What happens to projectile a's attack when it meets b's: a lower level is destroyed, else they clang.</summary>
        public ATKINTERACT AttackInteractionProjectile(GameAgentAttack a, GameAgentAttack b, int na, int nb, int levelA, int levelB, ref Vector3 point, ref bool awayA, ref AtkProp.Direction dir, ref bool awayB, ref float lag, ref float damage)
        {
            ATKINTERACT touching = AttackInteraction(a, b, na, nb, levelA, levelB, ref point, ref awayA, ref dir, ref awayB, ref lag, ref damage);
            return touching != ATKINTERACT.NotHit && levelA < levelB ? ATKINTERACT.Destroyed : touching;
        }

        /// <summary>Blocks begun less than half the window ago are perfect, within the window well, else missed.</summary>
        public BlockQuality GetBlockQuality(float window, float blockTimingFrames, float holdVertical, float holdHorizontal, AtkProp.Direction dir, Vector2 blockerCenter, Vector2 attackerCenter, int attackerDirection)
            => blockTimingFrames < window / 2f ? BlockQuality.Perfect : (blockTimingFrames < window ? BlockQuality.Well : BlockQuality.Missed);

        /// <summary>Midpoint of a's grabbing hitbox and the b hitbox it touches; zero when none touch.</summary>
        public Vector3 GrabIntersectPoint(GameAgentAttack a, GameAgentAttack b, int na, int nb)
            => Touch(a, b, na, nb, true, out HitBox ha, out HitBox hb) ? Midpoint(ha, hb) : Vector3.zero;

        public bool TryGetPotentialGrab(int grabbed, ref int index)
        {
            index = potentialGrabs.FindIndex(g => g.grabbed == grabbed);
            return index >= 0;
        }

        public void AddHit(List<CombatHit> hitlist, ATKHIT result, bool blocked, bool perfect, HitBox hitbox, HurtBox hurtbox, Vector3 from, Vector3 to, int direction, ref CombatData attacker, ref CombatData target)
            => hitlist.Add(new CombatHit { result = result, blocked = blocked, perfect = perfect, hitbox = hitbox, hurtbox = hurtbox, attacker = attacker.agent, target = target.agent });

        public void AddHurt(List<CombatHit> hurtlist, ATKHIT result, bool blocked, bool perfect, HitBox hitbox, HurtBox hurtbox, Vector3 from, Vector3 to, int direction, ref CombatData attacker, ref CombatData target)
            => AddHit(hurtlist, result, blocked, perfect, hitbox, hurtbox, from, to, direction, ref attacker, ref target);
    }
}
