// Stand-in for the game's jumps (Nick.GameAgentJumps and its jump kinds), the float sources that
// jumps read their numbers from, and the easing they use. The sources evaluate for real from the
// fighter; a jump does what its own UpdateJump says, and the host drives it frame by frame.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Nick
{
    public class GameAgentJumps : AgentModule
    {
        public List<AgentJump> registeredJumps = new List<AgentJump>();
        public int registeredJumpsCount;
        /// <summary>The jump StartJump began last, or null.</summary>
        public AgentJump currentJump;
        public int JumpsLeft;
        public int AirDashesLeft;

        public void PrepareJumpsPreMoveset(bool recycled) { }
        public void PrepareJumps() { }

        public void RegisterJump(AgentJump jump)
        {
            registeredJumps.Add(jump);
            registeredJumpsCount++;
        }

        /// <summary>Begins the registered jump at index; an index outside the list starts nothing.</summary>
        public void StartJump(string id, int index)
        {
            if (index < 0 || index >= registeredJumpsCount) return;
            currentJump = registeredJumps[index];
            currentJump.BeginJump();
        }
    }

    public class AgentJump
    {
        public GameAgent agent;
        public virtual void PrepareJump(GameAgent ga) { agent = ga; }
        public virtual void BeginJump() { }
        public virtual void UpdateJump(float dt) { }
        public virtual void EndJump() { }
    }

    public class ClampMomentumJump : AgentJump
    {
        public float timer, timerEnd, damage;
        public int sign = 1;
        public Vector2 speedStart, speedClamp, speedResist;

        /// <summary>The game's update; the plugin's prefix replaces it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void UpdateJump(float dt) { }
    }

    public class AirDashJump : AgentJump
    {
        public FloatSourceContainer xDir, yDir, speedStart, speedEnd, speedUpMult, speedDownMult, frames, redirectFrames;
        public Vector2 dir;
        public float speedA, speedB, speedM, speedD, timer, timerEnd, timerRedirect;
        public EliasEase.Ease easeSpeed = EliasEase.Ease.Linear;

        /// <summary>Keeps dir a unit vector (or zero).</summary>
        public void FineAdjustDir() { dir.Normalize(); }
    }

    public static class EliasEase
    {
        public enum Ease { Linear }

        public static float Evaluate(float from, float to, float t, Ease ease) => from + (to - from) * Mathf.Clamp01(t);
    }

    /// <summary>A constant; the kinds below read the fighter instead.</summary>
    public class FloatSource
    {
        public float value;
        public FloatSource() { }
        public FloatSource(float value) { this.value = value; }
        public virtual float GetValue(GameAgent agent) => value;
    }

    public class FloatSourceContainer
    {
        public FloatSource source;
        public FloatSourceContainer(FloatSource source) { this.source = source; }
        public float GetValue(GameAgent agent) => source.GetValue(agent);
    }

    /// <summary>The fighter's float data by id; 0 when it has no data or no such id.</summary>
    public class FSData : FloatSource
    {
        public string id;
        public override float GetValue(GameAgent agent) => agent.TryGetData(out GameAgentData d) ? d.GetFloat(id) : 0f;
    }

    public class FSMovement : FloatSource
    {
        public enum Attributes { FACINGX }
        public Attributes attr;
        public override float GetValue(GameAgent agent) => agent.Facing;
    }

    public class FSFunc : FloatSource
    {
        public enum FuncWay { LERP }
        public FuncWay way;
        public FloatSourceContainer fsca, fscb, fscc;
        public override float GetValue(GameAgent agent) => Mathf.Lerp(fsca.GetValue(agent), fscb.GetValue(agent), fscc.GetValue(agent));
    }
}
