using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using BelraVex.ObmeRix;
using Microsoft.VisualStudio.Shell;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The plug-in's classes that run without Visual Studio's shell: built once the package and its
    /// option pages are in the library (see the Part 3e group of ObmeRix/ObmeRix.csproj).
    /// </summary>
    public class PluginPagesTests
    {
        [Fact]
        public void OptionPageSettingsReachSettingsXmlAndComeBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            ApplicationSettings before = SettingsManager.Instance.Settings;
            try
            {
                var cpp = new OptionsPageDetectableErrorsCpp();
                cpp.V501 = false;
                cpp.V502 = true;
                cpp.DisableGAAnalysis = true;
                var filtering = new OptionsPageMessageSuppression();
                filtering.Filters = new[] { "generated", "", "third-party" };

                SettingsManager.Instance.Save(path);
                SettingsManager.Instance.Settings = new ApplicationSettings();
                SettingsManager.Instance.Load(path);

                var reread = new OptionsPageDetectableErrorsCpp();
                Assert.False(reread.V501);
                Assert.True(reread.V502);
                Assert.True(reread.DisableGAAnalysis);
                Assert.Equal(new[] { "generated", "third-party" }, new OptionsPageMessageSuppression().Filters);
            }
            finally
            {
                SettingsManager.Instance.Settings = before;
                File.Delete(path);
            }
        }

        [Fact]
        public void SwitchingADiagnosticBackOnLeavesTheOthersDisabled()
        {
            ApplicationSettings before = SettingsManager.Instance.Settings;
            try
            {
                SettingsManager.Instance.Settings = new ApplicationSettings { DisableDetectableErrors = "V501 V5010 " };
                var cpp = new OptionsPageDetectableErrorsCpp();

                cpp.V501 = true;

                Assert.True(cpp.V501);
                Assert.Equal("V5010 ", SettingsManager.Instance.Settings.DisableDetectableErrors);
            }
            finally
            {
                SettingsManager.Instance.Settings = before;
            }
        }

        [Fact]
        public void CommandManagerSwitchesTheCommandsOfItsTableOnly()
        {
            Guid commandSet = (Guid)typeof(CommandManager).Assembly.GetType("BelraVex.ObmeRix.GuidList")
                .GetField("guidObmeRixCmdSet", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            var service = new OleMenuCommandService(new ServiceContainer());
            var checkSolution = new MenuCommand((s, e) => { }, new CommandID(commandSet, 259));
            var showWindow = new MenuCommand((s, e) => { }, new CommandID(commandSet, 304));
            service.AddCommand(checkSolution);
            service.AddCommand(showWindow);
            OleMenuCommandService before = BelraVex.ObmeRix.ObmeRix.MCS;
            BelraVex.ObmeRix.ObmeRix.MCS = service;
            try
            {
                CommandManager.EnableCommands(enable: false);

                // Analysis commands are off while an analysis runs; the report window stays reachable.
                Assert.False(checkSolution.Enabled);
                Assert.True(showWindow.Enabled);

                CommandManager.EnableCommands(enable: true);
                Assert.True(checkSolution.Enabled);
            }
            finally
            {
                BelraVex.ObmeRix.ObmeRix.MCS = before;
            }
        }

        [Fact]
        public void PackageKnowsItsOwnLoadByTheGuidItIsRegisteredUnder()
        {
            // OnPackageLoaded sets up the report window only when the loaded package's guid is
            // GuidList.guidObmeRixPkg.
            Guid listed = (Guid)typeof(CommandManager).Assembly.GetType("BelraVex.ObmeRix.GuidList")
                .GetField("guidObmeRixPkg", BindingFlags.Public | BindingFlags.Static).GetValue(null);

            Assert.Equal(typeof(BelraVex.ObmeRix.ObmeRix).GUID, listed);
        }
    }
}
