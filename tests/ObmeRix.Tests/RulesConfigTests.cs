using System.IO;
using System.Linq;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    // The parser reports lines it ignores through EVBENORLogger, whose extra writers the analyzer's
    // logging tests add and remove: not run beside them.
    [CollectionDefinition("RulesConfig", DisableParallelization = true)]
    public class RulesConfigCollection { }

    /// <summary>
    /// The solution's rules config: a .evbenorconfig file the .sln lists among its solution items, read
    /// through PVSRulesConfigUtils as the plug-in and ProcessingEngine read it.
    /// </summary>
    [Collection("RulesConfig")]
    public class RulesConfigTests
    {
        /// <summary>
        /// Each call writes a fresh random temp directory holding the config and a solution that
        /// lists it, so two solutions made in one test never share files.
        /// </summary>
        private static string MakeSolution(params string[] configLines)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "rules.evbenorconfig"), configLines);
            string sln = Path.Combine(dir, "App.sln");
            // The solution needs only the solution-items section naming the config, by a path
            // relative to the .sln's directory.
            File.WriteAllLines(sln, new[]
            {
                "Microsoft Visual Studio Solution File, Format Version 12.00",
                "Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\") = \"Solution Items\", \"Solution Items\", \"{7750F28E-65CC-4F58-A6CB-D5CE26B55006}\"",
                "\tProjectSection(SolutionItems) = preProject",
                "\t\trules.evbenorconfig = rules.evbenorconfig",
                "\tEndProjectSection",
                "EndProject",
            });
            return sln;
        }

        [Fact]
        public void SolutionConfigRulesReachTheirReaders()
        {
            string sln = MakeSolution(
                "# the solution's rules",
                "//-V::3001",
                "//V_EXCLUDE_PATH */generated/*",
                "//V_LEVEL_1::3008",
                "//DISABLE_SUPPRESS_FILE_SYNC");

            PVSRulesConfig config = PVSRulesConfigUtils.GetPvsConfig(sln);

            // The listed item is resolved against the solution's directory.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(sln), "rules.evbenorconfig"), config.PVSRulesConfigPaths.Single());
            Assert.True(config.TryCheckActivationStateInConfig("V3001", out bool v3001Active));
            Assert.False(v3001Active);
            // A level redefinition alone gives the rule no activation state.
            Assert.False(config.TryCheckActivationStateInConfig("V3008", out _));
            Assert.Equal("*/generated/*", config.GetExcludePaths().Single().ExcludePath);
            var level = config.GetLevelRedefiners().Single();
            Assert.Equal("V3008", level.RuleCode);
            Assert.Equal(1u, level.NewLevel);

            // ProcessingEngine's suppress-file synchronization switch: the config disables it
            // although Settings.xml does not.
            var settings = new ApplicationSettings { DisableSynchronizeSuppressFiles = false };
            // The config's switch wins over the settings passed in.
            Assert.True(PVSRulesConfigUtils.GetDisableSynchronizeSuppressFiles(sln, settings));
        }

        [Fact]
        public void UnknownLineIsIgnoredAndTheRestOfTheFileApplies()
        {
            // The unrecognized first line must not stop the lines after it from being parsed.
            string sln = MakeSolution(
                "//V_NO_SUCH_SETTING 42",
                "//-V::3001",
                "//ENFORCE_SUPPRESS_FILE_SYNC");

            PVSRulesConfig config = PVSRulesConfigUtils.GetPvsConfig(sln);

            Assert.True(config.TryCheckActivationStateInConfig("V3001", out bool v3001Active));
            Assert.False(v3001Active);
            // Enforced synchronization wins over Settings.xml's switch.
            var settings = new ApplicationSettings { DisableSynchronizeSuppressFiles = true };
            Assert.False(PVSRulesConfigUtils.GetDisableSynchronizeSuppressFiles(sln, settings));
        }

        [Fact]
        public void LinesAfterASectionEndAndSpacedAnalysisPathsApply()
        {
            string sln = MakeSolution(
                "//V_SECTION_BEGIN",
                "//-V::3002",
                "//V_SECTION_END",
                "//-V::3001",
                "//V_ANALYSIS_PATHS skip-analysis = */generated/*");

            PVSRulesConfig config = PVSRulesConfigUtils.GetPvsConfig(sln);

            // The rule disabled inside the section gets no activation state, while the line after
            // the section end does.
            Assert.False(config.TryCheckActivationStateInConfig("V3002", out _));
            Assert.True(config.TryCheckActivationStateInConfig("V3001", out bool v3001Active));
            Assert.False(v3001Active);
            // Spaces around "=" are still accepted, and the skip-analysis path becomes an exclude
            // path.
            Assert.Equal("*/generated/*", config.GetExcludePaths().Single().ExcludePath);
        }

        [Fact]
        public void SolutionConfigThatIgnoresApplicationSettingsSwapsThemUntilRestored()
        {
            string sln = MakeSolution("//V_IGNORE_GLOBAL_SETTINGS ON");
            var userSettings = new ApplicationSettings { DisableSynchronizeSuppressFiles = true, UserName = "user" };
            ApplicationSettings settings = userSettings;
            SettingsSwitcher switcher = null;

            // As SettingsManager.LoadIgnoredSettings/RestoreIgnoredSettings call it.
            PVSRulesConfigUtils.ChangeSettings(sln, ref settings, ref switcher);
            // A separate settings object is swapped in, with the suppress-file switch back to
            // false but the user name carried over.
            Assert.NotSame(userSettings, settings);
            Assert.False(settings.DisableSynchronizeSuppressFiles);
            Assert.Equal("user", settings.UserName);

            PVSRulesConfigUtils.RestoreSettings(ref settings, ref switcher);
            // Restoring gives back the very object the caller held before.
            Assert.Same(userSettings, settings);
        }

        [Fact]
        public void SettingsIgnoredTwiceAreStillRestoredToTheUsersOwn()
        {
            string sln = MakeSolution("//V_IGNORE_GLOBAL_SETTINGS ON");
            var userSettings = new ApplicationSettings { UserName = "user" };
            ApplicationSettings settings = userSettings;
            SettingsSwitcher switcher = null;

            // SettingsManager.LoadIgnoredSettings runs again while the switch is on.
            PVSRulesConfigUtils.ChangeSettings(sln, ref settings, ref switcher);
            // The second switch must not record the already swapped settings as the user's own, or
            // restoring would stop at them.
            PVSRulesConfigUtils.ChangeSettings(sln, ref settings, ref switcher);
            PVSRulesConfigUtils.RestoreSettings(ref settings, ref switcher);
            Assert.Same(userSettings, settings);
        }

        [Fact]
        public void OverridingRuleFilterWithoutLevelIsWrittenSoItReadsBack()
        {
            string sln = MakeSolution("//V_OVERRIDE ON", "//-V::3001::{generated}");

            // The overriding settings are written to a config file of their own.
            string written = PVSRulesConfigUtils.GetPvsConfig(sln).PVSRulesConfigPaths.Last();
            // The written lines go into a new solution, so only their own text is read back.
            PVSRulesConfig reread = PVSRulesConfigUtils.GetPvsConfig(MakeSolution(File.ReadAllLines(written)));

            // The {generated} filter matches this message at level 1, so the rule's state comes
            // from the rewritten line.
            Assert.True(reread.TryCheckActivationStateInConfig("V3001", "in generated code", 1, out bool active));
            Assert.False(active);
        }
    }
}
