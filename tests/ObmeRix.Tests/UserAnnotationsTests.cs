using System;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The annotations the collection rules read, behind the licence check: the user's own JSON
    /// annotations (named by the rules config) and the library's, through CSharpAnalysisUnit.
    /// </summary>
    public class UserAnnotationsTests
    {
        private static string[] Codes(string source, Type rule, AnalyzerOptions options = null) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(new[] { rule }), options: options).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// A user's method annotated in a JSON file the rules config names as throwing on an empty
        /// collection: called on an empty list it is reported; without the file, or on a filled
        /// list, it is not.
        /// </summary>
        [Fact]
        public void AUserAnnotationFileNamedByTheRulesConfigChangesTheReport()
        {
            const string source = @"
using System.Collections.Generic;
namespace App
{
    static class Bags { public static int Pick(this List<int> list) { return list[0]; } }
    class C { int M() { var list = new List<int>(); return list.Pick(); } }
}";
            var dir = Path.Combine(Path.GetTempPath(), "UserAnnotationsTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "annotations.json"), @"{ ""version"": 2, ""language"": ""csharp"", ""annotations"": [
  { ""type"": ""method"", ""namespace_name"": ""App"", ""type_name"": ""Bags"", ""method_name"": ""Pick"", ""attributes"": [ ""empty_collection_exception"" ] } ] }");
                var config = Path.Combine(dir, "App.evbenorconfig");
                File.WriteAllText(config, "//V_PVS_ANNOTATIONS, language:csharp, path:annotations.json\n");
                var options = new AnalyzerOptionsFactory().Get(null, null, Path.Combine(dir, "App.csproj"), false, false, new ApplicationSettings(),
                    null, null, false, false, false, analyzerArguments: new AnalyzerArguments { EVBENORRulesConfigPath = config });

                Assert.Equal(new[] { "V3179" }, Codes(source, typeof(V3179CSharpRule), options));
                Assert.Empty(Codes(source, typeof(V3179CSharpRule)));
                Assert.Empty(Codes(source.Replace("new List<int>();", "new List<int> { 1 };"), typeof(V3179CSharpRule), options));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The library calls annotated for the collection rules, each on a collection whose count
        /// (followed through its creation and Add) breaks what the call needs, and on one that does
        /// not.
        /// </summary>
        [Theory]
        [InlineData(typeof(V3179CSharpRule), "var list = new List<int>(); return list.First();", "var list = new List<int>(); list.Add(1); return list.First();")]
        [InlineData(typeof(V3184CSharpRule), "var list = new List<int>(); list.RemoveAt(0); return 0;", "var list = new List<int>(); list.Add(1); list.RemoveAt(0); return 0;")]
        [InlineData(typeof(V3186CSharpRule), "var list = new List<int> { 1, 2, 3 }; return list.GetRange(1, 5).Count;", "var list = new List<int> { 1, 2, 3 }; return list.GetRange(1, 2).Count;")]
        [InlineData(typeof(V3191CSharpRule), "var list = new List<int>(); return list.Any() ? 1 : 0;", "var list = new List<int> { 1 }; return list.Any() ? 1 : 0;")]
        [InlineData(typeof(V3222CSharpRule), "var c = new SqlCommand(\"select 1\", new SqlConnection(\"cs\")); return 0;", "using (var conn = new SqlConnection(\"cs\")) { var c = new SqlCommand(\"select 1\", conn); } return 0;")]
        public void CollectionAnnotationsOfLibraryCallsAreChecked(Type rule, string wrong, string right)
        {
            const string source = @"
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
class C { int M() { BODY } }";
            Assert.Equal(new[] { rule.Name.Substring(0, 5) }, Codes(source.Replace("BODY", wrong), rule));
            Assert.Empty(Codes(source.Replace("BODY", right), rule));
        }
    }
}
