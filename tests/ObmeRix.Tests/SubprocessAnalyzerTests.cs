using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The analyzer of another installed version (PVS_VERSION) runs as a subprocess in stdout mode: its
    /// start and warnings, as the runner's reporter writes them there, are read back by SubprocessAnalyzer.
    /// </summary>
    [Collection("Command line run")]
    public class SubprocessAnalyzerTests
    {
        [Fact]
        public void SubprocessStdoutIsReadAsTheRunnerWritesIt()
        {
            // Console output is captured only for the writing and restored in finally, so later
            // tests in the collection write to the real console.
            var stdout = Console.Out;
            var written = new StringWriter();
            try
            {
                Console.SetOut(written);
                var reporter = new ProgressReporter(false, true, true);
                reporter.OnAnalysisStarted(null, AnalysisStage.Analysis, 3);
                // A plain line between the start and the warning must yield neither a start event
                // nor an error.
                Console.WriteLine("Starting analysis.");
                reporter.WriteErrorInfoToStdout(new ErrorInfo { ErrorCode = "V3001", Message = "a == a", FileName = "A.cs", LineNumber = 4 });
            }
            finally
            {
                Console.SetOut(stdout);
            }

            var analyzer = new SubprocessAnalyzer(new Version(7, 30), "", null, null, CancellationToken.None, null, new string[0], "");
            var starts = new List<SubprocessAnalyzer.AnalysisStartedFromSubprocessEventArgs>();
            analyzer.FirstAnalysisProgressMessageRecievedFromSubprocess += (sender, e) => starts.Add(e);
            var errors = new List<ErrorInfo>();
            // The output is read one line at a time, as from the subprocess, with empty lines
            // dropped.
            foreach (var line in written.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                analyzer.ReadOutputLine(line, errors);

            // The file count of 3 passed to OnAnalysisStarted arrives both in the single start
            // event and in the task total.
            Assert.Equal(3, Assert.Single(starts).SourceFileCount);
            Assert.Equal(3, analyzer.CsharpTotalTasksFromObmeRixCmdExeSubprocess);
            var error = Assert.Single(errors);
            Assert.Equal("V3001", error.ErrorCode);
            Assert.Equal(4, error.LineNumber);
        }
    }
}
