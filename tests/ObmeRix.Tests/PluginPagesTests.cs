using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows.Forms;
using BelraVex.ObmeRix;
using Microsoft.VisualStudio.Shell;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The plug-in's option pages and command table, which run without Visual Studio's shell.
    /// A DialogPage's constructor asks the shell's task context (ThreadHelper, which needs WPF) and
    /// cannot run under Mono, so the pages are made here without their constructor: their settings
    /// logic is in their properties and OnApply, as the Tools > Options dialog calls them. The pages
    /// that host WPF controls (detectable errors, keyword filtering, files to skip) name WPF types in
    /// their members, so Mono does not load them at all; the property-grid pages are tested.
    /// </summary>
    [Collection("Plugin host")]
    public class PluginPagesTests
    {
        private static T PageWithoutShell<T>() where T : DialogPage
        {
            var page = (T)FormatterServices.GetUninitializedObject(typeof(T));
            // Its Dispose locks a field that only the constructor sets.
            GC.SuppressFinalize(page);
            return page;
        }

        private static void Apply(DialogPage page)
        {
            MethodInfo onApply = page.GetType().GetMethod("OnApply", BindingFlags.NonPublic | BindingFlags.Instance);
            onApply.Invoke(page, new[] { Activator.CreateInstance(onApply.GetParameters()[0].ParameterType, true) });
        }

        [Fact]
        public void OptionPageSettingsReachSettingsXmlAndComeBack()
        {
            string path = SettingsManager.Instance.FileName;
            byte[] saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            ApplicationSettings before = SettingsManager.Instance.Settings;
            try
            {
                var page = PageWithoutShell<OptionsPageSpecific>();
                bool noNoise = !page.NoNoise, falseAlarms = !page.DisplayFalseAlarms;
                page.NoNoise = noNoise;
                page.DisplayFalseAlarms = falseAlarms;

                // OK/Apply in the options dialog writes Settings.xml through SettingsManager.
                Apply(page);
                SettingsManager.Instance.Settings = new ApplicationSettings();
                SettingsManager.Instance.Load();

                var reread = PageWithoutShell<OptionsPageSpecific>();
                Assert.Equal(noNoise, reread.NoNoise);
                Assert.Equal(falseAlarms, reread.DisplayFalseAlarms);
            }
            finally
            {
                if (saved != null)
                    File.WriteAllBytes(path, saved);
                SettingsManager.Instance.Settings = before;
            }
        }

        /// <summary>
        /// The source tree root's browse button on a root not set yet (null): the folder dialog
        /// opens, and OK hands back the chosen folder with its separator.
        /// </summary>
        [Fact]
        public void FolderEditorBrowsesForAFolderNotSetYet()
        {
            object chosen;
            using (var answer = new Timer { Interval = 100 })
            using (var editor = new EVBENORFolderEditor())
            {
                answer.Tick += (s, e) =>
                {
                    var dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.GetType().DeclaringType == typeof(CommonDialog));
                    ((Button)dialog?.AcceptButton)?.PerformClick();
                };
                answer.Start();
                chosen = editor.EditValue(null, null, null);
            }

            Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), Assert.IsType<string>(chosen));
            Assert.True(Directory.Exists((string)chosen));
        }

        [Fact]
        public void IntermodularAnalysisIsRefusedWhileIncrementalAnalysisIsOn()
        {
            ApplicationSettings before = SettingsManager.Instance.Settings;
            bool wasCommandLine = ProcessingEngine.Instance.RunFromCommandLine;
            // The refusal's warning goes to the log, not to a modal box.
            ProcessingEngine.Instance.RunFromCommandLine = true;
            try
            {
                SettingsManager.Instance.Settings = new ApplicationSettings { IncrementalAnalysis = true };
                var page = PageWithoutShell<OptionsPageSpecific>();

                page.IntermodularAnalysisCpp = true;
                Assert.False(page.IntermodularAnalysisCpp);

                SettingsManager.Instance.Settings.IncrementalAnalysis = false;
                page.IntermodularAnalysisCpp = true;
                Assert.True(page.IntermodularAnalysisCpp);
            }
            finally
            {
                SettingsManager.Instance.Settings = before;
                ProcessingEngine.Instance.RunFromCommandLine = wasCommandLine;
            }
        }

        [Fact]
        public void CommandManagerSwitchesTheCommandsOfItsTableOnly()
        {
            Guid commandSet = GuidList.guidObmeRixCmdSet;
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
            Assert.Equal(typeof(BelraVex.ObmeRix.ObmeRix).GUID, GuidList.guidObmeRixPkg);
        }

        [Fact]
        public void PackageResourcesHoldEveryIdThePackageReads()
        {
            // The attributes are read as data: constructing ProvideOptionPage loads the page types,
            // which Mono cannot lay out (they derive from Visual Studio's DialogPage).
            Type package = typeof(BelraVex.ObmeRix.ObmeRix);
            var attributes = package.GetCustomAttributesData();
            CustomAttributeData product = attributes.Single(a => a.AttributeType == typeof(InstalledProductRegistrationAttribute));
            Assert.True((bool)attributes.Single(a => a.AttributeType == typeof(PackageRegistrationAttribute))
                .NamedArguments.Single(a => a.MemberName == "UseManagedResourcesOnly").TypedValue.Value);
            var ids = new[] { "102", "110" }
                .Concat(product.ConstructorArguments.Take(2).Select(a => ((string)a.Value).TrimStart('#')))
                .Concat(attributes.Where(a => a.AttributeType == typeof(ProvideOptionPageAttribute))
                    .SelectMany(a => new[] { a.ConstructorArguments[3].Value.ToString(), a.ConstructorArguments[4].Value.ToString() }))
                .ToList();
            Assert.Equal(18, ids.Count);
            var resources = new ResourceManager("VSPackage", package.Assembly);
            foreach (string id in ids)
                Assert.False(string.IsNullOrEmpty(resources.GetString(id)), id);
            object icon = product.NamedArguments.Single(a => a.MemberName == "IconResourceID").TypedValue.Value;
            Assert.IsType<System.Drawing.Icon>(resources.GetObject(icon.ToString()));
        }
    }
}
