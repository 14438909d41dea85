using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using NASB_Nitro.Management;
using System.Reflection;
using NASB_Nitro;
using BepInEx.Configuration;

namespace NASB_Nitro
{
	/// <summary>
	/// BepInEx identifies the plugin by this GUID, name and version, all read from PluginInfo.
	/// </summary>
	[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
	public class Plugin : BaseUnityPlugin
	{
		internal static Plugin Instance;
		internal CharacterManager charManager;

		private void Awake()
		{
			// Plugin startup logic
			Logger.LogDebug($"Plugin {PluginInfo.PLUGIN_NAME} is loaded!");
            // The entire mod will not work without BepInEx. This makes sure things are connected together.
            if (Instance) { DestroyImmediate(this); return; }
            // Only the first instance is kept; a second copy destroys itself before it can rebuild
            // the manager or patch twice.
            Instance = this;

            // The manager must exist before patching, because the GameAgent.Initiate prefix calls
            // into it as soon as fighters spawn.
            charManager = new CharacterManager();
            charManager.Init();

            // Here the patching occurs thanks to Harmony.
			new Harmony(PluginInfo.PLUGIN_GUID).PatchAll(Assembly.GetExecutingAssembly());
		}

		/// <summary>
		/// These static helpers dereference Instance, so they may only be called after Awake has
		/// run.
		/// </summary>
		internal static void LogDebug(string message)
			=> Instance.Log(message, LogLevel.Debug);

		internal static void LogInfo(string message)
			=> Instance.Log(message, LogLevel.Info);

		internal static void LogWarning(string message)
			=> Instance.Log(message, LogLevel.Warning);

		internal static void LogError(string message)
			=> Instance.Log(message, LogLevel.Error);

		private void Log(string message, LogLevel logLevel)
			=> Logger.Log(logLevel, message);
	}

	class PluginInfo
	{
		/// <summary>
		/// Changing the GUID makes BepInEx treat this as a different plugin.
		/// </summary>
		public const string PLUGIN_GUID = "aldaren.nasbnitro";
		public const string PLUGIN_NAME = "NASB_Nitro_Mod";
		public const string PLUGIN_VERSION = "0.4";
	}
}
