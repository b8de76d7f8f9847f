/*
 * Checks the shared report, settings and cache types by round trips. A warning is written through
 * ErrorInfo into the report's DataTables, saved as a .plog with its schema, read back into fresh
 * tables built by the same schema call, then turned into ErrorInfo again. Settings are saved,
 * loaded, upgraded and passed to LicenseInfo. ProjectEvaluationCache is driven through the static
 * ProcessingEngine.PluginInstance, which the third test replaces and puts back, so it shares
 * static state with any other code that reads that instance.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using Moq;
using Xunit;

namespace ObmeRix.Tests
{
    public class CommonTypesTests
    {
        [Fact]
        public void WrittenReportIsReadBackIntoTheSchemaAndIntoErrorInfo()
        {
            // The file name keeps the "|?|" relative-root marker, the form TransformPathToRelative
            // gives below, and the "%" in "App%Lib" joins two project names, which come back as
            // "App" and "Lib".
            var written = new ErrorInfo("Possible null dereference.", @"|?|\src\main.cs", "App%Lib")
            {
                ErrorCode = "V3080",
                LineNumber = 12,
                Level = 1,
                CweId = 476,
                SastId = "OWASP-5.1.1",
                AnalyzerType = AnalyzerType.General,
                CodeCurrent = ErrorInfo.GetHashCodeEVBENOR("var x = a.b;"),
                FalseAlarmMark = true,
            };
            written.Positions.Add(new SourceFilePosition(@"|?|\src\main.cs", 12));
            written.Positions.Add(new SourceFilePosition(@"|?|\src\util.cs", 40));

            string plog = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".plog");
            try
            {
                using (var messages = new DataTable())
                using (var meta = new DataTable())
                using (var dataSet = new DataSet())
                {
                    // Both tables get their columns here, and the same call builds the empty
                    // tables for the read back below, so their columns match.
                    DataTableUtils.CreateEVBENORDataTable(messages, meta, messages.DefaultView);
                    // A true result means a new row was added.
                    Assert.True(DataTableUtils.AppendErrorInfoToDataTable(messages, written));
                    // The same warning again only adds its project to the row.
                    Assert.False(DataTableUtils.AppendErrorInfoToDataTable(messages, new ErrorInfo(written.Message, written.FileName, "Tests") { ErrorCode = "V3080", LineNumber = 12 }));
                    var metaRow = meta.NewRow();
                    metaRow[DataTableUtils.ReportHeaderSolutionPath] = "app.sln";
                    metaRow[DataTableUtils.ReportHeaderPlogVersion] = DataTableUtils.CurrentPlogVersion;
                    meta.Rows.Add(metaRow);
                    dataSet.Tables.Add(meta);
                    dataSet.Tables.Add(messages);
                    // WriteSchema puts the schema in the file with the data.
                    dataSet.WriteXml(plog, XmlWriteMode.WriteSchema);
                    dataSet.Tables.Clear();
                }

                // Read as the report window reads a report: into tables that already have the schema.
                using (var messages = new DataTable())
                using (var meta = new DataTable())
                using (var dataSet = new DataSet())
                {
                    DataTableUtils.CreateEVBENORDataTable(messages, meta, messages.DefaultView);
                    dataSet.Tables.Add(meta);
                    dataSet.Tables.Add(messages);
                    // IgnoreSchema skips the file's inline schema and loads the rows into the
                    // columns the tables already have.
                    dataSet.ReadXml(plog, XmlReadMode.IgnoreSchema);

                    Assert.Equal("app.sln", meta.Rows[0][DataTableUtils.ReportHeaderSolutionPath]);
                    var row = messages.Rows.Cast<DataRow>().Single();
                    // The short file name is the last part of "|?|\src\main.cs" after the
                    // backslashes, "main.cs".
                    Assert.Equal("main.cs", row[(int)ColumnIndex.ShortFile]);
                    // CweId 476 is shown as the text "CWE-476".
                    Assert.Equal("CWE-476", row[(int)ColumnIndex.CWECode]);
                    // The key built from the written ErrorInfo finds the row read back, so the
                    // key's fields survive the round trip.
                    Assert.Same(row, messages.Rows.Find(DataTableUtils.GetPrimaryKey(written)));

                    var read = DataTableUtils.TransformTableToList(messages).Single();
                    Assert.Equal(written.ErrorCode, read.ErrorCode);
                    Assert.Equal(written.Message, read.Message);
                    Assert.Equal(written.FileName, read.FileName);
                    Assert.Equal(12, read.LineNumber);
                    Assert.Equal(1u, read.Level);
                    Assert.Equal(476u, read.CweId);
                    Assert.Equal("OWASP-5.1.1", read.SastId);
                    Assert.Equal(AnalyzerType.General, read.AnalyzerType);
                    Assert.Equal(written.CodeCurrent, read.CodeCurrent);
                    Assert.True(read.FalseAlarmMark);
                    // The second append, from project "Tests", added its name to the first row's
                    // names.
                    Assert.Equal(new[] { "App", "Lib", "Tests" }, read.ProjectNames);
                    Assert.Equal(written.Positions, read.Positions);
                    // The only row has FalseAlarmMark set, so excluding false alarms leaves
                    // nothing.
                    Assert.Empty(DataTableUtils.TransformTableToList(messages, excludeFalseAlarms: true));
                }
            }
            finally
            {
                File.Delete(plog);
            }
        }

        [Fact]
        public void SavedSettingsAreLoadedBackUpgradedAndWithoutLicence()
        {
            // The random folder does not exist before SaveSettings, and the finally deletes it
            // with the file.
            string settingsPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Settings.xml");
            try
            {
                // Version "4.0" is older than the current one, so loading upgrades it.
                var saved = new ApplicationSettings { SourceTreeRoot = "/src/app/", NoNoise = true, Version = "4.0" };
                saved.FileMasks = new[] { "*.g.cs" };
                SettingsUtils.SaveSettings(settingsPath, saved);

                ApplicationSettings loaded = null;
                // Loading replaces the null reference with the settings read from the file.
                SettingsUtils.LoadSettings(settingsPath, ref loaded);

                Assert.Equal("/src/app/", loaded.SourceTreeRoot);
                Assert.True(loaded.NoNoise);
                Assert.Contains("*.g.cs", loaded.FileMasks);
                // Loading upgrades old settings to the current version.
                Assert.Equal(EnvironmentUtils.GetShortCurrentVersion().ToString(), loaded.Version);
                Assert.Same(loaded, SettingsUtils.GetLastLoadedSettings());
                // With root "/src/app/", the path "/src/app/main.cs" becomes "|?|/main.cs" on a
                // system whose separator is "/".
                Assert.Equal("|?|" + Path.DirectorySeparatorChar + "main.cs", loaded.TransformPathToRelative("/src/app" + Path.DirectorySeparatorChar + "main.cs"));
                // An empty source tree root stays unset through the upgrade.
                var unset = new ApplicationSettings { SourceTreeRoot = "", Version = "4.0" };
                unset.Upgrade(EnvironmentUtils.GetShortCurrentVersion());
                Assert.Equal("", unset.SourceTreeRoot);

                // Without a user name and serial number there is no licence to ask the core about.
                var license = new LicenseInfo();
                // The loaded settings carry no user name or serial number, so the state stays
                // Unknown.
                license.Reload(loaded, null, null, false);
                Assert.Equal(LicenseInfo.RegistrationStates.Unknown, license.RegistrationState);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(settingsPath), true);
            }
        }

        /// <summary>
        /// A solution evaluation that throws (here the host, asked for the active solution) is not
        /// kept once another solution is set: the next read evaluates again.
        /// </summary>
        [Fact]
        public void FailedSolutionEvaluationIsDroppedWhenAnotherSolutionIsSet()
        {
            // PluginInstance is static, so the finally restores it for later tests.
            IObmeRixPlugin before = ProcessingEngine.PluginInstance;
            var host = new Mock<IObmeRixPlugin>();
            string platform, configuration;
            // Every call for the active configuration throws until the mock is reset.
            host.Setup(h => h.GetActiveConfigurationAndPlatform(out platform, out configuration)).Throws(new InvalidOperationException("No solution yet."));
            ProcessingEngine.PluginInstance = host.Object;
            try
            {
                // Setting the solution does not evaluate it, and the failure only shows on the
                // first read below.
                ProjectEvaluationCache.SetSolutionAndConfiguration(null, null, null);
                Assert.Throws<InvalidOperationException>(() => ProjectEvaluationCache.GetSolutionSuppressPaths());

                // The host answers now, with no solution file: there is nothing to evaluate.
                host.Reset();
                // After Reset the mock no longer throws, and setting the solution again makes the
                // next read evaluate anew instead of rethrowing.
                ProjectEvaluationCache.SetSolutionAndConfiguration(null, null, null);
                Assert.Empty(ProjectEvaluationCache.GetSolutionSuppressPaths());
            }
            finally
            {
                // Clears the cache state this test left, so it does not carry over to other tests.
                ProjectEvaluationCache.SetSolutionAndConfiguration(null, null, null);
                // When no plugin was set before, the mock stays in place rather than null.
                ProcessingEngine.PluginInstance = before ?? host.Object;
            }
        }
    }
}
