using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// Both command line test classes share static state (the console, the suppress-file base and
    /// the rules configs). This collection therefore never runs in parallel with other tests.
    /// </summary>
    [CollectionDefinition("Command line run", DisableParallelization = true)]
    public class CommandLineRunCollection { }

    /// <summary>
    /// The command line's analysis behind the licence check, as AnalyzerRunner joins it: each source
    /// of a project is a CSharpAnalysisUnit (with every rule of the library) of its project box,
    /// run by DotNetAnalyzer; the progress reporter hands each unit's warnings to the runner's
    /// handler, which marks them against the project's suppress files and queues them to the
    /// report; the report writer (Plog.Create by the output's extension) writes them.
    /// </summary>
    /// <remarks>
    /// Run apart from the other tests: the rules configs (the global one is read once per process)
    /// and the run's suppress-file base are static, and DotNetAnalyzer runs on every processor.
    /// </remarks>
    [Collection("Command line run")]
    public class AnalyzerCommandLineReportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AnalyzerCommandLineReportTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is a field so that a test can replace the options before calling Analyze.
        /// </summary>
        private AnalyzerOptions _options = new AnalyzerOptions();

        public AnalyzerCommandLineReportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // A temp folder that cannot be deleted does not fail the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// The a == a comparison is expected to give V3001.
        /// </summary>
        private const string IdenticalOperands = @"
class A
{
    int M(int a)
    {
        if (a == a)
            return 1;
        return 0;
    }
}";

        /// <summary>
        /// The first assignment to x is overwritten before use, which is expected to give V3008.
        /// </summary>
        private const string OverwrittenAssignment = @"
class B
{
    int M(int a, int b)
    {
        int x;
        x = a;
        x = b;
        return x;
    }
}";

        /// <summary>
        /// The switch has no case for Blue, which is expected to give V3002.
        /// </summary>
        private const string MissingEnumCase = @"
enum Color { Red, Green, Blue }

class S
{
    int M(Color color)
    {
        int x = 0;
        switch (color)
        {
            case Color.Red: x++; break;
            case Color.Green: x--; break;
        }
        return x;
    }
}";

        /// <summary>
        /// This source is expected to give no warning at all.
        /// </summary>
        private const string Clean = @"
