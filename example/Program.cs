/*
 * Loads a settings file, prints its primary display, whitelist and model profiles, optionally sets
 * a new primary display, and saves the settings to a second file.
 * Usage: ConfigExample <settings.ini> <output.ini> [primary]
 */
using System;
using ScreenGenieConfigEditor.Models;

if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: ConfigExample <settings.ini> <output.ini> [primary]");
    return 1;
}

var config = ScreenGenieConfig.FromIniFile(IniFile.Load(args[0]));
Console.WriteLine($"Primary display: {config.PrimaryDisplay}");
Console.WriteLine($"Whitelist: {string.Join(", ", config.Monitors.Whitelist)}");
foreach (var profile in config.MonitorModels)
{
    Console.WriteLine($"Model {profile.ModelName}: {profile.Resolution}");
}

if (args.Length > 2)
{
    config.PrimaryDisplay = args[2];
}

config.ToIniFile().Save(args[1]);
return 0;
