using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.Suppression;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using Moq;
using Xunit;

namespace ObmeRix.Tests
{
    public class ReportModelPlogTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "reportmodel-" + Path.GetRandomFileName());
        /// <summary>
        /// The owner the controllers are made with, disposed with the test.
        /// </summary>
        private readonly Control _owner = new Control();

        public ReportModelPlogTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            _owner.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The code hashes are set apart by the hash. For 1001, prev is 1002, current 1001 and next
        /// 1003, so swapped fields show in the comparison.
        /// </summary>
        private static ErrorInfo Warning(string code, string message, string file, int line, uint hash, string project)
        {
            var warning = new ErrorInfo(message, file, project)
            {
                ErrorCode = code,
                LineNumber = line,
                Level = 1,
                AnalyzerType = AnalyzerTypeUtils.GetAnalyzerType(code),
                CodePrev = hash + 1,
                CodeCurrent = hash,
                CodeNext = hash + 2,
            };
            warning.Positions.Add(new SourceFilePosition(file, line));
            return warning;
        }

        private static List<ErrorInfo> Warnings() => new List<ErrorInfo>
        {
            Warning("V3080", "Possible null dereference of 'a'.", "/src/main.cs", 12, 1001, "App"),
            Warning("V501", "Identical sub-expressions to the left and to the right of '&&'.", "/src/util.cpp", 40, 2002, "Lib%Tests"),
            Warning("V5608", "Possible SQL injection.", "/src/db.cs", 7, 3003, "App"),
        };

        // The report as the project's DataSet writes it (the schema of DataTableUtils with its
        // metadata row), the form in which the viewer opens a report.
        private string WriteReportWithDataSet(IEnumerable<ErrorInfo> warnings)
        {
            string path = Path.Combine(_dir, "written.plog");
            using (var messages = new DataTable())
            using (var meta = new DataTable())
            using (var dataSet = new DataSet())
            {
                messages.CreateEVBENORDataTable(meta, messages.DefaultView);
                foreach (var warning in warnings)
                    messages.AppendErrorInfoToDataTable(warning);
                var row = meta.NewRow();
                row[DataTableUtils.ReportHeaderSolutionPath] = "app.sln";
                row[DataTableUtils.ReportHeaderSolutionVersion] = "17.0";
                row[DataTableUtils.ReportHeaderPlogVersion] = DataTableUtils.CurrentPlogVersion;
                row[DataTableUtils.ReportHeaderModificationDate] = DateTime.UtcNow;
                meta.Rows.Add(row);
                dataSet.Tables.Add(meta);
                dataSet.Tables.Add(messages);
                dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
                dataSet.Tables.Clear();
            }
            return path;
        }

        // A controller with its view disconnected, as the report window leaves it before it reads
        // or fills the report.
        private PlogController NewController()
        {
            var controller = new PlogController(_owner, null);
            // The view is disconnected before the controller reads or fills the report.
            controller.ResetTableBinding();
            return controller;
        }

        private PlogController Read(string path)
        {
            var controller = NewController();
            // On failure the reader's message is the assertion's text.
            Assert.True(controller.ReadPlog(path, out string error, out _, out _), error);
            return controller;
        }

        private static void AssertSameWarnings(IEnumerable<ErrorInfo> expected, IEnumerable<ErrorInfo> actual)
        {
            // Every field a save must keep is put in one line per warning, including projects and
            // all positions.
            string Describe(ErrorInfo e) => string.Join("|", e.ErrorCode, e.Message, e.FileName, e.LineNumber, e.Level,
                e.AnalyzerType, e.CodePrev, e.CodeCurrent, e.CodeNext, e.FalseAlarmMark, e.FavIcon, e.CweId, e.SastId,
                e.GetProjectsString(), string.Join(";", e.Positions.Select(p => p.FilePath + ":" + p.LineNumber)));

            // Compared sorted, so order does not matter but a duplicate or a lost warning does.
            Assert.Equal(expected.Select(Describe).OrderBy(s => s), actual.Select(Describe).OrderBy(s => s));
        }

        [Fact]
        public void SavedReportIsReadBackEqualAsPlogAndAsJson()
        {
            var warnings = Warnings();
            // Non-default values on different warnings check each field's round trip.
            warnings[0].FalseAlarmMark = true;
            warnings[0].CweId = 476;
            warnings[2].SastId = "OWASP-5.3.4";
            warnings[2].FavIcon = true;
            warnings[1].Positions.Add(new SourceFilePosition("/src/util.h", 3));

            // Open a report, then save it both ways, as the report window's "save" does.
            using (var opened = Read(WriteReportWithDataSet(warnings)))
            {
                AssertSameWarnings(warnings, opened.GetMessages(false));

                string plog = Path.Combine(_dir, "saved.plog");
                string json = Path.Combine(_dir, "saved.json");
                opened.WritePlog(plog, WriteMode.Full, "app.sln", "17.0");
                // The same report is saved as JSON when savingJson is set. Both files must read
                // back to the same warnings.
                opened.WritePlog(json, WriteMode.Full, "app.sln", "17.0", savingJson: true);

                using (var fromPlog = Read(plog))
                    AssertSameWarnings(warnings, fromPlog.GetMessages(false));
                using (var fromJson = Read(json))
                    AssertSameWarnings(warnings, fromJson.GetMessages(false));
            }
        }

        [Fact]
        public void AFailedSaveLeavesTheReportSavable()
        {
            var warnings = Warnings();
            using (var report = Read(WriteReportWithDataSet(warnings)))
            {
                // The target's folder does not exist, so the save fails.
                string unwritable = Path.Combine(_dir, "missing", "saved.plog");
                // Any exception will do; what counts is that the next save still works.
                Assert.ThrowsAny<Exception>(() => report.WritePlog(unwritable, WriteMode.Full, "app.sln", "17.0"));

                string plog = Path.Combine(_dir, "saved.plog");
                report.WritePlog(plog, WriteMode.Full, "app.sln", "17.0");
                using (var saved = Read(plog))
                    AssertSameWarnings(warnings, saved.GetMessages(false));
            }
        }

        [Fact]
        public void SavingWithRetiredKeepsShownRetiredMessagesInTheList()
        {
            var warnings = Warnings();
            warnings[0].IsRetired = true;
            using (var report = Read(WriteReportWithDataSet(warnings)))
            {
                // The retired messages are shown in the list, not kept apart.
                report.MoveAllRetiredRows(false);
                report.WritePlog(Path.Combine(_dir, "saved.plog"), WriteMode.FullWithRetired, "app.sln", "17.0");

                Assert.False(report.RetiredMessagesAreSeparated);
                // All three warnings, the retired one included, stay listed after saving with
                // retired.
                Assert.Equal(3, report.GetMessages(false).Count);
            }
        }

        [Theory]
        [InlineData("notareport.plog", "this is not XML")]
        [InlineData("noversion.plog", "<NewDataSet><Solution_Path><SolutionPath>a.sln</SolutionPath></Solution_Path></NewDataSet>")]
        [InlineData("newer.plog", "<NewDataSet><Solution_Path><SolutionPath>a.sln</SolutionPath><PlogVersion>10</PlogVersion></Solution_Path></NewDataSet>")]
        [InlineData("notareport.json", "{ \"version\": 2, \"something\": [] }")]
        [InlineData("newer.json", "{ \"version\": 5, \"warnings\": [] }")]
        [InlineData("garbage.json", "not json at all")]
        [InlineData("empty.json", "")]
        public void FileThatIsNotAReportIsRefused(string name, string content)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, content);

            using (var controller = NewController())
            {
                Assert.False(controller.ReadPlog(path, out string error, out _, out _));
                Assert.False(string.IsNullOrEmpty(error));
                Assert.Equal(0, controller.NumberOfRows);
            }
        }

        [Theory]
        [InlineData(".suppress")]
        [InlineData(".suppress.json")]
        public void SuppressedWarningsAreHiddenAndNoOthers(string extension)
        {
            var warnings = Warnings();
            string suppressFile = Path.Combine(_dir, "App" + extension);
            // The host the report window runs in (it says whether suppress files are sorted), when
            // no host (the Standalone viewer's) is registered yet.
            ProcessingEngine.PluginInstance ??= Mock.Of<IObmeRixPlugin>(host => host.GetIsDisableSuppressFileSorting() == false);

            // Suppress two warnings into the project's suppress file, as the report window does.
            using (var messageBase = new SynchronousEVBENORMessageBase())
            {
                // True means the warning was added to the project's suppress file.
                Assert.True(messageBase.AddMessage(suppressFile, warnings[0], "App", false));
                Assert.True(messageBase.AddMessage(suppressFile, warnings[2], "App", false));
                // SaveAllProjects returns the files it wrote, which must include this one.
                Assert.Contains(suppressFile, messageBase.SaveAllProjects());
            }
            Assert.True(File.Exists(suppressFile));

            // Read back by a fresh base, the report marks the suppressed ones as retired while it
            // loads them, and only the others stay in the list.
            using (var messageBase = new SynchronousEVBENORMessageBase())
            using (var report = NewController())
            {
                // The check uses a fresh base, so the matches come only from the written file.
                foreach (var warning in warnings)
                {
                    if (messageBase.ContainsMessage(suppressFile, warning, "App", true))
                        warning.IsRetired = true;
                }
                report.AppendFullTable(new Queue<ErrorInfo>(warnings), out ErrorInfo incorrect);
                // A null out value means every warning was taken into the table.
                Assert.Null(incorrect);

                // Retired warnings leave the list and are returned only as suppressed.
                Assert.Equal(new[] { "V501" }, report.GetMessages(false).Select(w => w.ErrorCode));
                Assert.Equal(new[] { "V3080", "V5608" }, report.GetSuppressedMessages().Select(w => w.ErrorCode).OrderBy(c => c));
            }
        }
    }
}
