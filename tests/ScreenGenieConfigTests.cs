/*
 * Tests the two file jobs, loading a settings file into ScreenGenieConfig and saving it back, each
 * through a real file, then the rules of FromIniFile, ToIniFile and IniFile that those jobs rest on.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using ScreenGenieConfigEditor.Models;
using Xunit;

namespace ScreenGenieConfigEditor.Tests
{
    /// <summary>
    /// Checks through real temporary files that settings text loads into ScreenGenieConfig with the
    /// expected values and fallbacks, and that a saved config loads back unchanged. It then pins
    /// the reading rules of FromIniFile, the writing rules of ToIniFile and the parsing rules of
    /// IniFile and IniSection. LoadText is the shared helper: it turns literal INI text into an
    /// IniFile, so most tests can state their input inline.
    /// </summary>
    public sealed class ScreenGenieConfigTests
    {
        /// <summary>
        /// Writes the text to a temporary file and loads it with IniFile.Load.
        /// </summary>
        private static IniFile LoadText(string text)
        {
            // GetTempFileName creates an empty file, which WriteAllText then overwrites. The
            // finally block deletes it even when Load throws, and Load has already read every line
            // by then.
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, text);
                return IniFile.Load(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LoadReadsValuesFallbacksPrimaryAndProfiles()
        {
            // The text uses bare "\n" line breaks, which ReadAllLines also splits on. "Language =
            // DE" checks that both sides of the '=' are trimmed.
            var config = ScreenGenieConfig.FromIniFile(LoadText(
                "[Settings]\nLanguage = DE\nLogDays=30\nDeduplicate=No\n\n" +
                "[Remote]\nPort=9000\n\n" +
                "[Monitor 2]\nBrightness=80\nPrimary=Yes\n\n" +
                "[DELL U2720Q]\nResolution=3840x2160\nRefreshRate=60\nBrightness=70%\n"));

            Assert.Equal("DE", config.General.Language);
            Assert.Equal(30, config.General.LogDays);
            Assert.False(config.General.Deduplicate);
            // Mode, Engine, Enabled, NightBrightness, Contrast and the whole [Monitor 1] section
            // are absent from the text, so these asserts pin the defaults FromIniFile falls back
            // to.
            Assert.Equal("Dark", config.General.Mode);
            Assert.True(config.General.Engine);
            Assert.Equal(9000, config.Remote.Port);
            Assert.False(config.Remote.Enabled);
            Assert.Equal(25, config.Schedule.NightBrightness);
            Assert.Equal(80, config.Monitor2.Brightness);
            Assert.Equal(75, config.Monitor2.Contrast);
            Assert.Equal(50, config.Monitor1.Brightness);
            // Primary=Yes in the "[Monitor 2]" section is expected to become the value "Monitor2".
            Assert.Equal("Monitor2", config.PrimaryDisplay);

            // "DELL U2720Q" is not one of the other section names read above, so it is expected to
            // become the only model profile. Brightness keeps its text "70%", and the missing
            // Contrast stays null.
            var profile = Assert.Single(config.MonitorModels);
            Assert.Equal("DELL U2720Q", profile.ModelName);
            Assert.Equal("3840x2160", profile.Resolution);
            Assert.Equal(60, profile.RefreshRate);
            Assert.Equal("70%", profile.Brightness);
            Assert.Null(profile.Contrast);
        }

        [Fact]
        public void SaveThenLoadGivesTheSameSettingsWithPrimaryFlagsFromPrimaryDisplay()
        {
            var config = new ScreenGenieConfig { PrimaryDisplay = "Monitor1" };
            config.General.Engine = false;
            config.General.AppName = "Genie";
            config.Remote.Token = "abc";
            config.Schedule.Deadband = 9;
            config.Monitors.Whitelist = ["A", "B"];
            config.Monitor2.Primary = true;
            config.Layout.Primary = "Laptop";
            config.ForceLeft.Serial = "SN1";
            config.MonitorModels = [new MonitorModelProfile { ModelName = "LG 27", Contrast = 60, Orientation = "Portrait" }];

            // Profile, Remote and Schedule values travel through a real Save and Load. The JSON
            // comparison checks every serialized property at once.
            var path = Path.GetTempFileName();
            try
            {
                config.ToIniFile().Save(path);
                var loaded = ScreenGenieConfig.FromIniFile(IniFile.Load(path));

                // PrimaryDisplay "Monitor1" wins over Monitor2.Primary and Layout.Primary set
                // above. Because the JSON strings must match, the original object must also report
                // these flags the same way.
                Assert.True(loaded.Monitor1.Primary);
                Assert.False(loaded.Monitor2.Primary);
                Assert.Equal(string.Empty, loaded.Layout.Primary);
                Assert.Equal(JsonSerializer.Serialize(config), JsonSerializer.Serialize(loaded));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FromIniFileAppliesItsReadingRules()
        {
            var config = ScreenGenieConfig.FromIniFile(LoadText(
                "[Settings]\nEngine=Yes\n[Monitors]\nWhitelist=A, , B \n[layout]\nPrimary=laptop\n" +
                "[Monitor 1]\nPrimary=Yes\n"));

            // The test expects Engine=Yes under [Settings] to read as false, while Engine=on below
            // reads as true.
            Assert.False(config.General.Engine);
            // "A, , B " is split on commas, each entry is trimmed, and the empty entry is dropped.
            Assert.Equal(["A", "B"], config.Monitors.Whitelist);
            // "[layout]" matches without regard to case. "laptop" is expected back as "Laptop" and
            // also becomes PrimaryDisplay, ahead of Monitor 1's Primary=Yes.
            Assert.Equal("Laptop", config.Layout.Primary);
            Assert.Equal("Laptop", config.PrimaryDisplay);
            Assert.Empty(config.MonitorModels);

            Assert.True(ScreenGenieConfig.FromIniFile(LoadText("[Settings]\nEngine=on\n")).General.Engine);
            // A Layout Primary of "Monitor1" is expected to read back as empty.
            Assert.Equal(string.Empty, ScreenGenieConfig.FromIniFile(LoadText("[Layout]\nPrimary=Monitor1\n")).Layout.Primary);
            Assert.Empty(ScreenGenieConfig.FromIniFile(LoadText("[Monitors]\nWhitelist= \n")).Monitors.Whitelist);
        }

        [Fact]
        public void ToIniFileSkipsBlankProfilesAndNullMembers()
        {
            // The profile whose ModelName is only a space is expected to be skipped.
            var config = new ScreenGenieConfig
            {
                MonitorModels = [new MonitorModelProfile { ModelName = " " }, new MonitorModelProfile { ModelName = "HP", Resolution = "1920x1080" }]
            };

            var ini = config.ToIniFile();

            Assert.Equal("HP", ini.Sections.Last().Name);
            // Sixteen sections in all, with the single kept profile last.
            Assert.Equal(16, ini.Sections.Count());
            var profile = ini.GetSection("HP")!;
            Assert.Equal("1920x1080", profile.Get("Resolution"));
            // RefreshRate and Brightness were never set. Null values write no key, so Get returns
            // null.
            Assert.Null(profile.Get("RefreshRate"));
            Assert.Null(profile.Get("Brightness"));
        }

        [Fact]
        public void IniSectionRejectsValuesItDoesNotTake()
        {
            // GetSection("s") finds "[S]" because section names match without regard to case.
            var section = LoadText("[S]\nFlag=maybe\nUp=TRUE\nOne=1\nHalf=12.5\nWord=ten\n").GetSection("s")!;

            // "maybe" is not a true word, so it gives false even though the default passed is
            // true.
            Assert.False(section.GetBool("Flag", true));
            Assert.True(section.GetBool("up", false));
            Assert.True(section.GetBool("One", false));
            Assert.True(section.GetBool("Missing", true));
            // "12.5" fails NumberStyles.Integer, and "ten" is not a number, so both give null.
            Assert.Null(section.GetInt("Half"));
            Assert.Null(section.GetInt("Word"));
            Assert.Null(section.GetInt("Missing"));
        }

        [Fact]
        public void LoadSkipsCommentsAndStrayLinesAndJoinsRepeatedSections()
        {
            // "Orphan=1" comes before any section, and the comment lines and the line with no '='
            // are dropped. "Url = a=b " splits at its first '='. "[a]" reopens A, so A gains K=2
            // while B keeps K=1.
            var ini = LoadText(
                "Orphan=1\n; comment=x\n[A]\n# note=y\nno equals sign\nUrl = a=b \n[B]\nK=1\n[a]\nK=2\n");

            Assert.Equal(["A", "B"], ini.Sections.Select(section => section.Name));
            var a = ini.GetSection("A")!;
            Assert.Equal("a=b", a.Get("url"));
            Assert.Equal("2", a.Get("K"));
            Assert.Null(a.Get("Orphan"));
            Assert.Null(a.Get("; comment"));
            Assert.Null(a.Get("# note"));
            Assert.Equal("1", ini.GetSection("B")!.Get("K"));
        }
    }
}
