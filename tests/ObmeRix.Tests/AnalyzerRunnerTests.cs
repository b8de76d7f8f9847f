using System;
using System.Collections.Generic;
using System.IO;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;
using LoggingSystem;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The C# analyzer command line's pieces that stand before the analysis: its usage text and
    /// its logging (--enableLogging, --loggingOptions) as AnalyzerRunner sets them up.
    /// </summary>
    public class AnalyzerRunnerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AnalyzerRunnerTests", Guid.NewGuid().ToString("N"));

        public AnalyzerRunnerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Logging is shut down here as well, so a test that fails midway does not leave it
            // initialised for the next test.
            LoggingSystemManager.Deinit();
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void UsageListsTheOptionsModesAndReturnCodesButNotTheInternalOptions()
        {
            var usage = new AnalyzerArguments().GetUsage();

            Assert.Contains("--target", usage);
            Assert.Contains("--msBuildProperties", usage);
            Assert.Contains("Some issues were found in the source code", usage);
            Assert.Contains("credentials", usage);
            Assert.Contains("suppression", usage);
            Assert.DoesNotContain("--pipe", usage);
            Assert.DoesNotContain("Internal use only", usage);
            Assert.DoesNotContain("--sonarqubedata", usage);
        }

        [Fact]
        public void LoggingWritesTheRunsEventsWithSensitiveValuesMaskedAndRefusesUnknownOptions()
        {
            // An unknown logging option is refused with an ArgumentException rather than being
            // ignored.
            Assert.Throws<ArgumentException>(() => LoggingSystemManager.Init(Path.Combine(_dir, "bad.rawlog.txt"), null, new[] { "no-such-option" }));

            var log = Path.Combine(_dir, "run.rawlog.txt");
            LoggingSystemManager.Init(log, null, new[] { "skip-sensitive" });
            using (var scoped = LoggingSystemManager.GetScoped())
            {
                // The masking transformer is added only when skip-sensitive was given.
                if (scoped.Options.SkipSensitive)
                    scoped.AddTransformer(new SensitiveInfoTransformer());
                scoped.Log(new LogEventBuilder<EnvironmentEvent>(() => new EnvironmentEvent
                {
                    variables = new Dictionary<string, string> { ["API_TOKEN"] = "s3cr3t-value" }
                }));
            }

            // Leaving the scope ends logging, and the file is read only after that point.
            Assert.False(LoggingSystemManager.Inited());
            var written = File.ReadAllText(log);
            Assert.Contains("\"environment\"", written);
            Assert.Contains("API_TOKEN", written);
            // The variable name is kept, but its value is masked.
            Assert.DoesNotContain("s3cr3t-value", written);
        }
    }
}
