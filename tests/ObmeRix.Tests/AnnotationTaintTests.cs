using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The rules that read the library methods' annotations, behind the licence check: a source is
    /// compiled in a Roslyn workspace and walked by the rules walker, as CSharpAnalysisUnit joins them.
    /// </summary>
    public class AnnotationTaintTests
    {
        private static readonly string FrameworkDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);

        private static List<ErrorInfo> Analyze(string source, params Type[] rules)
        {
            // The caches take only the documents whose file is on disk.
            var path = Path.Combine(Path.GetTempPath(), "AnnotationSample" + Guid.NewGuid().ToString("N") + ".cs");
            File.WriteAllText(path, source);
            var project = new AdhocWorkspace().AddProject("Sample", LanguageNames.CSharp)
                .WithCompilationOptions(new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary))
                .WithMetadataReferences(new[] { "mscorlib.dll", "System.dll", "System.Data.dll", "System.Web.dll" }
                    .Select(name => MetadataReference.CreateFromFile(Path.Combine(FrameworkDirectory, name))));
            var document = project.AddDocument("Sample.cs", SourceText.From(source), filePath: path);
            var compilation = document.Project.GetCompilationAsync().Result;
            var model = new SemanticModelCachesContainer(compilation, new[] { document }, CancellationToken.None)
                .GetModelForCurrentProject(path);
            var options = new AnalyzerOptions();
            var results = new AnalysisResults(new SourceFileInfo("Sample", path, source.Split('\n'), null), options,
                CancellationToken.None, false, null);
            var container = new RulesContainer(rules).GetOriginalRulesContainer(new Dictionary<string, Dictionary<string, bool>>());
            using (var walker = new CSharpRulesWalker(model, model.SyntaxTree, options, container, results, CancellationToken.None))
                Assert.True(walker.WalkFullTree());
            return results.ListErrorInfo;
        }

        /// <summary>
        /// `string.Format` is annotated as a format call whose first argument is the pattern: a
        /// pattern that names an argument the call does not pass is reported, once.
        /// </summary>
        [Fact]
        public void FormatPatternAgainstItsArgumentsIsCheckedFromTheAnnotation()
        {
            const string missing = @"
class C
{
    string M(int a, int b) { return string.Format(""{0} of {1}"", a); }
}";
            const string matching = @"
class C
{
    string M(int a, int b) { return string.Format(""{0} of {1}"", a, b); }
}";
            Assert.Equal(new[] { "V3025" }, Analyze(missing, typeof(V3025CSharpRule)).Select(error => error.ErrorCode));
            Assert.Empty(Analyze(matching, typeof(V3025CSharpRule)));
        }

        /// <summary>
        /// A web form's text box is annotated as a source of user data and the command's text
        /// as a target of SQL injection: the data reaching the text is reported, once; passed as a
        /// parameter, it is not.
        /// </summary>
        [Fact]
        public void UserInputReachingTheCommandTextIsReported()
        {
            const string concatenated = @"
class C
{
    void M(System.Web.UI.WebControls.TextBox textBox, System.Data.SqlClient.SqlCommand command)
    {
        string id = textBox.Text;
        command.CommandText = ""SELECT * FROM Users WHERE Id = '"" + id + ""'"";
    }
}";
            const string parameterized = @"
class C
{
    void M(System.Web.UI.WebControls.TextBox textBox, System.Data.SqlClient.SqlCommand command)
    {
        string id = textBox.Text;
        command.CommandText = ""SELECT * FROM Users WHERE Id = @id"";
        command.Parameters.AddWithValue(""@id"", id);
    }
}";
            Assert.Equal(new[] { "V5608" }, Analyze(concatenated, typeof(V5608CSharpRule)).Select(error => error.ErrorCode));
            Assert.Empty(Analyze(parameterized, typeof(V5608CSharpRule)));
        }
    }
}
