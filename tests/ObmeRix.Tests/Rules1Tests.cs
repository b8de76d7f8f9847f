using System;
using System.Linq;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// Rules brought in with the logic or the helpers they missed, each run through the units
    /// behind the licence check on a source where it reports and on its corrected form.
    /// </summary>
    public class Rules1Tests
    {
        // The OWASP group (V5601, V5629) is off by default, as in the settings a user starts with.
        private static string[] Codes(string source, Type rule) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(new[] { rule }), new ApplicationSettings { DisableOWASPAnalysisCs = false })
                .Select(error => error.ErrorCode).ToArray();

        [Fact]
        public void AShiftByTheSizeOfItsTypeIsReported()
        {
            const string source = "class C { long M(int a) { return a << 32; } }";
            Assert.Equal(new[] { "V3134" }, Codes(source, typeof(V3134CSharpRule)));
            Assert.Empty(Codes(source.Replace("a << 32", "(long)a << 32"), typeof(V3134CSharpRule)));
        }

        [Fact]
        public void ABidirectionalControlCharacterInACommentIsReported()
        {
            const string source = "class C\n{\n    // admin \u202E check\n    int M() { return \"text\".Length; }\n}";
            Assert.Equal(new[] { "V5629" }, Codes(source, typeof(V5629CSharpRule)));
            Assert.Empty(Codes(source.Replace("\u202E", ""), typeof(V5629CSharpRule)));
        }

        [Fact]
        public void ACapturedVariableChangedInAParallelLoopWithoutALockIsReported()
        {
            const string source = @"
using System.Threading.Tasks;
class C
{
    int M(int[] a)
    {
        int sum = 0;
        Parallel.For(0, a.Length, i => { sum += a[i]; });
        return sum;
    }
}";
            Assert.Equal(new[] { "V3190" }, Codes(source, typeof(V3190CSharpRule)));
            Assert.Empty(Codes(source.Replace("{ sum += a[i]; }", "{ lock (a) { sum += a[i]; } }"), typeof(V3190CSharpRule)));
        }

        [Fact]
        public void ItemsAddedToACollectionMemberNeverCreatedAreReported()
        {
            const string source = @"
using System.Collections.Generic;
class Box { public List<int> Items { get; set; } }
class C { Box M() { return new Box { Items = { 1, 2 } }; } }";
            Assert.Equal(new[] { "V3195" }, Codes(source, typeof(V3195CSharpRule)));
            Assert.Empty(Codes(source.Replace("{ get; set; }", "{ get; set; } = new List<int>();"), typeof(V3195CSharpRule)));
        }

        [Fact]
        public void AParameterTheBodyNeverReadsIsReported()
        {
            const string source = "public class C { public int M(int a, int b) { b = 1; return a + 1; } }";
            Assert.Equal(new[] { "V3203" }, Codes(source, typeof(V3203CSharpRule)));
            Assert.Empty(Codes(source.Replace("b = 1; return a + 1;", "return a + b;"), typeof(V3203CSharpRule)));
        }

        /// <summary>
        /// Rules whose calls were mended: an empty catch block; a hard-coded password.
        /// </summary>
        [Fact]
        public void AnEmptyCatchAndAHardCodedPasswordAreReported()
        {
            const string source = @"
class C
{
    void M(object o)
    {
        string password = ""secret"";
        try { o.ToString(); } catch { }
    }
}";
            Assert.Contains("V3163", Codes(source, typeof(V3163CSharpRule)));
            Assert.Empty(Codes(source.Replace("catch { }", "catch { throw; }"), typeof(V3163CSharpRule)));
            Assert.Equal(new[] { "V5601" }, Codes(source, typeof(V5601CSharpRule)));
            Assert.Empty(Codes(source.Replace("\"secret\"", "o.ToString()"), typeof(V5601CSharpRule)));
        }
    }
}
