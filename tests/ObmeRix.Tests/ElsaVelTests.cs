using System;
using System.Data;
using System.IO;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    // ElsaVel runs with a registry of its own (MONO_REGISTRY_PATH): the install folder it looks
    // for the Standalone viewer in is the one the test writes there, or none.
    public class ElsaVelTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under ElsaVelTests. The registry and the install
        /// folder live there, so runs do not see each other's viewer.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ElsaVelTests", Guid.NewGuid().ToString("N"));
        private readonly string _registry;

        public ElsaVelTests()
        {
            _registry = Path.Combine(_dir, "registry");
            Directory.CreateDirectory(_registry);
        }

        public void Dispose()
        {
            // Only IO and access errors are ignored, so a folder that cannot be removed does not
            // replace the test's own result.
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        // No Visual Studio here: a report of either kind is opened in the Standalone viewer.
        [Theory]
        [InlineData("Independent")]
        [InlineData("17.0")]
        public void StartOpensTheReportInTheStandaloneViewer(string solutionVersion)
        {
            var installDir = Path.Combine(_dir, "install");
            Directory.CreateDirectory(installDir);
            // The viewer: a script that writes down what it was asked to open.
            var opened = Path.Combine(installDir, "opened.txt");
            // The viewer is a /bin/sh script named like the executable. It records its arguments
            // in opened.txt.
            File.WriteAllText(Path.Combine(installDir, "Standalone.exe"), $"#!/bin/sh\necho \"$@\" > '{opened}'\n");
            // Without the execute bit the script cannot be started as the viewer.
            Assert.Equal(0, TestPrograms.Run("chmod", "+x Standalone.exe", installDir, viaMono: false).ExitCode);
            // This is the Mono registry's file layout for the LocalMachine\software\evbenor-studio
            // key. Its InstallDir value is the folder searched for Standalone.exe.
            var values = Path.Combine(_registry, "LocalMachine", "software", "evbenor-studio", "values.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(values));
            File.WriteAllText(values, $"<values>\n<value name=\"InstallDir\"\ntype=\"string\">{installDir}</value>\n</values>\n");
            var report = WriteReport(solutionVersion);

            // The registry path is passed so the program reads only the key written above.
            var result = TestPrograms.Run("ElsaVel.exe", $"\"{report}\" --debug", monoRegistryPath: _registry);

            Assert.Equal(0, result.ExitCode);
            Assert.Contains("PID=", result.Output);
            // The viewer runs on its own after the program exits. The loop waits up to 100 × 100
            // ms = 10 s for its file.
            for (var i = 0; i < 100 && !File.Exists(opened); i++)
                Thread.Sleep(100);
            // Trim drops the newline echo adds.
            Assert.Equal(report, File.ReadAllText(opened).Trim());
        }

        [Fact]
        public void StartWithoutTheViewerEndsWithViewerNotFound()
        {
            var result = TestPrograms.Run("ElsaVel.exe", $"\"{WriteReport("Independent")}\" --debug", monoRegistryPath: _registry);

            // Exit code 4 means no viewer was found, because this test writes no InstallDir value.
            Assert.Equal(4, result.ExitCode);
            Assert.Contains("No applications supporting EVBENOR-Studio log files were found", result.Output);
        }

        [Fact]
        public void StartWithABrokenReportEndsWithTheInvalidReportCode()
        {
            var plog = Path.Combine(_dir, "broken.plog");
            // This is truncated XML, so the report cannot be read at all; it ends with exit code
            // 3.
            File.WriteAllText(plog, "<NewDataSet><Solution_Path>");

            var result = TestPrograms.Run("ElsaVel.exe", $"\"{plog}\" --debug", monoRegistryPath: _registry);

            Assert.Equal(3, result.ExitCode);
            Assert.Contains("The file is not a valid EVBENOR-Studio log file.", result.Output);
        }

        /// <summary>
        /// Writes a one-warning report with the given solution version, in the schema
        /// DataTableUtils defines.
        /// </summary>
        private string WriteReport(string solutionVersion)
        {
            var dataSet = new DataSet();
            var errorTable = new DataTable();
            var metaTable = new DataTable();
            DataTableUtils.CreateEVBENORDataTable(errorTable, metaTable, errorTable.DefaultView);
            dataSet.Tables.Add(metaTable);
            dataSet.Tables.Add(errorTable);
            var meta = metaTable.NewRow();
            meta[DataTableUtils.ReportHeaderSolutionPath] = Path.Combine(_dir, "Solution.sln");
            meta[DataTableUtils.ReportHeaderSolutionVersion] = solutionVersion;
            metaTable.Rows.Add(meta);
            DataTableUtils.AppendErrorInfoToDataTable(errorTable, new ErrorInfo("A warning", Path.Combine(_dir, "a.cs"), "Project") { ErrorCode = "V501", LineNumber = 1 });

            var path = Path.Combine(_dir, "report.plog");
            // The schema is written with the data so the reader gets the column types back.
            dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }
    }
}
