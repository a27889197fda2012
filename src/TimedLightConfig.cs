/*
 * Holds the timed-light schedule and the per-piece toggles. Bind creates the config entries and
 * must run before RefreshTimerFractions. RefreshTimerFractions turns the hour and minute settings
 * into day fractions between 0 and 1 and caches them in two fields, and any later change to those
 * four settings recomputes them. The Fireplace patch asks UsesTimer whether a piece is scheduled
 * and IsTimerOffWindow whether the current day fraction falls in the window.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace Pelsavex.SteadyFlames;

internal static class TimedLightConfig
{
    private static ConfigEntry<int> _timerOnHours;
    private static ConfigEntry<int> _timerOnMinutes;
    private static ConfigEntry<int> _timerOffHours;
    private static ConfigEntry<int> _timerOffMinutes;

    /// <summary>
    /// Keyed by the exact instance name, including the "(Clone)" suffix Unity gives spawned
    /// objects. Every toggle defaults to false, so no piece is timed until it is enabled.
    /// </summary>
    private static readonly Dictionary<string, ConfigEntry<bool>> TimedPieces = new Dictionary<string, ConfigEntry<bool>>();

    internal static float TimerOnFraction;
    internal static float TimerOffFraction;

    internal static void Bind(ConfigFile config)
    {
        _timerOnHours = config.Bind(
            "Timed lights",
            "Timer on hour (24h)",
            17,
            "Night window starts at this hour (same idea as NoSmokeStayLit).");

        _timerOnMinutes = config.Bind(
            "Timed lights",
            "Timer on minute",
            0,
            "Minutes added to timer on hour.");

        _timerOffHours = config.Bind(
            "Timed lights",
            "Timer off hour (24h)",
            5,
            "Daytime off window starts at this hour.");

        _timerOffMinutes = config.Bind(
            "Timed lights",
            "Timer off minute",
            30,
            "Minutes added to timer off hour.");

        BindTimed(config, "Wall torch on timer", "piece_walltorch(Clone)", false);
        BindTimed(config, "Iron torch on timer", "piece_groundtorch(Clone)", false);
        BindTimed(config, "Wood torch on timer", "piece_groundtorch_wood(Clone)", false);
        BindTimed(config, "Green torch on timer", "piece_groundtorch_green(Clone)", false);
        BindTimed(config, "Blue torch on timer", "piece_groundtorch_blue(Clone)", false);
        BindTimed(config, "Standing brazier on timer", "piece_brazierfloor01(Clone)", false);
        BindTimed(config, "Ceiling brazier on timer", "piece_brazierceiling01(Clone)", false);
        BindTimed(config, "Jack-o-turnip on timer", "piece_jackoturnip(Clone)", false);

        _timerOnHours.SettingChanged += delegate { RefreshTimerFractions(); };
        _timerOnMinutes.SettingChanged += delegate { RefreshTimerFractions(); };
        _timerOffHours.SettingChanged += delegate { RefreshTimerFractions(); };
        _timerOffMinutes.SettingChanged += delegate { RefreshTimerFractions(); };
    }

    private static void BindTimed(ConfigFile config, string label, string instanceName, bool defaultValue)
    {
        TimedPieces[instanceName] = config.Bind(
            "Timed lights",
            label,
            defaultValue,
            "When on, this piece follows the timer schedule above.");
    }

    internal static void RefreshTimerFractions()
    {
        TimerOnFraction = HourMinuteToDayFraction(_timerOnHours.Value, _timerOnMinutes.Value);
        TimerOffFraction = HourMinuteToDayFraction(_timerOffHours.Value, _timerOffMinutes.Value);
    }

    /// <summary>
    /// Hours are clamped to 0–24 and minutes to 0–59. For example, 5:30 gives 5/24 + 30/60/24 ≈
    /// 0.2292, and the default 17:00 gives ≈ 0.7083.
    /// </summary>
    private static float HourMinuteToDayFraction(int hours, int minutes)
    {
        float hourPart = Mathf.Clamp(hours, 0, 24) / 24f;
        float minutePart = Mathf.Clamp(minutes, 0, 59) / 60f / 24f;
        return hourPart + minutePart;
    }

    internal static bool UsesTimer(string instanceName)
    {
        if (string.IsNullOrEmpty(instanceName))
            return false;

        ConfigEntry<bool> toggle;
        // Unknown names and disabled toggles both give false.
        return TimedPieces.TryGetValue(instanceName, out toggle) &&
               toggle.Value;
    }

    /// <summary>
    /// With the default schedule, where off (≈ 0.229) is below on (≈ 0.708), the second test
    /// applies: 0.5 lies between them and gives true, while 0.9 or 0.1 gives false. When off is
    /// above on, the window runs across midnight: the result is true from the off fraction on, and
    /// from 1/24 up to the on fraction.
    /// </summary>
    internal static bool IsTimerOffWindow(float dayFraction)
    {
        if (TimerOffFraction > TimerOnFraction)
            return (dayFraction <= TimerOnFraction && dayFraction >= 1f / 24f) ||
                   dayFraction >= TimerOffFraction;

        return dayFraction <= TimerOnFraction && dayFraction >= TimerOffFraction;
    }
}
