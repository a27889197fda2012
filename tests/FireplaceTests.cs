/*
 * Loads the plug-in once, as the loader does, from a cfg file in a fresh working directory, then
 * runs each job through the Fireplace stand-in, and the rules those jobs rest on. The patches are
 * process-wide, so all tests sit in one class and run one after another; each starts from the
 * same settings, set as a settings screen would.
 */
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace Pelsavex.SteadyFlames.Tests;

public class LoadedPlugin
{
    internal readonly Plugin Plugin;
    internal readonly string Log;
    internal readonly bool KeepWetFiresLitAtLoad;
    internal readonly float TimerOffFractionAtLoad;

    public LoadedPlugin()
    {
        string directory = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(directory, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(directory, "BepInEx", "config", Plugin.PluginGuid + ".cfg"),
            "[General]\nKeep on when wet = false\n\n" +
            "[Timed lights]\nWall torch on timer = true\nTimer off minute = 0\n");
        // BaseUnityPlugin's constructor reads BepInEx/config relative to the working directory, so
        // this must come before the plug-in is created.
        Directory.SetCurrentDirectory(directory);

        // ManualLogSource writes to the console, so output is captured during Awake and then
        // restored, or later test output would vanish.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Plugin = new Plugin();
        typeof(Plugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Plugin, null);
        Console.SetOut(console);

        Log = log.ToString();
        // Taken now, because every test's constructor resets these settings afterwards.
        KeepWetFiresLitAtLoad = Plugin.KeepWetFiresLit;
        TimerOffFractionAtLoad = TimedLightConfig.TimerOffFraction;
    }
}

public class FireplaceTests : IClassFixture<LoadedPlugin>
{
    private const string WallTorch = "piece_walltorch(Clone)";
    private const string IronTorch = "piece_groundtorch(Clone)";

    private readonly LoadedPlugin _loaded;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from these values whatever
    /// the test before it changed.
    /// </summary>
    public FireplaceTests(LoadedPlugin loaded)
    {
        _loaded = loaded;
        Set("General", "Keep on when wet", false);
        Set("General", "Always on in dark biomes", true);
        Set("Timed lights", "Timer on hour (24h)", 17);
        Set("Timed lights", "Timer on minute", 0);
        Set("Timed lights", "Timer off hour (24h)", 5);
        Set("Timed lights", "Timer off minute", 30);
    }

    private void Set<T>(string section, string key, T value)
    {
        // Bind returns the entry already bound under this section and key, so this sets the live
        // entry; SettingChanged is raised only when the value really differs.
        _loaded.Plugin.Config.Bind(section, key, value, "").Value = value;
    }

    private static Fireplace FireInRain(string piece, float dayFraction, bool alwaysDark, float? fuel)
    {
        // The constructor replaces the static EnvMan.instance that CheckWet reads, so it has to
        // run before CheckWet.
        new EnvMan(new EnvSetup { m_isWet = true, m_alwaysDark = alwaysDark }, dayFraction);
        var fireplace = new Fireplace { name = piece, m_startFuel = 1f };
        // With no fuel given the key is never set, and GetFloat then falls back to its default of
        // 0.
        if (fuel.HasValue)
            fireplace.m_nview.GetZDO().Set(ZDOVars.s_fuel, fuel.Value);

        fireplace.CheckWet();
        return fireplace;
    }

    private static bool FuelAllowsBurn(Fireplace fireplace)
    {
        return (bool)typeof(FireplacePatches)
            .GetMethod("FuelAllowsBurn", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { fireplace });
    }

