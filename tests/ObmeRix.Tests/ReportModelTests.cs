using System.IO;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using Xunit;

namespace ObmeRix.Tests
{
    public class ReportModelTests
    {
        [Fact]
        public void JsonReportWrittenWithWarningsIsReadBackEqual()
        {
            // The project string "App%Tests" must come back the same from GetProjectsString.
            var warning = new ErrorInfo("Possible SQL injection.", "/src/db.cs", "App%Tests")
            {
                ErrorCode = "V5608",
                LineNumber = 7,
                Level = 2,
                CweId = 89,
                SastId = "OWASP-5.3.4",
                FalseAlarmMark = true,
                FavIcon = true,
                CodePrev = 11,
                CodeCurrent = 12,
                CodeNext = 13,
            };
            warning.Positions.Add(new SourceFilePosition("/src/db.cs", 7));
            warning.Positions.Add(new SourceFilePosition("/src/query.cs", 30));

            // As the report writers do: the warnings added to a report, serialized, read back.
            var written = new JsonEvbenorReport();
            // Only the warnings are added; the report's version comes from the writer.
            written.AddRange(new[] { warning });
            var text = new StringWriter();
            written.Serialize(text);

            var read = JsonEvbenorReport.Deserialize(new StringReader(text.ToString()));
            var back = read.Warnings.Select(read.WarningToErrorInfo).Single();

            // A written report carries the current JSON report version.
            Assert.Equal(JsonEvbenorReport.CurrentJsonReportVersion, read.Version);
            // Level, CweId and the code hashes are uint, so the expected values are uint literals.
            // A boxed int 2 does not equal 2u. AnalyzerType is not set on the warning and comes
            // back as OWASP for V5608.
            Assert.Equal(
                new object[] { "V5608", AnalyzerType.OWASP, "Possible SQL injection.", "/src/db.cs", 7, 2u, 89u, "OWASP-5.3.4", true, true, 11u, 12u, 13u, "App%Tests" },
                new object[] { back.ErrorCode, back.AnalyzerType, back.Message, back.FileName, back.LineNumber, back.Level, back.CweId, back.SastId, back.FalseAlarmMark, back.FavIcon, back.CodePrev, back.CodeCurrent, back.CodeNext, back.GetProjectsString() });
            // Both positions come back in their order, including the one in another file.
            Assert.Equal(new[] { "/src/db.cs:7", "/src/query.cs:30" }, back.Positions.Select(p => p.FilePath + ":" + p.LineNumber));
        }
    }
}
