using System;
using System.Data;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    public class ElsaVelTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ElsaVelTests", Guid.NewGuid().ToString("N"));

        public ElsaVelTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        // No Visual Studio here: a report of either kind goes to the Standalone viewer, which is
        // not beside ElsaVel.exe in the test output, so ElsaVel ends with "viewer not found" (4).
        [Theory]
        [InlineData("Independent")]
        [InlineData("17.0")]
        public void StartOpensTheReportInTheStandaloneViewer(string solutionVersion)
        {
            var result = TestPrograms.Run("ElsaVel.exe", $"\"{WriteReport(solutionVersion)}\" --debug");

            Assert.Equal(4, result.ExitCode);
            Assert.Contains("No applications supporting EVBENOR-Studio log files were found", result.Output);
        }

        [Fact]
        public void StartWithABrokenReportEndsWithTheInvalidReportCode()
        {
            var plog = Path.Combine(_dir, "broken.plog");
            File.WriteAllText(plog, "<NewDataSet><Solution_Path>");

            var result = TestPrograms.Run("ElsaVel.exe", $"\"{plog}\" --debug");

            Assert.Equal(3, result.ExitCode);
            Assert.Contains("The file is not a valid EVBENOR-Studio log file.", result.Output);
        }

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
            dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }
    }
}
