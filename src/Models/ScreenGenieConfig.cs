/*
 * Maps the tool's INI settings file to typed settings objects and back. FromIniFile reads each
 * fixed section into its settings class and falls back to the same defaults the property
 * initializers use. It then treats every other section as a per-model display profile. ToIniFile
 * first pushes the single PrimaryDisplay choice into the slot and layout flags, then writes every
 * fixed section and each named profile into a new IniFile. Both methods use the same key names and
 * boolean words, so a key or default changed in one must also be changed in the other, or a save
 * followed by a load will no longer give back the same settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenGenieConfigEditor.Models
{
    /// <summary>
    /// Each settings property starts as a populated default object, so code that reads a config
    /// never meets a null settings object, even when the file had no such section.
    /// </summary>
    public sealed class ScreenGenieConfig
    {
        /// <summary>
        /// Section names that FromIniFile maps to fixed properties, matched without regard to case.
        /// Any section not listed here is loaded as a MonitorModelProfile, so a new fixed section
        /// must be added here or it will also appear in MonitorModels.
        /// </summary>
        private static readonly string[] KnownSections =
        [
            "Settings", "Customize", "Remote", "Telemetry", "Schedule", "Show", "Agent",
            "Synchronization", "Monitors", "Monitor 1", "Monitor 2", "ForceLeft", "ForceRight",
            "Layout", "Change"
        ];

        public GeneralSettings General { get; set; } = new();
        public CustomizeSettings Customize { get; set; } = new();
        public RemoteSettings Remote { get; set; } = new();
        public TelemetrySettings Telemetry { get; set; } = new();
        public ScheduleSettings Schedule { get; set; } = new();
        public ShowSettings Show { get; set; } = new();
        public AgentSettings Agent { get; set; } = new();
        public SynchronizationSettings Synchronization { get; set; } = new();
        public MonitorsSettings Monitors { get; set; } = new();
        public MonitorSlotSettings Monitor1 { get; set; } = new();
        public MonitorSlotSettings Monitor2 { get; set; } = new();
        public ForceMonitorSettings ForceLeft { get; set; } = new();
        public ForceMonitorSettings ForceRight { get; set; } = new();
        public LayoutSettings Layout { get; set; } = new();
        public ChangeSettings Change { get; set; } = new();
        /// <summary>
        /// Holds one entry per file section outside KnownSections, in the order IniFile.Sections
        /// yields them; ToIniFile writes each one back under its ModelName.
        /// </summary>
        public List<MonitorModelProfile> MonitorModels { get; set; } = [];

        /// <summary>
        /// Decides which display is primary when saving: "Laptop", "Monitor1", "Monitor2", or empty
        /// for none. FromIniFile derives it from the three flags, and ToIniFile overwrites those
        /// flags from it.
        /// </summary>
        public string PrimaryDisplay
        {
            get; set;
        } = string.Empty;

        public static ScreenGenieConfig FromIniFile(IniFile ini)
        {
            // Every property begins at its initializer default, so a section missing from the file
            // leaves those defaults in place; the fallbacks below repeat the same values for
            // sections that exist but lack a key.
            var config = new ScreenGenieConfig();

            var settings = ini.GetSection("Settings");
            if (settings != null)
            {
                config.General.Language = settings.Get("Language") ?? "EN";
                config.General.WindowsMode = settings.GetBool("WindowsMode", false);
                config.General.Mode = settings.Get("Mode") ?? "Dark";
                config.General.LogDays = settings.GetInt("LogDays") ?? 14;
                config.General.Deduplicate = settings.GetBool("Deduplicate", true);
                // Only the word On, in any case, counts as true here, matching the On/Off pair
                // ToIniFile writes. Any other value that is present, such as Yes, gives false, and
                // only a missing key gives the default true.
                config.General.Engine = settings.Get("Engine")?.Equals("On", StringComparison.OrdinalIgnoreCase) ?? true;
                config.General.AppName = settings.Get("AppName") ?? string.Empty;
            }

            var customize = ini.GetSection("Customize");
            if (customize != null)
            {
                config.Customize.SplashFileName = customize.Get("SplashFileName") ?? "Splash.png";
                config.Customize.SplashTextColor = customize.Get("SplashTextColor") ?? "#FFFFFF";
                config.Customize.SplashProgressColor = customize.Get("SplashProgressColor") ?? string.Empty;
            }

            var remote = ini.GetSection("Remote");
            if (remote != null)
            {
                config.Remote.Enabled = remote.GetBool("Enabled", false);
                config.Remote.Port = remote.GetInt("Port") ?? 8420;
                config.Remote.Token = remote.Get("Token") ?? string.Empty;
            }

            var telemetry = ini.GetSection("Telemetry");
            if (telemetry != null)
            {
                config.Telemetry.Enabled = telemetry.GetBool("Enabled", true);
                config.Telemetry.IntervalMinutes = telemetry.GetInt("Interval") ?? 5;
            }

            var schedule = ini.GetSection("Schedule");
            if (schedule != null)
            {
                config.Schedule.Enabled = schedule.GetBool("Enabled", false);
                config.Schedule.NightBrightness = schedule.GetInt("NightBrightness") ?? 25;
                config.Schedule.TransitionStep = schedule.GetInt("TransitionStep") ?? 2;
                config.Schedule.TransitionInterval = schedule.GetInt("TransitionInterval") ?? 4;
                config.Schedule.Timezone = schedule.Get("Timezone") ?? "Auto";
                config.Schedule.PauseAfterManualMinutes = schedule.GetInt("PauseAfterManualMinutes") ?? 120;
                config.Schedule.Deadband = schedule.GetInt("Deadband") ?? 5;
            }

            var show = ini.GetSection("Show");
            if (show != null)
            {
                config.Show.DisplaySettings = show.GetBool("DisplaySettings", true);
                config.Show.Reset = show.GetBool("Reset", true);
                config.Show.Engine = show.GetBool("Engine", true);
                config.Show.AutoBrightness = show.GetBool("AutoBrightness", true);
                config.Show.Serial = show.GetBool("Serial", true);
                config.Show.LinkBrightnessContrast = show.GetBool("LinkBrightnessContrast", false);
            }

            var agent = ini.GetSection("Agent");
            if (agent != null)
            {
                config.Agent.DelaySeconds = agent.GetInt("Delay") ?? 10;
                config.Agent.Splash = agent.GetBool("Splash", true);
            }

            var sync = ini.GetSection("Synchronization");
            if (sync != null)
            {
                config.Synchronization.Monitors = sync.GetBool("Monitors", true);
                config.Synchronization.BrightnessContrast = sync.GetBool("BrightnessContrast", false);
            }

            var monitors = ini.GetSection("Monitors");
            if (monitors != null)
            {
                // Splits on commas, trims each name and drops empty pieces, so "A, , B " becomes
                // ["A", "B"]; a missing or blank value gives an empty list. This reverses the ", "
                // join in ToIniFile.
                var rawWhitelist = monitors.Get("Whitelist");
                config.Monitors.Whitelist = string.IsNullOrWhiteSpace(rawWhitelist)
                    ? []
                    : [.. rawWhitelist.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)];
            }

            // The slot and force settings are always rebuilt, even when their sections are
            // missing, because the helpers accept a null section and then return defaults.
            config.Monitor1 = ReadMonitorSlot(ini.GetSection("Monitor 1"));
            config.Monitor2 = ReadMonitorSlot(ini.GetSection("Monitor 2"));
            config.ForceLeft = ReadForceMonitor(ini.GetSection("ForceLeft"));
            config.ForceRight = ReadForceMonitor(ini.GetSection("ForceRight"));

            var layout = ini.GetSection("Layout");
            if (layout != null)
            {
                config.Layout.Preset = layout.Get("Preset") ?? "LMM";
                config.Layout.VerticalAlign = layout.Get("VerticalAlign") ?? "Center";
                // Normalised to exactly "Laptop" or empty, so "laptop" becomes "Laptop" and any
                // other value is dropped; the PrimaryDisplay check below compares exact strings.
                config.Layout.Primary = layout.Get("Primary")?.Equals("Laptop", StringComparison.OrdinalIgnoreCase) == true
                    ? "Laptop"
                    : string.Empty;
            }

            var change = ini.GetSection("Change");
            if (change != null)
            {
                config.Change.OnPower = change.GetBool("OnPower", true);
                config.Change.OnDisplay = change.GetBool("OnDisplay", false);
            }

            // Collapses up to three primary flags into one choice, in the priority Laptop, then
            // Monitor 1, then Monitor 2. If both slots say Primary=Yes, Monitor1 wins, and the
            // next save clears Monitor 2's flag.
            config.PrimaryDisplay = config.Layout.Primary == "Laptop"
                ? "Laptop"
                : config.Monitor1.Primary
                    ? "Monitor1"
                    : config.Monitor2.Primary
                        ? "Monitor2"
                        : string.Empty;

            // Every section left after the fixed ones becomes a model profile. The name check
            // ignores case, so a section named "layout" is never turned into a model profile.
            foreach (var section in ini.Sections)
            {
                if (KnownSections.Contains(section.Name, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                config.MonitorModels.Add(MonitorModelProfile.FromSection(section));
            }

            return config;
        }

        /// <summary>
        /// A missing section or a missing key both give 50 brightness, 75 contrast and not primary,
        /// matching MonitorSlotSettings's initializers.
        /// </summary>
        private static MonitorSlotSettings ReadMonitorSlot(IniSection? section)
        {
            return new MonitorSlotSettings
            {
                Brightness = section?.GetInt("Brightness") ?? 50,
                Contrast = section?.GetInt("Contrast") ?? 75,
                Primary = section?.GetBool("Primary", false) ?? false
            };
        }

        /// <summary>
        /// Each field becomes empty when the section or key is absent, so callers can test for
        /// empty strings instead of null.
        /// </summary>
        private static ForceMonitorSettings ReadForceMonitor(IniSection? section)
        {
            return new ForceMonitorSettings
            {
                SerialFile = section?.Get("SerialFile") ?? string.Empty,
                Serial = section?.Get("Serial") ?? string.Empty,
                Name = section?.Get("Name") ?? string.Empty,
                Connection = section?.Get("Connection") ?? string.Empty
            };
        }

        /// <summary>
        /// Changes this object before writing: the Primary flags are rebuilt from PrimaryDisplay,
        /// so edits made directly to Monitor1.Primary, Monitor2.Primary or Layout.Primary are lost
        /// on save. The result is a new IniFile that holds only the keys written below.
        /// </summary>
        public IniFile ToIniFile()
        {
            // Example: PrimaryDisplay "Monitor2" sets Monitor1.Primary to false, Monitor2.Primary
            // to true and Layout.Primary to empty; an empty PrimaryDisplay clears all three.
            Monitor1.Primary = PrimaryDisplay == "Monitor1";
            Monitor2.Primary = PrimaryDisplay == "Monitor2";
            Layout.Primary = PrimaryDisplay == "Laptop" ? "Laptop" : string.Empty;

            var ini = new IniFile();

            var settings = ini.GetOrAddSection("Settings");
            settings.Set("Language", General.Language);
            // Booleans are written as Yes/No except Engine, which uses On/Off because FromIniFile
            // accepts only On as true for that key.
            settings.SetBool("WindowsMode", General.WindowsMode, "Yes", "No");
            settings.Set("Mode", General.Mode);
            settings.SetInt("LogDays", General.LogDays);
            settings.SetBool("Deduplicate", General.Deduplicate, "Yes", "No");
            settings.SetBool("Engine", General.Engine, "On", "Off");
            // A blank AppName writes no key at all, and the next load then falls back to an empty
            // name.
            if (!string.IsNullOrWhiteSpace(General.AppName))
            {
                settings.Set("AppName", General.AppName.Trim());
            }

            var customize = ini.GetOrAddSection("Customize");
            customize.Set("SplashFileName", Customize.SplashFileName);
            customize.Set("SplashTextColor", Customize.SplashTextColor);
            customize.Set("SplashProgressColor", Customize.SplashProgressColor ?? string.Empty);

            var remote = ini.GetOrAddSection("Remote");
            remote.SetBool("Enabled", Remote.Enabled, "Yes", "No");
            remote.SetInt("Port", Remote.Port);
            remote.Set("Token", Remote.Token);

            var telemetry = ini.GetOrAddSection("Telemetry");
            telemetry.SetBool("Enabled", Telemetry.Enabled, "Yes", "No");
            telemetry.SetInt("Interval", Telemetry.IntervalMinutes);

            var schedule = ini.GetOrAddSection("Schedule");
            schedule.SetBool("Enabled", Schedule.Enabled, "Yes", "No");
            schedule.SetInt("NightBrightness", Schedule.NightBrightness);
            schedule.SetInt("TransitionStep", Schedule.TransitionStep);
            schedule.SetInt("TransitionInterval", Schedule.TransitionInterval);
            schedule.Set("Timezone", Schedule.Timezone);
            schedule.SetInt("PauseAfterManualMinutes", Schedule.PauseAfterManualMinutes);
            schedule.SetInt("Deadband", Schedule.Deadband);

            var show = ini.GetOrAddSection("Show");
            show.SetBool("DisplaySettings", Show.DisplaySettings, "Yes", "No");
            show.SetBool("Reset", Show.Reset, "Yes", "No");
            show.SetBool("Engine", Show.Engine, "Yes", "No");
            show.SetBool("AutoBrightness", Show.AutoBrightness, "Yes", "No");
            show.SetBool("Serial", Show.Serial, "Yes", "No");
            show.SetBool("LinkBrightnessContrast", Show.LinkBrightnessContrast, "Yes", "No");

            var agent = ini.GetOrAddSection("Agent");
            agent.SetInt("Delay", Agent.DelaySeconds);
            agent.SetBool("Splash", Agent.Splash, "Yes", "No");

            var sync = ini.GetOrAddSection("Synchronization");
            sync.SetBool("Monitors", Synchronization.Monitors, "Yes", "No");
            sync.SetBool("BrightnessContrast", Synchronization.BrightnessContrast, "Yes", "No");

            var monitors = ini.GetOrAddSection("Monitors");
            // Joined with ", "; an empty list writes an empty value, which FromIniFile reads back
            // as an empty list.
            monitors.Set("Whitelist", string.Join(", ", Monitors.Whitelist));

            WriteMonitorSlot(ini.GetOrAddSection("Monitor 1"), Monitor1);
            WriteMonitorSlot(ini.GetOrAddSection("Monitor 2"), Monitor2);
            WriteForceMonitor(ini.GetOrAddSection("ForceLeft"), ForceLeft);
            WriteForceMonitor(ini.GetOrAddSection("ForceRight"), ForceRight);

            var layout = ini.GetOrAddSection("Layout");
            layout.Set("Preset", Layout.Preset);
            layout.Set("VerticalAlign", Layout.VerticalAlign);
            layout.Set("Primary", Layout.Primary ?? string.Empty);

            var change = ini.GetOrAddSection("Change");
            change.SetBool("OnPower", Change.OnPower, "Yes", "No");
            change.SetBool("OnDisplay", Change.OnDisplay, "Yes", "No");

            // Profiles are written after the fixed sections, and profiles with a blank ModelName
            // are skipped, so they are not saved. A profile named like an entry in KnownSections
            // would be read back on the next load as that fixed section rather than as a model.
            foreach (var profile in MonitorModels)
            {
                if (string.IsNullOrWhiteSpace(profile.ModelName))
                {
                    continue;
                }

                var section = ini.GetOrAddSection(profile.ModelName);
                profile.WriteTo(section);
            }

            return ini;
        }

        /// <summary>
        /// Uses the same three key names and Yes/No words that ReadMonitorSlot reads.
        /// </summary>
        private static void WriteMonitorSlot(IniSection section, MonitorSlotSettings slot)
        {
            section.SetInt("Brightness", slot.Brightness);
            section.SetInt("Contrast", slot.Contrast);
            section.SetBool("Primary", slot.Primary, "Yes", "No");
        }

        private static void WriteForceMonitor(IniSection section, ForceMonitorSettings force)
        {
            section.Set("SerialFile", force.SerialFile);
            section.Set("Serial", force.Serial);
            section.Set("Name", force.Name);
            section.Set("Connection", force.Connection);
        }
    }

    public sealed class GeneralSettings
    {
        public string Language { get; set; } = "EN";
        public bool WindowsMode { get; set; }
        public string Mode { get; set; } = "Dark";
        public int LogDays { get; set; } = 14;
        public bool Deduplicate { get; set; } = true;
        public bool Engine { get; set; } = true;
        public string AppName { get; set; } = string.Empty;
    }

    public sealed class CustomizeSettings
    {
        public string SplashFileName { get; set; } = "Splash.png";
        public string SplashTextColor { get; set; } = "#FFFFFF";
        public string SplashProgressColor { get; set; } = string.Empty;
    }

    public sealed class RemoteSettings
    {
        public bool Enabled { get; set; }
        public int Port { get; set; } = 8420;
        public string Token { get; set; } = string.Empty;
    }

    public sealed class TelemetrySettings
    {
        public bool Enabled { get; set; } = true;
        public int IntervalMinutes { get; set; } = 5;
    }

    public sealed class ScheduleSettings
    {
        public bool Enabled { get; set; }
        public int NightBrightness { get; set; } = 25;
        public int TransitionStep { get; set; } = 2;
        public int TransitionInterval { get; set; } = 4;
        public string Timezone { get; set; } = "Auto";
        public int PauseAfterManualMinutes { get; set; } = 120;
        public int Deadband { get; set; } = 5;
    }

    public sealed class ShowSettings
    {
        public bool DisplaySettings { get; set; } = true;
        public bool Reset { get; set; } = true;
        public bool Engine { get; set; } = true;
        public bool AutoBrightness { get; set; } = true;
        public bool Serial { get; set; } = true;
        public bool LinkBrightnessContrast { get; set; }
    }

    public sealed class AgentSettings
    {
        public int DelaySeconds { get; set; } = 10;
        public bool Splash { get; set; } = true;
    }

    public sealed class SynchronizationSettings
    {
        public bool Monitors { get; set; } = true;
        public bool BrightnessContrast { get; set; }
    }

    public sealed class MonitorsSettings
    {
        public List<string> Whitelist { get; set; } = [];
    }

    public sealed class MonitorSlotSettings
    {
        public int Brightness { get; set; } = 50;
        public int Contrast { get; set; } = 75;
        public bool Primary { get; set; }
    }

    public sealed class ForceMonitorSettings
    {
        public string SerialFile { get; set; } = string.Empty;
        public string Serial { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Connection { get; set; } = string.Empty;
    }

    public sealed class LayoutSettings
    {
        public string Preset { get; set; } = "LMM";
        public string VerticalAlign { get; set; } = "Center";
        public string Primary { get; set; } = string.Empty;
    }

    public sealed class ChangeSettings
    {
        public bool OnPower { get; set; } = true;
        public bool OnDisplay { get; set; }
    }

    /// <summary>
    /// Holds the display settings for one monitor model, stored in a section named after the model.
    /// Nullable members stand for keys absent from that section; Brightness is kept as text, while
    /// Contrast, RefreshRate and Scaling are read as integers.
    /// </summary>
    public sealed class MonitorModelProfile
    {
        public string ModelName { get; set; } = string.Empty;
        public string? Resolution { get; set; }
        public int? RefreshRate { get; set; }
        public string? Brightness { get; set; }
        public int? Contrast { get; set; }
        public int? Scaling { get; set; }
        public string? Orientation { get; set; }
        public string? Preset { get; set; }
        public string? VerticalAlign { get; set; }

        /// <summary>
        /// ModelName comes from the section name, not from a key. Every other member is read as is
        /// with no defaults, so missing keys stay null.
        /// </summary>
        public static MonitorModelProfile FromSection(IniSection section)
        {
            return new MonitorModelProfile
            {
                ModelName = section.Name,
                Resolution = section.Get("Resolution"),
                RefreshRate = section.GetInt("RefreshRate"),
                Brightness = section.Get("Brightness"),
                Contrast = section.GetInt("Contrast"),
                Scaling = section.GetInt("Scaling"),
                Orientation = section.Get("Orientation"),
                Preset = section.Get("Preset"),
                VerticalAlign = section.Get("VerticalAlign")
            };
        }

        /// <summary>
        /// Writes the same eight keys FromSection reads; the caller picks the section, which
        /// ToIniFile names after ModelName.
        /// </summary>
        public void WriteTo(IniSection section)
        {
            section.SetString("Resolution", Resolution);
            section.SetInt("RefreshRate", RefreshRate);
            section.SetString("Brightness", Brightness);
            section.SetInt("Contrast", Contrast);
            section.SetInt("Scaling", Scaling);
            section.SetString("Orientation", Orientation);
            section.SetString("Preset", Preset);
            section.SetString("VerticalAlign", VerticalAlign);
        }
    }
}
