// Stand-in for the game's fighter (Nick.GameAgent), its components and the match it plays in
// (GameInstance). Whoever spawns a fighter sets the components it has; a component left null is
// one the fighter lacks. Setup steps that only serve rendering, sound or AI have plain bodies.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Nick
{
    public class GameAgent : MonoBehaviour
    {
        public string gameUniqueIdentifier = "";
        public string GameUniqueIdentifier => gameUniqueIdentifier;
        public GameInstance context;
        public float state_dt = 1f;
        public int combatIndex;
        /// <summary>Where the fighter stands; hit and hurt boxes sit at offsets from it.</summary>
        public Vector2 position;
        /// <summary>The fighter's own combat fields (teams, flags, grab and block values); the rest
        /// of ResolveCombat.CombatData is filled from its components.</summary>
        public ResolveCombat.CombatData combatInfo;
        /// <summary>The last message the combat resolution sent this fighter.</summary>
        public GameAgentCombat.CombatMessage receivedMessage;

        public AgentLag lagState = new AgentLag();
        public AgentLag lagMovement = new AgentLag();
        public GameAgentSkins skins;
        public GameAgentColors colors;
        public GameAgentFX fx;
        public GameAgentSFX sfx;
        public GameAgentData data;
        public GameAgentBones bones;
        public GameAgentCamInfo caminfo;
        public GameAgentGrabs grabs;
        public GameAgentAttack attack;
        public GameAgentHurtset hurtset;
        public GameAgentCombat combat;
        public GameAgentAnimation anim;
        public GameAgentStage stage;
        public GameAgentControls controls;
        public GameAgentStandardInput standardinput;
        public GameAgentJumps jumps;
        public GameAgentCustomCalls customcalls;
        public GameAgentStateMachine statemachine;
        public GameAgentMovement movement;
        public GameAgentCPU cpu;
        public GameAgentSports sports;
        public GameAgentDecor decor;
        public AgentMiscUpdate[] miscUpdate = new AgentMiscUpdate[0];

        /// <summary>Sets the fighter up; the plugin's prefix replaces this body.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initiate(bool recycled = false, bool nosort = false) { }

        public bool TryGetMovement(out GameAgentMovement m) => (m = movement) != null;
        public bool TryGetData(out GameAgentData d) => (d = data) != null;
        public bool TryGetControls(out GameAgentControls c) => (c = controls) != null;
        public bool TryGetAttack(ref GameAgentAttack a) => (a = attack) != null;

        public int Facing => movement != null && movement.direction == GameAgentMovement.Direction.LEFT ? -1 : 1;

        /// <summary>Moves every hit and hurt box to the fighter's position, mirrored by facing.</summary>
        public void UpdateCombatBBoxes()
        {
            if (attack != null) foreach (var h in attack.hitboxes) h.cb.center = position + new Vector2(h.offset.x * Facing, h.offset.y);
            if (hurtset != null) foreach (var h in hurtset.hurtboxes) h.cb.center = position + new Vector2(h.offset.x * Facing, h.offset.y);
        }

        public ResolveCombat.CombatData GetCombatInfo(int index)
        {
            var d = combatInfo;
            d.agent = this;
            d.combatIndex = index;
            d.position = position;
            d.center = position;
            d.direction = Facing;
            d.grounded = movement != null && movement.moveState.grounded;
            d.hasCombat = combat != null;
            d.hasAttack = attack != null;
            d.atk = attack;
            d.hitboxCount = attack != null ? attack.hitboxes.Count : 0;
            d.atkBBox = BBox.Around(attack?.hitboxes.ConvertAll(h => h.cb));
            d.hasInteractingHitbox = attack != null && attack.hitboxes.Exists(h => h.interacts);
            d.hasHurtset = hurtset != null;
            d.hrt = hurtset;
            d.hurtboxCount = hurtset != null ? hurtset.hurtboxes.Count : 0;
            d.hrtBBox = BBox.Around(hurtset?.hurtboxes.ConvertAll(h => h.cb));
            d.hasCombatBBox = d.hitboxCount + d.hurtboxCount > 0;
            d.combatBBox = d.atkBBox.Union(d.hrtBBox);
            return d;
        }

        public void CombatMessageAgent(GameAgentCombat.CombatMessage message) { receivedMessage = message; }
    }

    /// <summary>Common part of the fighter's components: the fighter and match they belong to.</summary>
    public class AgentModule : MonoBehaviour
    {
        public GameAgent agent;
        public GameInstance context;
        public void AttachToAgentInContext(GameAgent agent, GameInstance context) { this.agent = agent; this.context = context; }
    }

    public class AgentLag { public float lag; public void ResetLag() { lag = 0f; } }
    public class AgentMiscUpdate { public void restart() { } }
    public class GameAgentSkins : AgentModule { public void Prepare() { } }
    public class GameAgentColors : AgentModule { public void PrepareColors() { } }
    public class LocalFX { public void RestartAllLocalFX() { } }
    public class GameAgentFX : AgentModule { public LocalFX fx = new LocalFX(); public void PrepareFX() { } }
    public class GameAgentSFX : AgentModule { public void PrepareSFX() { } }
    public class GameAgentBones : AgentModule { public void PrepareBones(bool recycled) { } }
    public class GameAgentCamInfo : AgentModule { public void Prepare() { } }
    public class GameAgentGrabs : AgentModule { public void PrepareGrabs() { } }
    public class GameAgentAnimation : AgentModule { public void PrepareAnimation() { } }
    public class GameAgentStage : AgentModule { public void PrepareStage() { } }
    public class GameAgentCPU : AgentModule { public void PrepareCPU() { } }
    public class GameAgentSports : AgentModule { public void PrepareBall() { } }
    public class GameAgentDecor : AgentModule { public void Prepare() { } }

    public class GameAgentData : AgentModule
    {
        public struct FloatData { public float val; public float valueDefault; }

        public Dictionary<string, int> floatIdDict = new Dictionary<string, int>();
        public List<FloatData> floatList = new List<FloatData>();
        public int floatCount;
        public float[] scratch = new float[16];

        public void PrepareData() { }
        public void SetScratch(int slot, float value) { scratch[slot] = value; }
        public float GetFloat(string id) => floatIdDict.TryGetValue(id, out int i) ? floatList[i].val : 0f;
    }

    public class MovementConfig
    {
        public float gravity, antigravity, fallSpeed, allowCtrl, floorAcc, floorBrake;
        public MovementConfig Copy() => (MovementConfig)MemberwiseClone();
    }

    public class MoveState
    {
        public class Config { public bool getParented, leaveEdges; }
        public bool grounded;
        public Config config = new Config();
    }

    public class GameAgentMovement : AgentModule
    {
        public enum Direction { LEFT, RIGHT }

        public MovementConfig config = new MovementConfig();
        public MovementConfig liveconfig = new MovementConfig();
        public MoveState moveState = new MoveState();
        public MoveState MovementState => moveState;
        public Direction direction = Direction.RIGHT;
        public Vector2 moveVel;
        public float FramesInAir;

        public void PrepareMovement() { ResetConfig(); }
        public void ResetConfig() { liveconfig = config.Copy(); }
        /// <summary>Moves the fighter by (x along its facing, y).</summary>
        public void BasicMovement(Vector2 move) { agent.position += new Vector2(move.x * agent.Facing, move.y); }
    }

    public class GameAgentCustomCalls : AgentModule
    {
        public GameObject[] customCallObjects = new GameObject[0];
        /// <summary>Custom-call id to the object that answers it and its index in that object's id array.</summary>
        public Dictionary<string, (CustomCallMB mb, int index)> table = new Dictionary<string, (CustomCallMB, int)>();

        public void PrepareCustomCalls(bool recycled)
        {
            table.Clear();
            foreach (var obj in customCallObjects)
                foreach (var mb in obj.GetComponents<CustomCallMB>())
                {
                    string[] ids = mb.GetIdArray();
                    for (int i = 0; i < ids.Length; i++) table[ids[i]] = (mb, i);
                }
        }

        public void PrepareCustomCallsPostStateMachine(bool recycled) { }

        /// <summary>Calls an id the way the state machine does; false when no object answers it.</summary>
        public bool Call(string id)
        {
            if (!table.TryGetValue(id, out var entry)) return false;
            entry.mb.CallIndex(entry.index, agent, context);
            return true;
        }
    }

    public abstract class CustomCallMB : MonoBehaviour
    {
        public abstract string[] GetIdArray();
        public abstract void CallIndex(int i, GameAgent agent, GameInstance context);
    }

    public class GameAgentStateMachine : AgentModule
    {
        public TextAsset[] stateLayers = new TextAsset[0];
        /// <summary>The layers the last PrepareStateMachine built the states from.</summary>
        public TextAsset[] preparedLayers = new TextAsset[0];
        public List<string> states = new List<string>();
        public int currentState = -1;
        public bool StateCanceled;

        public void PrepareStateMachine(bool recycled) { preparedLayers = (TextAsset[])stateLayers.Clone(); }
        public int GetStateId(string state) => states.IndexOf(state);
        public void DoAllActionsInState(int state) { }
        public void CancelToState(int state) { currentState = state; StateCanceled = true; }
    }

    public class GameInstance
    {
        public List<GameAgent> agents = new List<GameAgent>();
        public CombatFate fates = new CombatFate();
        public FXHandler fx = new FXHandler();
        public SFXHandler sfxhandler = new SFXHandler();
        public int NextFrameIndex = 1;
        public GameplaySettings gpSettings = new GameplaySettings();
        public MatchStats stats = new MatchStats();
        public GrabIndex grabindex = new GrabIndex();

        public void IncorporateAgent(GameAgent agent) { agents.Add(agent); agents.Sort((a, b) => a.combatInfo.contextOrder.CompareTo(b.combatInfo.contextOrder)); }
        public void IncorporateAgentNoSort(GameAgent agent) { agents.Add(agent); }
    }

    /// <summary>Records each effect asked for; nothing is drawn.</summary>
    public class FXHandler
    {
        public List<(string fx, Vector3 at, float scale)> spawned = new List<(string, Vector3, float)>();
        public void SpawnFX(string fx, Vector3 at, Vector3 dir, float scale) { spawned.Add((fx, at, scale)); }
    }

    /// <summary>Records each sound asked for; nothing is played.</summary>
    public class SFXHandler
    {
        public List<string> played = new List<string>();
        public void PlaySFX(string sfx, int frame) { played.Add(sfx); }
    }
}
