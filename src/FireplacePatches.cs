/*
 * Harmony patches on Fireplace that stop fires from going out when wet and, in always-dark
 * weather, report chosen timed lights as burning. Both patches read the cached flags on Plugin.
 * The timer path asks TimedLightConfig whether the piece is timed and whether the current day
 * fraction falls in its window, then checks fuel on the networked object.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Pelsavex.SteadyFlames;

[HarmonyPatch(typeof(Fireplace))]
internal static class FireplacePatches
{
    [HarmonyPrefix]
    [HarmonyPatch("CheckWet")]
    private static bool CheckWet_Prefix(Fireplace __instance)
    {
        if (!Plugin.KeepWetFiresLit)
            return true;

        __instance.m_wet = false;
        return false;
    }

    [HarmonyPostfix]
    [HarmonyPatch("IsBurning")]
    private static void IsBurning_Postfix(Fireplace __instance, ref bool __result)
    {
        if (Plugin.KeepWetFiresLit)
            __instance.m_wet = false;

        if (!Plugin.DarkBiomeOverride ||
            !TimedLightConfig.UsesTimer(__instance.name))
            return;

        EnvSetup environment = EnvMan.instance != null ? EnvMan.instance.GetCurrentEnvironment() : null;
        if (environment == null || !environment.m_alwaysDark)
            return;

        float dayFraction = GetSmoothDayFraction();
        if (!TimedLightConfig.IsTimerOffWindow(dayFraction))
            return;

        // The postfix only ever sets the result to true; it never turns a burning result off.
        if (FuelAllowsBurn(__instance))
            __result = true;
    }

    private static readonly FieldInfo SmoothDayFraction =
        typeof(EnvMan).GetField("m_smoothDayFraction", BindingFlags.NonPublic | BindingFlags.Instance);

    private static bool FuelAllowsBurn(Fireplace fireplace)
    {
        if (fireplace == null || fireplace.m_nview == null || !fireplace.m_nview.IsValid())
            return false;

        var zdo = fireplace.m_nview.GetZDO();
        // A missing fuel value reads as -1, and with positive start fuel that counts as no fuel.
        // Ceil lets any fraction count, e.g. 0.2 rounds up to 1.
        float fuel = zdo.GetFloat(ZDOVars.s_fuel, -1f);
        if (fuel < 0f && fireplace.m_startFuel > 0f)
            return false;

        return Mathf.Ceil(fuel) > 0f || fireplace.m_infiniteFuel;
    }

    private static float GetSmoothDayFraction()
    {
        // Falls back to GetDayFraction when the field is absent or not a float, and returns 0 when
        // there is no EnvMan.
        if (EnvMan.instance == null || SmoothDayFraction == null)
            return EnvMan.instance != null ? EnvMan.instance.GetDayFraction() : 0f;

        object value = SmoothDayFraction.GetValue(EnvMan.instance);
        if (value is float smooth)
            return smooth;

        return EnvMan.instance.GetDayFraction();
    }
}
