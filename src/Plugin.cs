/*
 * Plugin entry point that binds the config and caches two switches in static bools that the
 * Fireplace patches read. It then applies all Harmony patches in the assembly.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace Pelsavex.SteadyFlames
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "pelsavex.steadyflames";
        public const string PluginName = "Steady Flames";
        public const string PluginVersion = "1.0.1";

        public static ConfigEntry<bool> KeepOnWhenWet;
        public static ConfigEntry<bool> AlwaysOnInDarkBiomes;
        /// <summary>
        /// These are plain copies of the config values, so the patches, which run on every
        /// IsBurning call, read a field instead of the entry. The SettingChanged handlers below
        /// keep them in sync.
        /// </summary>
        internal static bool KeepWetFiresLit;
        internal static bool DarkBiomeOverride;

        private void Awake()
        {
            KeepOnWhenWet = Config.Bind(
                "General",
                "Keep on when wet",
                true,
                "Rain and strong wind will not extinguish fireplaces (bonfires, hearths, campfires, braziers, torches). Client and dedicated server should both load this mod.");

            AlwaysOnInDarkBiomes = Config.Bind(
                "General",
                "Always on in dark biomes",
                true,
                "In always-dark weather (Mistlands ambient, storms, etc.), timed outdoor lights stay lit during their normal daytime-off window. Ignored when no timed lights are enabled below.");

            TimedLightConfig.Bind(Config);

            KeepWetFiresLit = KeepOnWhenWet.Value;
            DarkBiomeOverride = AlwaysOnInDarkBiomes.Value;
            KeepOnWhenWet.SettingChanged += delegate { KeepWetFiresLit = KeepOnWhenWet.Value; };
            AlwaysOnInDarkBiomes.SettingChanged += delegate { DarkBiomeOverride = AlwaysOnInDarkBiomes.Value; };
            // Runs after TimedLightConfig.Bind because it reads the timer entries, which are null
            // before binding.
            TimedLightConfig.RefreshTimerFractions();

            // Patching comes last, so no patch runs before the flags and timer fractions are set.
            new Harmony(PluginGuid).PatchAll();
            Logger.LogInfo(PluginName + " " + PluginVersion + " loaded.");
        }
    }
}