    [Fact]
    public void Loading_ReadsCfgFile_PatchesFireplace_AndLogs()
    {
        Assert.Contains("Steady Flames 1.0.1 loaded.", _loaded.Log);
        Assert.False(_loaded.KeepWetFiresLitAtLoad);
        // The cfg sets only the off minute, so the expected off hour comes from the setting's
        // default.
        Assert.Equal(5f / 24f, _loaded.TimerOffFractionAtLoad, 5);
        Assert.True(TimedLightConfig.UsesTimer(WallTorch));
        // Owners holds the Harmony IDs that patched the method, so this checks that the patch was
        // made under the plug-in's GUID.
        Assert.Contains(Plugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Fireplace), "CheckWet")).Owners);
        Assert.Contains(Plugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Fireplace), "IsBurning")).Owners);
    }

    [Fact]
    public void KeepOnWhenWet_KeepsFireLitInRain_AndOffLetsRainPutItOut()
    {
        Set("General", "Keep on when wet", true);
        Fireplace kept = FireInRain(IronTorch, 0.9f, false, 3f);
        Assert.False(kept.m_wet);
        Assert.True(kept.IsBurning());

        Set("General", "Keep on when wet", false);
        Fireplace doused = FireInRain(IronTorch, 0.9f, false, 3f);
        Assert.True(doused.m_wet);
        Assert.False(doused.IsBurning());
    }

    [Fact]
    public void TimedLight_InAlwaysDarkRain_BurnsOnlyInItsDaytimeOffWindow()
    {
        // Off 05:30 is about 0.229 and on 17:00 about 0.708; noon (0.5) falls between them and
        // 21:36 (0.9) does not. A scene that is not always dark, or the iron torch, gets no timer.
        Assert.True(FireInRain(WallTorch, 0.5f, true, 3f).IsBurning());
        Assert.False(FireInRain(WallTorch, 0.9f, true, 3f).IsBurning());
        Assert.False(FireInRain(WallTorch, 0.5f, false, 3f).IsBurning());
        Assert.False(FireInRain(IronTorch, 0.5f, true, 3f).IsBurning());
    }

    [Fact]
    public void SettingChangedWhileRunning_TakesEffectAtOnce()
    {
        Set("General", "Always on in dark biomes", false);
        Assert.False(FireInRain(WallTorch, 0.5f, true, 3f).IsBurning());

        Set("General", "Always on in dark biomes", true);
        Set("Timed lights", "Timer off hour (24h)", 13);
        // Off 13:30 is 0.5625, so noon is now before the off window begins.
        Assert.False(FireInRain(WallTorch, 0.5f, true, 3f).IsBurning());
    }

    [Fact]
    public void IsTimerOffWindow_CoversDaytime_AndRunsAcrossMidnightWhenOffIsAboveOn()
    {
        Assert.True(TimedLightConfig.IsTimerOffWindow(0.5f));
        Assert.False(TimedLightConfig.IsTimerOffWindow(0.9f));
        // 0.1 is 02:24, which comes before the 05:30 off time.
        Assert.False(TimedLightConfig.IsTimerOffWindow(0.1f));

        // With off 20:00 (0.833) above on 06:00 (0.25), the window wraps past midnight.
        Set("Timed lights", "Timer off hour (24h)", 20);
        Set("Timed lights", "Timer on hour (24h)", 6);
        Assert.True(TimedLightConfig.IsTimerOffWindow(0.9f));
        Assert.True(TimedLightConfig.IsTimerOffWindow(0.1f));
        Assert.False(TimedLightConfig.IsTimerOffWindow(0.5f));
    }

    [Fact]
    public void TimerHoursAndMinutes_AreClamped()
    {
        Set("Timed lights", "Timer on hour (24h)", 30);
        Set("Timed lights", "Timer on minute", 75);
        // Hour 30 clamps to 24 and minute 75 to 59, which gives 1 + 59/1440.
        Assert.Equal(1f + 59f / 60f / 24f, TimedLightConfig.TimerOnFraction, 5);

        Set("Timed lights", "Timer off hour (24h)", -3);
        Set("Timed lights", "Timer off minute", -10);
        // Negative hour and minute both clamp to 0.
        Assert.Equal(0f, TimedLightConfig.TimerOffFraction);
    }

    [Fact]
    public void FuelAllowsBurn_MissingFuelIsNone_AnyFractionCounts_InfiniteFuelAlways()
    {
        Assert.False(FuelAllowsBurn(FireInRain(WallTorch, 0.5f, true, null)));
        Assert.True(FuelAllowsBurn(FireInRain(WallTorch, 0.5f, true, 0.2f)));

        Fireplace infinite = FireInRain(WallTorch, 0.5f, true, 0f);
        infinite.m_infiniteFuel = true;
        Assert.True(FuelAllowsBurn(infinite));
    }

    [Fact]
    public void UsesTimer_IsFalseForEmptyAndUnknownNames()
    {
        // Empty, null and unlisted names all fall back to no timer.
        Assert.False(TimedLightConfig.UsesTimer(""));
        Assert.False(TimedLightConfig.UsesTimer(null));
        Assert.False(TimedLightConfig.UsesTimer("piece_bonfire(Clone)"));
    }
}
