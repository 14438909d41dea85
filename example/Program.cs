// The host's part around the plugin: what BepInEx does to load it, and what the game does to
// spawn and set up a fighter. Usage: dotnet run --project example -- <character id>...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Nick;
using UnityEngine;

/// <summary>
/// Acts as the game and its loader for the NASB_Nitro plugin: it loads the plugin once, then
/// spawns, sets up and prints each fighter named on the command line.
/// </summary>
public static class Host
{
    /// <summary>Like BepInEx: points the loader at the game folder's BepInEx and puts the plugin on a GameObject.</summary>
    public static NASB_Nitro.Plugin LoadPlugin()
    {
        // Set before the component is added, so the root path is already in place when the plugin
        // object is created.
        Paths.BepInExRootPath = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        return new GameObject("BepInEx_Manager").AddComponent<NASB_Nitro.Plugin>();
    }

    /// <summary>Like the game: a fighter with the components the plugin touches, not yet set up.</summary>
    public static GameAgent SpawnFighter(string id, GameInstance context)
    {
        var agent = new GameObject(id).AddComponent<GameAgent>();
        agent.gameUniqueIdentifier = id;
        agent.context = context;
        agent.movement = new GameAgentMovement();
        agent.movement.config.gravity = -50f;
        agent.movement.config.fallSpeed = -15f;
        agent.movement.config.floorAcc = 30f;
        agent.attack = new GameAgentAttack();
        // The id maps to index 0 of propList, and propCount is kept equal to the list length by
        // hand; the float data below follows the same pattern.
        agent.attack.propIdDict.Add("jab", 0);
        agent.attack.propList.Add(new AtkProp { dmg = 2f, hitlag = 2f });
        agent.attack.propCount = 1;
        agent.data = new GameAgentData();
        agent.data.floatIdDict.Add("airDashFrames", 0);
        agent.data.floatList.Add(new GameAgentData.FloatData { val = 8f, valueDefault = 8f });
        agent.data.floatCount = 1;
        agent.jumps = new GameAgentJumps();
        agent.customcalls = new GameAgentCustomCalls();
        agent.statemachine = new GameAgentStateMachine();
        // The second layer's name carries the id, so "gunz" gives "Moveset_gunz".
        agent.statemachine.stateLayers = new[] { new TextAsset("base states") { name = "Base" }, new TextAsset("game moveset") { name = "Moveset_" + id } };
        return agent;
    }

    public static void Print(GameAgent agent)
    {
        // Reads liveconfig, not the config filled at spawn, so it prints whatever Initiate left
        // there.
        var mc = agent.movement.liveconfig;
        Console.WriteLine($"Fighter {agent.GameUniqueIdentifier}:");
        Console.WriteLine($"  live movement: gravity {mc.gravity}, fallSpeed {mc.fallSpeed}, floorAcc {mc.floorAcc}");
        var data = agent.data;
        Console.WriteLine($"  float data ({data.floatCount}): " + string.Join(", ", data.floatIdDict.Select(kv => $"{kv.Key}={data.floatList[kv.Value].val} (#{kv.Value})")));
        var atk = agent.attack;
        Console.WriteLine($"  attack props ({atk.propCount}): " + string.Join(", ", atk.propIdDict.Select(kv => $"{kv.Key} dmg {atk.propList[kv.Value].dmg} hitlag {atk.propList[kv.Value].hitlag} knockback {atk.propList[kv.Value].knockback} (#{kv.Value})")));
        Console.WriteLine("  custom calls: " + string.Join(", ", agent.customcalls.table.Keys));
        // A jump type with a public field named id prints that field's value; if there is no such
        // field, or its value is null, the type name is printed instead.
        Console.WriteLine("  registered jumps: " + string.Join(", ", agent.jumps.registeredJumps.Select(j => j.GetType().GetField("id")?.GetValue(j) ?? j.GetType().Name)));
        Console.WriteLine("  state layers: " + string.Join(" | ", agent.statemachine.preparedLayers.Select(l => $"[{l.name}] {l.text.Trim()}")));
    }

    public static void Main(string[] args)
    {
        LoadPlugin();
        // One GameInstance is shared by every fighter spawned in this run.
        var context = new GameInstance();
        // With no arguments, a single "gunz" fighter is used.
        foreach (string id in args.Length > 0 ? args : new[] { "gunz" })
        {
            GameAgent agent = SpawnFighter(id, context);
            agent.Initiate();
            Print(agent);
        }
    }
}
