using NASB_Nitro;
using Nick;
using Xunit;

// The plugin, its managers' tables and Harmony are process-wide, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NASB_Nitro.Tests
{
    /// <summary>Loads the plugin once, the way the example does, and sets fighters up through it.</summary>
    internal static class Setup
    {
        public static Plugin Plugin => Plugin.Instance ?? Host.LoadPlugin();

        public static GameAgent Spawn(string id, GameInstance context = null)
        {
            _ = Plugin;
            return Host.SpawnFighter(id, context ?? new GameInstance());
        }

        public static GameAgent Fighter(string id, GameInstance context = null)
        {
            GameAgent agent = Spawn(id, context);
            agent.Initiate();
            return agent;
        }
    }
}
