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
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The C# analysis behind the licence check: a source is compiled in a Roslyn workspace and its
    /// tree walked by the rules walker, as CSharpAnalysisUnit joins them once the licence is checked.
    /// </summary>
    public class DataFlowTests
    {
        private static (SemanticModelAdapter Model, AnalyzerOptions Options, AnalysisResults Results) Prepare(string source)
        {
            // The caches take only the documents whose file is on disk.
            var path = Path.Combine(Path.GetTempPath(), "DataFlowSample" + Guid.NewGuid().ToString("N") + ".cs");
            File.WriteAllText(path, source);
            var workspace = new AdhocWorkspace();
            var project = workspace.AddProject("Sample", LanguageNames.CSharp)
                .WithCompilationOptions(new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary))
                .WithMetadataReferences(new[]
                {
                    MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
                    MetadataReference.CreateFromFile(typeof(Enumerable).Assembly.Location)
                });
            var document = project.AddDocument("Sample.cs", SourceText.From(source), filePath: path);
            var compilation = document.Project.GetCompilationAsync().Result;
            var caches = new SemanticModelCachesContainer(compilation, new[] { document }, CancellationToken.None);
            var model = caches.GetModelForCurrentProject(path);
            var options = new AnalyzerOptions();
            var results = new AnalysisResults(new SourceFileInfo("Sample", path, source.Split('\n'), null), options,
                CancellationToken.None, false, null);
            return (model, options, results);
        }

        /// <summary>
        /// The rules as the unit builds them: the container of the rule types, then the rules made
        /// from it for the configuration (none here).
        /// </summary>
        private static RulesContainer Rules(params Type[] rules) =>
            new RulesContainer(rules).GetOriginalRulesContainer(new Dictionary<string, Dictionary<string, bool>>());

        private static List<ErrorInfo> Analyze(string source, params Type[] rules)
        {
            var (model, options, results) = Prepare(source);
            using (var walker = new CSharpRulesWalker(model, model.SyntaxTree, options, Rules(rules), results, CancellationToken.None))
                Assert.True(walker.WalkFullTree());
            return results.ListErrorInfo;
        }

        private const string IdenticalOperands = @"
class C
{
    bool M(int a, int b) { return a == a; }
}";

        private const string DifferentOperands = @"
class C
{
    bool M(int a, int b) { return a == b; }
}";

        [Fact]
        public void IdenticalSubExpressionsAreReportedOnlyWhereTheyAre()
        {
            Assert.Equal(new[] { "V3001" }, Analyze(IdenticalOperands, typeof(V3001CSharpRule)).Select(error => error.ErrorCode));
            Assert.Empty(Analyze(DifferentOperands, typeof(V3001CSharpRule)));
        }

        private const string AlwaysTrueAfterAssignment = @"
class C
{
    int M(int b)
    {
        int a = 5;
        if (a > 3)
            return b;
        return 0;
    }
}";

        private const string UnknownAfterAssignment = @"
class C
{
    int M(int b)
    {
        int a = b;
        if (a > 3)
            return b;
        return 0;
    }
}";

        /// <summary>
        /// The value of `a` comes from the data flow: known to be 5 after its assignment, so the
        /// condition is always true; taken from a parameter, it is not known.
        /// </summary>
        [Fact]
        public void ConditionKnownFromAnAssignmentIsReported()
        {
            Assert.Contains(Analyze(AlwaysTrueAfterAssignment, typeof(V3022CSharpRule)), error => error.ErrorCode == "V3022");
            Assert.DoesNotContain(Analyze(UnknownAfterAssignment, typeof(V3022CSharpRule)), error => error.ErrorCode == "V3022");
        }

        private const string CountedLoops = @"
class C
{
    int Sum()
    {
        int s = 0;
        for (int i = 0; i < 10; i++)
            s += i;
        return s;
    }

    int First(int[] a, int n)
    {
        for (int i = 0; i < n; i++)
            return a[i];
        return -1;
    }

    int Once(int n)
    {
        int c = 0;
        for (int i = 0; i < n; i++)
        {
            c++;
            break;
        }
        return c;
    }
}";

        private const string EndlessLoop = @"
