/*
 * Does the loader's part and the game's for one fireplace: loads the mod as BepInEx does, sets up
 * the weather and the time of day, then checks the piece as the game does on each update.
 * Usage: <piece instance name> <day fraction 0..1> <fuel|none> [rain] [dark]
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Pelsavex.SteadyFlames;

var plugin = new Plugin();
typeof(Plugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

var environment = new EnvSetup { m_isWet = args.Contains("rain"), m_alwaysDark = args.Contains("dark") };
new EnvMan(environment, float.Parse(args[1], CultureInfo.InvariantCulture));

var fireplace = new Fireplace { name = args[0], m_startFuel = 1f };
if (args[2] != "none")
    fireplace.m_nview.GetZDO().Set(ZDOVars.s_fuel, float.Parse(args[2], CultureInfo.InvariantCulture));

fireplace.CheckWet();
Console.WriteLine(args[0] + ": " + (fireplace.IsBurning() ? "burning" : "not burning"));
