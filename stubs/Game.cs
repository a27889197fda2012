/*
 * Stand-in for the game's own classes, which cannot be had here: the members that the mod patches
 * and reads, and only what a scene needs to be set up. A fire turns wet when the current
 * environment is wet, and burns when it is not wet and has fuel, or has infinite fuel.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Fireplace : MonoBehaviour
{
    public bool m_wet;
    public ZNetView m_nview = new ZNetView();
    public float m_startFuel;
    public bool m_infiniteFuel;

    // Never inlined, so Harmony's patches run wherever these are called.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheckWet()
    {
        EnvSetup environment = EnvMan.instance != null ? EnvMan.instance.GetCurrentEnvironment() : null;
        m_wet = environment != null && environment.m_isWet;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsBurning()
    {
        return (!m_wet && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) > 0f) || m_infiniteFuel;
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    private readonly EnvSetup m_currentEnv;
    private readonly float m_smoothDayFraction;

    public EnvMan(EnvSetup environment, float dayFraction)
    {
        instance = this;
        m_currentEnv = environment;
        m_smoothDayFraction = dayFraction;
    }

    public EnvSetup GetCurrentEnvironment()
    {
        return m_currentEnv;
    }

    public float GetDayFraction()
    {
        return m_smoothDayFraction;
    }
}

public class EnvSetup
{
    public bool m_alwaysDark;
    public bool m_isWet;
}

public class ZNetView
{
    private readonly ZDO m_zdo = new ZDO();

    // A piece in a scene set up here is always networked.
    public bool IsValid()
    {
        return true;
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }
}

public class ZDO
{
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public float GetFloat(int hash, float defaultValue)
    {
        return m_floats.TryGetValue(hash, out float value) ? value : defaultValue;
    }

    public void Set(int hash, float value)
    {
        m_floats[hash] = value;
    }
}

public static class ZDOVars
{
    public static readonly int s_fuel = "fuel".GetHashCode();
}