class Clean
{
    int Sum(int a, int b)
    {
        int s = a + b;
        for (int i = 0; i < 10; i++)
            s += i;
        return s;
    }
}";

        private string Analyze(string reportName, bool suppressAll, params (string Name, string Source)[] sources) =>
            Analyze(reportName, suppressAll, null, sources);

        private string Analyze(string reportName, bool suppressAll, LoggerToFile logPerformance, params (string Name, string Source)[] sources)
        {
            var projectPath = Path.Combine(_dir, "App.csproj");
            var workspace = new AdhocWorkspace();
            // The project file path sits in _dir, so the project's suppress file (App.suppress) is
            // written there. The only reference is the core library.
            var project = workspace.AddProject(ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Create(), "App", "App",
                LanguageNames.CSharp, filePath: projectPath,
                compilationOptions: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary),
                metadataReferences: new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }));
            foreach (var (name, source) in sources)
            {
                var path = Path.Combine(_dir, name);
                // Sources are also written to disk, so the paths carried by warnings and
                // performance rows point into _dir.
                File.WriteAllText(path, source);
                project = project.AddDocument(name, SourceText.From(source), filePath: path).Project;
            }

            var compilation = project.GetCompilationAsync().Result;
            var projectBox = new DotNetProjectBox(project, null, null, null);
            var caches = new SemanticModelCachesContainer(compilation, project.Documents, CancellationToken.None);
            // The project parser's own list: every rule type of the library that loads.
            var rules = new RulesContainer(DotNetProjectParser.CreateAllRules(), false, true);
            var settings = new ApplicationSettings();
            var options = _options;

            var reportPath = Path.Combine(_dir, reportName);
            var plog = Plog.Create(reportPath, settings, CancellationToken.None);
            // The suppress base is set up fresh for each run. It is saved and its project map
            // cleared at the end, so a second Analyze in the same test reads the saved suppress
            // file anew.
            SuppressionBaseHelper.Init(1);
            var progressReporter = new ProgressReporter(false, true, false);
            progressReporter.UnitExecuted += (sender, e) =>
            {
                // A unit without errors gives null here. It is treated as empty, so marking and
                // queueing still run.
                var errors = e.Errors ?? new List<ErrorInfo>();
                // Marking must happen before queueing, because the report splits warnings by their
                // suppressed flag.
                SuppressionBaseHelper.MarkSuppressedMessages(e.ProjectPath, errors, e.ProjectName, string.Empty, e.GlobalMSBuildProjectProperties, false);
                plog.EnqueueErrors(e.ProjectPath, e.ProjectName, errors, e.GlobalMSBuildProjectProperties);
            };

            var license = new LicenseInfo();
            projectBox.Tasks = project.Documents
                .Select(document => (BaseAnalysisUnit)new CSharpAnalysisUnit(options, projectBox, compilation, document, settings, caches, rules, license))
                .ToList();
            using (var analyzer = new DotNetAnalyzer(settings, options, CancellationToken.None, license, progressReporter, false))
                Assert.Equal(AnalysisRunState.Success, analyzer.AnalyzeProjects(new List<DotNetProjectBox> { projectBox }, AnalysisRunState.Success, logPerformance));

            // With suppressAll, every warning is also written to the project's suppress file.
            plog.WritePlog(reportPath, string.Empty, string.Empty, suppressAll);
            SuppressionBaseHelper.SaveAllChanges();
            SuppressionBaseHelper.ClearProjectNamesToSuppressPaths();
            return reportPath;
        }

        /// <summary>
        /// The (file, code) pairs of a .plog's message table.
        /// </summary>
        private static List<(string File, string Code)> PlogWarnings(string path)
        {
            var dataSet = new DataSet();
            dataSet.ReadXml(path);
            // Cells are read by ColumnIndex position, not by column name.
            return dataSet.Tables[DataTableNames.MessageTableName].Rows.Cast<DataRow>()
                .Select(row => ((string)row[(int)ColumnIndex.ShortFile], (string)row[(int)ColumnIndex.ErrorCode])).ToList();
        }

        [Fact]
        public void ReportHoldsTheWarningsOfEachSourceAndNoneOfACleanOne()
        {
            // --logAnalyzerPerformance: a row per analyzed file.
            var performanceLog = Path.Combine(_dir, "performance.csv");
            string report;
            using (var logPerformance = new LoggerToFile(performanceLog, out _))
                report = Analyze("App.plog", false, logPerformance, ("A.cs", IdenticalOperands), ("B.cs", OverwrittenAssignment),
                    ("S.cs", MissingEnumCase), ("Clean.cs", Clean));

            var warnings = PlogWarnings(report);
            Assert.Contains(("A.cs", "V3001"), warnings);
            Assert.Contains(("B.cs", "V3008"), warnings);
            Assert.Contains(("S.cs", "V3002"), warnings);
            Assert.DoesNotContain(warnings, warning => warning.File == "Clean.cs");
            // There is one performance row per analyzed file, including Clean.cs, so 4 sources
            // give 4 rows that contain _dir.
            Assert.Equal(4, File.ReadAllLines(performanceLog).Count(line => line.Contains(_dir)));
        }

        [Fact]
        public void OptionsTakeTheSolutionsRulesConfigWithTheCommandLinesMergedLast()
        {
            var failLogs = Path.Combine(_dir, "FailLogs");
            // The solution's config is reached through the SolutionItems project below. A thread
            // count of 50% is accepted there.
            File.WriteAllText(Path.Combine(_dir, "App.evbenorconfig"), "//V_ANALYSIS_THREADS 50%\n//V_FAIL_LOGS_FILES_DIRECTORY " + failLogs + "\n");
            var solution = Path.Combine(_dir, "App.sln");
            File.WriteAllText(solution, string.Join(Environment.NewLine,
                "Microsoft Visual Studio Solution File, Format Version 12.00",
                "Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\") = \"Items\", \"Items\", \"{22222222-3333-4444-5555-666666666666}\"",
                "\tProjectSection(SolutionItems) = preProject",
                "\t\tApp.evbenorconfig = App.evbenorconfig",
                "\tEndProjectSection",
                "EndProject", ""));
            var refused = new List<string>();
            var factory = new AnalyzerOptionsFactory(refused.Add);

            var options = factory.Get(null, null, solution, false, false, new ApplicationSettings(), null, null, false, false, false);
            // The share is rounded up, so 8 processors give 4 threads and 5 give 3.
            Assert.Equal((int)Math.Ceiling(Environment.ProcessorCount * 0.5), options.AnalyzerThreadsCount);
            Assert.Equal(failLogs, options.FailLogsFilesDirectory);
            Assert.Empty(refused);

            // A count of threads is refused in a solution's config, taken from --rulesConfig.
            var cliConfig = Path.Combine(_dir, "Cli.evbenorconfig");
            File.WriteAllText(cliConfig, "//V_ANALYSIS_THREADS 3\n");
            // The command line's config is merged last. Its thread count of 3 wins, while the
            // solution's fail-logs folder still applies.
            var fromCli = factory.Get(null, null, solution, false, false, new ApplicationSettings(), null, null, false, false, false,
                analyzerArguments: new AnalyzerArguments { EVBENORRulesConfigPath = cliConfig });
            Assert.Equal(3, fromCli.AnalyzerThreadsCount);
            Assert.Equal(failLogs, fromCli.FailLogsFilesDirectory);

            // An absolute thread count in a solution's config is refused. Options fall back to the
            // settings' ThreadCount, and the refusal callback gets a message naming
            // V_ANALYSIS_THREADS.
            File.WriteAllText(Path.Combine(_dir, "App.evbenorconfig"), "//V_ANALYSIS_THREADS 3\n");
            Assert.Equal(new ApplicationSettings().ThreadCount, factory.Get(null, null, solution, false, false, new ApplicationSettings(), null, null, false, false, false).AnalyzerThreadsCount);
            Assert.Contains(refused, message => message.Contains("V_ANALYSIS_THREADS"));
        }

        /// <summary>
        /// --rulesConfig disabling V3001 (beside a setting only the command line reads): the units,
        /// given the options as the project parsers hand them on, run every rule but V3001.
        /// </summary>
        [Fact]
        public void RulesConfigDisablingARuleTakesItOutOfTheAnalysis()
        {
            var config = Path.Combine(_dir, "Cli.evbenorconfig");
            // "//-V::3001" disables V3001. The thread count is a setting that only the command
            // line reads.
            File.WriteAllText(config, "//V_ANALYSIS_THREADS 2\n//-V::3001\n");
            _options = new AnalyzerOptionsFactory().Get(null, null, Path.Combine(_dir, "App.csproj"), false, false, new ApplicationSettings(), null, null,
                false, false, false, analyzerArguments: new AnalyzerArguments { EVBENORRulesConfigPath = config }).WithEVBENORRulesConfig(null);

            var warnings = PlogWarnings(Analyze("App.plog", false, ("A.cs", IdenticalOperands), ("B.cs", OverwrittenAssignment)));
            Assert.DoesNotContain(warnings, warning => warning.Code == "V3001");
            Assert.Contains(("B.cs", "V3008"), warnings);
        }

        /// <summary>
        /// --parseSolutionMode (what the viewer and the plug-in start the command line with): each C#
        /// project built in the configuration, one line "path|platform|configuration|guid".
        /// </summary>
        [Fact]
        public void ParseSolutionModeListsTheProjectsOfTheConfiguration()
        {
            var solution = Path.Combine(_dir, "App.sln");
            File.WriteAllText(solution, string.Join(Environment.NewLine,
                "Microsoft Visual Studio Solution File, Format Version 12.00",
                "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App.csproj\", \"{11111111-2222-3333-4444-555555555555}\"",
                "EndProject",
                "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Skipped\", \"Skipped.csproj\", \"{77777777-2222-3333-4444-555555555555}\"",
                "EndProject",
                "Global",
                "\tGlobalSection(SolutionConfigurationPlatforms) = preSolution",
                "\t\tDebug|Any CPU = Debug|Any CPU",
                "\tEndGlobalSection",
                "\tGlobalSection(ProjectConfigurationPlatforms) = postSolution",
                "\t\t{11111111-2222-3333-4444-555555555555}.Debug|Any CPU.ActiveCfg = Debug|Any CPU",
                "\t\t{11111111-2222-3333-4444-555555555555}.Debug|Any CPU.Build.0 = Debug|Any CPU",
                "\t\t{77777777-2222-3333-4444-555555555555}.Debug|Any CPU.ActiveCfg = Debug|Any CPU",
                "\tEndGlobalSection",
                "EndGlobal", ""));

            var output = new StringWriter();
            var console = Console.Out;
            // Output is captured to compare the listed lines. It is restored in finally, so a
            // throwing parse cannot leave the console redirected.
            Console.SetOut(output);
            AnalysisRunState parsed, wrongConfiguration, wrongExtension;
            try
            {
                parsed = StandaloneSolutionParser.ParseSolution(solution, "Any CPU", "Debug");
                // Release is not among the solution's configurations, so parsing fails as an
                // invalid solution.
                wrongConfiguration = StandaloneSolutionParser.ParseSolution(solution, "Any CPU", "Release");
                // A .csproj path is refused by its extension before any parsing.
                wrongExtension = StandaloneSolutionParser.ParseSolution(Path.ChangeExtension(solution, ".csproj"), null, null);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(AnalysisRunState.Success, parsed);
            // Skipped has an ActiveCfg entry but no Build.0 entry, so it is not listed. "Any CPU"
            // is written as "AnyCPU".
            Assert.Equal(Path.Combine(_dir, "App.csproj") + "|AnyCPU|Debug|{11111111-2222-3333-4444-555555555555}" + Environment.NewLine, output.ToString());
            Assert.Equal(AnalysisRunState.InvalidSolutionOrProject, wrongConfiguration);
            Assert.Equal(AnalysisRunState.IncorrectExtension, wrongExtension);
        }

        [Fact]
        public void SuppressAllWritesTheWarningsToTheProjectsSuppressFileAndTheNextRunRetiresThem()
        {
            // The .json extension makes the writer produce JSON, whose "warnings" entries carry a
            // "code".
            var first = Analyze("First.json", true, ("A.cs", IdenticalOperands));
            Assert.Contains("V3001", JObject.Parse(File.ReadAllText(first))["warnings"].Select(warning => (string)warning["code"]));
            Assert.True(File.Exists(Path.Combine(_dir, "App.suppress")));

            var second = Analyze("Second.plog", false, ("A.cs", IdenticalOperands));
            Assert.DoesNotContain(PlogWarnings(second), warning => warning.Code == "V3001");
            // Warnings found in the suppress file go to a separate report named after the main one
            // with "_OnlySuppressedMessages".
            Assert.Contains(("A.cs", "V3001"), PlogWarnings(Path.Combine(_dir, "Second_OnlySuppressedMessages.plog")));
        }
    }
}
