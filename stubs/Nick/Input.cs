// Stand-in for the game's input (Nick): buffered input frames and their events, the validators
// that accept a frame (by a rule whoever builds them sets), the controller, the custom input
// checks and the fighter's standard input. The methods the plugin patches keep plain bodies.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Nick
{
    [Flags]
    public enum GIEV { None = 0, Jump = 1, Special = 2, Strong = 4, Shield = 8, NOTCANCELLING = 16 }

    /// <summary>One buffered frame: what was held (read by validators) and the events stamped on it.</summary>
    public class GameInputFrame
    {
        public HashSet<string> held = new HashSet<string>();
        public GIEV events;
        public GameInputFrame(params string[] held) { this.held.UnionWith(held); }
        public bool ContainsEvent(GIEV ev) => (events & ev) == ev;
        public void AddEvent(GIEV ev) { events |= ev; }
    }

    public static class BufferHelp
    {
        /// <summary>The newest frames of a buffer, newest first; the frames are the buffer's own.</summary>
        public struct SlicedBuffer
        {
            private readonly GameInputFrame[] buffer;
            public int Length { get; }
            public SlicedBuffer(GameInputFrame[] buffer, int length) { this.buffer = buffer; Length = length; }
            public GameInputFrame this[int i] => buffer[i];
        }

        public static SlicedBuffer BufferSlice(GameInputFrame[] buffer, int frames) => new SlicedBuffer(buffer, Math.Max(0, Math.Min(frames, buffer.Length)));
    }

    public class InputValidator
    {
        public Func<GameAgent, GameInputFrame, bool> rule = (ga, frame) => false;
        public InputValidator() { }
        /// <summary>Accepts a frame that holds the given input.</summary>
        public InputValidator(string input) { rule = (ga, frame) => frame.held.Contains(input); }
        public bool Validate(GameAgent ga, GameInputFrame frame) => rule(ga, frame);
    }

    public class CTInputSeries
    {
        public class LookForInput { public InputValidator iv; public int matchMinFrames = 1; }

        public LookForInput[] inputseries = new LookForInput[0];
        public LookForInput[] stoplooking = new LookForInput[0];
        public int checkFrames;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Check(GameAgent ga) => false;
    }

    public class CTInput
    {
        public InputValidator iv;
        public int frames;
        public GIEV blockedBy;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Check(GameAgent ga) => false;
    }

    public class GameController
    {
        public enum StickAction { None, Attack, Strong, Special }
        public class Sync { public StickAction stickActionGround, stickActionAir; }

        public Sync sync = new Sync();

        /// <summary>The game's zones: the stick snaps to the nearest of eight directions.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 GetZonedCtrlDir(Vector2 rawDir) => Snap(rawDir);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 GetZonedCtrlDirMenu(Vector2 rawDir) => Snap(rawDir);

        private static Vector2 Snap(Vector2 dir)
        {
            double a = Math.Round(Math.Atan2(dir.y, dir.x) / (Math.PI / 4)) * (Math.PI / 4);
            return new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * dir.magnitude;
        }
    }

    public class WinGCNativeController
    {
        public class GCState { public Vector2 stick, cstick; public float RT, LT; }

        /// <summary>The game's raw axis handling; the plugin's prefix replaces it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleAxes(GCState s) { }
    }

    public class GameAgentControls : AgentModule
    {
        /// <summary>Buffered frames, newest first.</summary>
        public GameInputFrame[] LastBuffer = new GameInputFrame[0];
        public GameController controller = new GameController();
        public void PrepareControls() { }
    }

    public class GameAgentStandardInput : AgentModule
    {
        public class Config { public bool checkTriggers = true; }

        public struct InputTriggerActive
        {
            public int trigger;
            public bool justadded, sniffed;
            public float timer;
            public void Checked() { justadded = false; }
            /// <summary>Counts the trigger's window down; true once it has run out.</summary>
            public bool UpdTimerKillMe(float dt) { timer -= dt; return timer <= 0f; }
        }

        /// <summary>A move the fighter's moveset registers: its input, and the state it cancels into.</summary>
        public class InputTrigger
        {
            public InputValidator iv = new InputValidator();
            public int state;
            public void Check(GameAgent agent, int frames, bool sniffed, GameInputFrame[] buffer)
            {
                var slice = BufferHelp.BufferSlice(buffer, frames);
                for (int i = 0; i < slice.Length; i++)
                    if (iv.Validate(agent, slice[i])) { agent.statemachine.CancelToState(state); return; }
            }
        }

        public class StandardInputTrigger
        {
            public class Config
            {
                [Flags]
                public enum CheckMoves
                {
                    Jump = 1 << 0, AirJump = 1 << 1, AirDash = 1 << 2, Grab = 1 << 3, AirGrab = 1 << 4, Block = 1 << 5,
                    Special = 1 << 6, SpecialNeutral = 1 << 7, SpecialSide = 1 << 8, SpecialUp = 1 << 9,
                    Strong = 1 << 10, StrongNeutral = 1 << 11, StrongSide = 1 << 12, StrongUp = 1 << 13,
                    Attack = 1 << 14, AttackNeutral = 1 << 15, AttackSide = 1 << 16, AttackUp = 1 << 17,
                    AirStrong = 1 << 18, AirStrongNeutral = 1 << 19, AirStrongSide = 1 << 20, AirStrongUp = 1 << 21,
                    AirAttack = 1 << 22, AirAttackNeutral = 1 << 23, AirAttackSide = 1 << 24, AirAttackUp = 1 << 25,
                }
                public CheckMoves moves;
                public bool Check(CheckMoves m) => (moves & m) == m;
            }

            public Config cfg = new Config();
            public bool sniffed;
            public float coyoteFrames;
            public InputValidator iv_jump = new InputValidator(), iv_grab = new InputValidator(), iv_special = new InputValidator(),
                iv_strong = new InputValidator(), iv_attack = new InputValidator(), iv_defend = new InputValidator(), iv_airdash = new InputValidator(),
                iv_ctrl_mid = new InputValidator(), iv_ctrl_up = new InputValidator(), iv_ctrl_down = new InputValidator(),
                iv_ctrl2_neutral = new InputValidator(), iv_ctrl2_mid = new InputValidator(), iv_ctrl2_up = new InputValidator(), iv_ctrl2_down = new InputValidator();
            public int JumpId, AirJumpId, AirDashId, GrabId, AirGrabId, BlockId, SpecialMidId, SpecialUpId, SpecialDownId,
                StrongMidId, StrongUpId, StrongDownId, AttackMidId, AttackUpId, AttackDownId,
                AirStrMidId, AirStrUpId, AirStrDownId, AirAtkMidId, AirAtkUpId, AirAtkDownId;

            /// <summary>The game's move choice; the plugin's prefix replaces it.</summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Check(GameAgent ga, GameAgentControls controls, GameAgentStateMachine sm, bool grounded, int jumpsLeft, int airDashesLeft, float framesInAir) { }
        }

        public Config liveconfig = new Config();
        public StandardInputTrigger standardInputTrigger = new StandardInputTrigger();
        public bool standardInputActive, standardInputJustAdded, standardInputInfinite, inputTriggerDeactivated;
        public float standardInputFrames;
        public List<InputTriggerActive> inputTriggersActive = new List<InputTriggerActive>();
        public List<InputTrigger> registeredInputTriggers = new List<InputTrigger>();
        public GameAgentControls controls;
        public GameAgentStateMachine stateMachine;
        public GameAgentMovement movement;
        public GameAgentJumps jumps;
        public bool hasControls, hasStateMachine, hasMovement, hasJumps;

        public void PrepareStandardInputPreMoveset(bool recycled) { }

        /// <summary>Takes the fighter's controls, state machine, movement and jumps.</summary>
        public void PrepareStandardInput()
        {
            hasControls = (controls = agent.controls) != null;
            hasStateMachine = (stateMachine = agent.statemachine) != null;
            hasMovement = (movement = agent.movement) != null;
            hasJumps = (jumps = agent.jumps) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckInputTriggersJustAdded() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateStandardInput() { }
    }
}
