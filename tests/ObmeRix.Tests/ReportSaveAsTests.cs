using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The report window's Save As for the formats it has PlogConverter write: the viewer runs the
    /// converter from the install folder and keeps its output under the name chosen in the dialog.
    /// </summary>
    [Collection("Standalone main window")]
    public class ReportSaveAsTests
    {
        /// <summary>
        /// Save As with the plain text, CSV and HTML types picked in the save dialog each writes the
        /// chosen file, holding every warning of the report.
        /// </summary>
        [Fact]
        public void SaveAsTextCsvAndHtmlWritesTheReportsWarnings()
        {
            // Saved in the temporary folder itself: Mono's file dialog opens in the last folder saved
            // to, and a later one does not close over a folder that is gone.
            string dir = Path.GetTempPath(), name = Path.GetRandomFileName();
            var types = new[] { ("Plain text log file", ".txt"), ("Excel CSV log file", ".csv"), ("HTML log file", ".html") };
            var saved = new List<bool>();
            bool displayCwe = false;
            // The install folder (registry InstallDir, kept from its first lookup) is the tests'
            // folder, where the build copies PlogConverter.exe.
            var installFolder = typeof(EnvironmentUtilsSpecific).GetField("_modulePath", BindingFlags.Static | BindingFlags.NonPublic);
            var installed = installFolder.GetValue(null);
            installFolder.SetValue(null, AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                var dialogs = ReportWindowTests.WithReport((form, control, grid, src) =>
                {
                    // The CWE ids shown: the converter gets -m just before the report.
                    displayCwe = BelraVex.ObmeRix.SettingsManager.Instance.Settings.DisplayCWE;
                    BelraVex.ObmeRix.SettingsManager.Instance.Settings.DisplayCWE = true;
                    foreach (var (type, extension) in types)
                    {
                        var answer = new Timer { Interval = 100 };
                        answer.Tick += (sender, e) =>
                        {
                            // Until the dialog is gone: a click before it is shown is not taken.
                            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.GetType().DeclaringType == typeof(CommonDialog));
                            if (dialog == null)
                                return;
                            // As a user: the file type, then the name, then Save.
                            var boxes = AllControls(dialog).OfType<ComboBox>().Where(b => b.GetType() == typeof(ComboBox)).ToList();
                            var typeBox = boxes.Single(b => b.Items.Cast<object>().Any(i => i.ToString().StartsWith(type)));
                            typeBox.SelectedIndex = typeBox.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith(type));
                            boxes.Single(b => b != typeBox).Text = Path.Combine(dir, name + extension);
                            ((Button)dialog.AcceptButton).PerformClick();
                        };
                        answer.Start();
                        saved.Add(control.SaveXMLLog(string.Empty));
                        answer.Dispose();
                    }
                });

                Assert.Empty(dialogs);
                Assert.Equal(new[] { true, true, true }, saved);
                foreach (var (type, extension) in types)
                {
                    string text = File.ReadAllText(Path.Combine(dir, name + extension));
                    Assert.All(new[] { "V501", "Identical sub-expressions.", "V547", "Expression is always true.", "V522", "Possible null dereference." },
                        warning => Assert.Contains(warning, text));
                }
            }
            finally
            {
                BelraVex.ObmeRix.SettingsManager.Instance.Settings.DisplayCWE = displayCwe;
                installFolder.SetValue(null, installed);
                foreach (var (type, extension) in types)
                    File.Delete(Path.Combine(dir, name + extension));
            }
        }

        /// <summary>
        /// Save HTML log (the folder dialog, which opens in the report's folder, answered with OK) has
        /// PlogConverter write the folder's index.html: the report's warnings, each linking to its line
        /// on the page of its source file, where that line stands marked with its code and message.
        /// </summary>
        [Fact]
        public void SaveHtmlLogWritesAnIndexLinkingToTheWarnedLines()
        {
            bool saved = false;
            string index = null, page = null;
            var installFolder = typeof(EnvironmentUtilsSpecific).GetField("_modulePath", BindingFlags.Static | BindingFlags.NonPublic);
            var installed = installFolder.GetValue(null);
            installFolder.SetValue(null, AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                var dialogs = ReportWindowTests.WithReport((form, control, grid, src) =>
                {
                    var answer = new Timer { Interval = 100 };
                    answer.Tick += (sender, e) =>
                    {
                        var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.GetType().DeclaringType == typeof(CommonDialog));
                        ((Button)dialog?.AcceptButton)?.PerformClick();
                    };
                    answer.Start();
                    saved = control.SaveXMLLog(string.Empty, BelraVex.ObmeRix.ProcessingEngine.SaveDialogType.Directory);
                    answer.Dispose();
                    string dir = Path.GetDirectoryName(src);
                    index = File.ReadAllText(Path.Combine(dir, "index.html"));
                    var link = System.Text.RegularExpressions.Regex.Match(index, "<a href=\"(sources/[^\"#]+)#L20\">");
                    page = File.ReadAllText(Path.Combine(dir, link.Groups[1].Value));
                });

                Assert.Empty(dialogs);
                Assert.True(saved);
                Assert.All(new[] { "V501", "Identical sub-expressions.", "V547", "Expression is always true.", "V522", "Possible null dereference." },
                    warning => Assert.Contains(warning, index));
                Assert.Contains("<a id=\"L20\"></a>20  int x20 = 20;\n<b>    V547: Expression is always true.</b>", page.Replace("\r", ""));
            }
            finally
            {
                installFolder.SetValue(null, installed);
            }
        }

        static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => AllControls(c).Prepend(c));
    }
}
