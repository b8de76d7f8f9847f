using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The command line's analysis behind the licence check, as AnalyzerRunner joins it: each source
    /// of a project is a CSharpAnalysisUnit (with every rule of the library) of its project box,
    /// run by DotNetAnalyzer; the progress reporter hands each unit's warnings to the runner's
    /// handler, which marks them against the project's suppress files and queues them to the
    /// report; the report writer (Plog.Create by the output's extension) writes them.
    /// </summary>
    public class AnalyzerCommandLineReportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AnalyzerCommandLineReportTests", Guid.NewGuid().ToString("N"));

        public AnalyzerCommandLineReportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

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

        private const string Clean = @"
class Clean
{
    int Sum(int a, int b)
    {
        return a + b;
    }
}";

        private string Analyze(string reportName, bool suppressAll, params (string Name, string Source)[] sources)
        {
            var projectPath = Path.Combine(_dir, "App.csproj");
            var workspace = new AdhocWorkspace();
            var project = workspace.AddProject(ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Create(), "App", "App",
                LanguageNames.CSharp, filePath: projectPath,
                compilationOptions: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary),
                metadataReferences: new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }));
            foreach (var (name, source) in sources)
            {
                var path = Path.Combine(_dir, name);
                File.WriteAllText(path, source);
                project = project.AddDocument(name, SourceText.From(source), filePath: path).Project;
            }

            var compilation = project.GetCompilationAsync().Result;
            var projectBox = new DotNetProjectBox(project, null, null, null);
            var caches = new SemanticModelCachesContainer(compilation, project.Documents, CancellationToken.None);
            // As the project parser makes it: every rule type of the library (under Mono the types
            // that stand on WPF don't load, so the rules' namespace is taken).
            Type[] types;
            try { types = typeof(IRule).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var rules = new RulesContainer(types.Where(t => t.IsClass && t.Namespace?.StartsWith("BelraVex.ObmeRix.Analyzer.Rules") == true
                && typeof(IRule).IsAssignableFrom(t)).ToList(), false, true);
            var settings = new ApplicationSettings();
            var options = new AnalyzerOptions();

            var reportPath = Path.Combine(_dir, reportName);
            var plog = Plog.Create(reportPath, settings, CancellationToken.None);
            SuppressionBaseHelper.Init(1);
            var progressReporter = new ProgressReporter(false, true, false);
            progressReporter.UnitExecuted += (sender, e) =>
            {
                var errors = e.Errors ?? new List<ErrorInfo>();
                SuppressionBaseHelper.MarkSuppressedMessages(e.ProjectPath, errors, e.ProjectName, string.Empty, e.GlobalMSBuildProjectProperties, false);
                plog.EnqueueErrors(e.ProjectPath, e.ProjectName, errors, e.GlobalMSBuildProjectProperties);
            };

            var license = new LicenseInfo();
            projectBox.Tasks = project.Documents
                .Select(document => (BaseAnalysisUnit)new CSharpAnalysisUnit(options, projectBox, compilation, document, settings, caches, rules, license))
                .ToList();
            using (var analyzer = new DotNetAnalyzer(settings, options, CancellationToken.None, license, progressReporter, false))
                Assert.Equal(AnalysisRunState.Success, analyzer.AnalyzeProjects(new List<DotNetProjectBox> { projectBox }, AnalysisRunState.Success));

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
            return dataSet.Tables[DataTableNames.MessageTableName].Rows.Cast<DataRow>()
                .Select(row => ((string)row[(int)ColumnIndex.ShortFile], (string)row[(int)ColumnIndex.ErrorCode])).ToList();
        }

        [Fact]
        public void ReportHoldsTheWarningsOfEachSourceAndNoneOfACleanOne()
        {
            var report = Analyze("App.plog", false, ("A.cs", IdenticalOperands), ("Clean.cs", Clean));

            var warnings = PlogWarnings(report);
            Assert.Contains(("A.cs", "V3001"), warnings);
            Assert.DoesNotContain(warnings, warning => warning.File == "Clean.cs");
        }

        [Fact]
        public void SuppressAllWritesTheWarningsToTheProjectsSuppressFileAndTheNextRunRetiresThem()
        {
            var first = Analyze("First.json", true, ("A.cs", IdenticalOperands));
            Assert.Contains("V3001", JObject.Parse(File.ReadAllText(first))["warnings"].Select(warning => (string)warning["code"]));
            Assert.True(File.Exists(Path.Combine(_dir, "App.suppress")));

            var second = Analyze("Second.plog", false, ("A.cs", IdenticalOperands));
            Assert.DoesNotContain(PlogWarnings(second), warning => warning.Code == "V3001");
            Assert.Contains(("A.cs", "V3001"), PlogWarnings(Path.Combine(_dir, "Second_OnlySuppressedMessages.plog")));
        }
    }
}