class C
{
    uint Sum()
    {
        uint s = 0;
        for (uint i = 0; i >= 0; i++)
            s += i;
        return s;
    }
}";

        /// <summary>
        /// A loop's condition is judged on the values before the loop joined with those its body
        /// gives, not on those inside it (where it holds).
        /// </summary>
        [Fact]
        public void LoopConditionIsJudgedOnTheValuesAtTheLoopHead()
        {
            Assert.DoesNotContain(Analyze(CountedLoops, typeof(V3022CSharpRule)), error => error.ErrorCode == "V3022");
            Assert.Contains(Analyze(EndlessLoop, typeof(V3022CSharpRule)), error => error.ErrorCode == "V3022");
        }

        private const string UsedBeforeNullCheck = @"
class C
{
    int M(string s)
    {
        int n = s.Length;
        if (s == null)
            return 0;
        return n;
    }
}";

        private const string CheckedBeforeUse = @"
class C
{
    int M(string s)
    {
        if (s == null)
            return 0;
        int n = s.Length;
        return n;
    }
}";

        /// <summary>
        /// `s` is dereferenced and only then checked against null: the check comes too late. With
        /// the check first, the flow after it knows `s` is not null.
        /// </summary>
        [Fact]
        public void DereferenceBeforeANullCheckIsReported()
        {
            Assert.Contains(Analyze(UsedBeforeNullCheck, typeof(V3095CSharpRule)), error => error.ErrorCode == "V3095");
            Assert.DoesNotContain(Analyze(CheckedBeforeUse, typeof(V3095CSharpRule)), error => error.ErrorCode == "V3095");
        }

        private const string SetterWithErrorCode = @"
using System.Runtime.InteropServices;
class C
{
    bool _f;
    int _x;
    public int P
    {
        get { return _x; }
        set { _x = 1; Marshal.ThrowExceptionForHR(CODE); }
    }
}";

        /// <summary>
        /// ThrowExceptionForHR throws only for a negative code: a setter whose code may be 0 comes
        /// back and is reported for not using its value; one whose code is always negative never
        /// comes back and is not.
        /// </summary>
        [Fact]
        public void ErrorCodeThatMayBeNonNegativeDoesNotHalt()
        {
            Assert.Contains(Analyze(SetterWithErrorCode.Replace("CODE", "_f ? -1 : 0"), typeof(V3077CSharpRule)), error => error.ErrorCode == "V3077");
            Assert.DoesNotContain(Analyze(SetterWithErrorCode.Replace("CODE", "_f ? -2 : -1"), typeof(V3077CSharpRule)), error => error.ErrorCode == "V3077");
        }

        /// <summary>
        /// The `//vv:` markers of the project's test walker: each names a variable and the contract
        /// its value must have at that point of the flow.
        /// </summary>
        [Fact]
        public void VirtualValueMarkersHold()
        {
            const string source = @"
class C
{
    int M(int p)
    {
        int a = 5;
        int b = a + 1; //vv:a>ctr:Explicit
        return b;
    }
}";
            var (model, options, results) = Prepare(source);
            VirtualValueTestWalker.Asserts.Value.Clear();
            using (var walker = new VirtualValueTestWalker(model, model.SyntaxTree, options, Rules(), results, CancellationToken.None))
                walker.WalkFullTree();
            Assert.Empty(VirtualValueTestWalker.Asserts.Value);
        }

        /// <summary>
        /// A string value and its negation keep sets of their own; excluding the only possible
        /// value leaves no value at all, which differs from an unknown one.
        /// </summary>
        [Fact]
        public void StringValuesKeepTheirOwnSetsAndExcludingTheLastValueLeavesNone()
        {
            var value = new StringVirtualValue();
            value.AppendConstant("a");
            var negated = !value;
            negated.AppendConstant("b");
            Assert.DoesNotContain("b", value.ExcludedValues);

            value.ExcludeConstant("a");
            Assert.Equal(VirtualState.Empty, value.State);
            Assert.False(value.HasValue("z"));
            Assert.NotEqual(new StringVirtualValue(), new StringVirtualValue(VirtualState.Empty));
        }
    }
}
