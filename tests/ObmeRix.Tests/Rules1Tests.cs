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
        /// Rules that stood on helpers added for them: a renamed variable left out of a copied line
        /// (V3127), `x?.GetType()` of a nullable compared with typeof(T?) (V3230), a case outside
        /// the known range of the switched value (V3202), a nested if repeating its outer condition (V3030).
        /// </summary>
        [Fact]
        public void CopiedLinesNullableGetTypeUnreachableCasesAndRepeatedConditionsAreReported()
        {
            const string copied = "class C { int a, b; void M(int x1, int y1, int x2, int y2) {\n a = x1 * x1 + y1 * y1;\n\n b = x2 * x2 + y1 * y2;\n} }";
            Assert.Equal(new[] { "V3127" }, Codes(copied, typeof(V3127CSharpRule)));
            Assert.Empty(Codes(copied.Replace("y1 * y2", "y2 * y2"), typeof(V3127CSharpRule)));
            const string getType = "class C { bool M(int? o) { return o?.GetType() == typeof(int?); } }";
            Assert.Equal(new[] { "V3230" }, Codes(getType, typeof(V3230CSharpRule)));
            Assert.Empty(Codes(getType.Replace("typeof(int?)", "typeof(int)"), typeof(V3230CSharpRule)));
            const string cases = "class C { int M(int a) { if (a < 0 || a > 5) return 0; switch (a) { case 7: return 1; default: return 2; } } }";
            Assert.Equal(new[] { "V3202" }, Codes(cases, typeof(V3202CSharpRule)));
            Assert.Empty(Codes(cases.Replace("case 7", "case 3"), typeof(V3202CSharpRule)));
            const string nested = "class C { void F() { } void M(int a) { if (a > 0) { if (a > 0) { F(); } } } }";
            Assert.Equal(new[] { "V3030" }, Codes(nested, typeof(V3030CSharpRule)));
            Assert.Empty(Codes(nested.Replace("if (a > 0) { F(); }", "if (a > 1) { F(); }"), typeof(V3030CSharpRule)));
        }

        /// <summary>
        /// V3163 reports an empty catch block; V5601 a hard-coded password.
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

        /// <summary>
        /// Rules whose checks were mended: a weak reference's target kept and then used under an
        /// unrelated condition, not under IsAlive (V3145); a virtual property read through a member access in
        /// a constructor (V3068); GetComponent given typeof of a type that is no component, not of
        /// an interface (V3213).
        /// </summary>
        [Fact]
        public void AWeakTargetAVirtualMemberInAConstructorAndAWrongComponentTypeAreReported()
        {
            const string weak = @"
using System;
class C
{
    WeakReference wr = new WeakReference(new object());
    string M(string s)
    {
        var t = wr.Target;
        if (s.Length > 0)
            return t.ToString();
        return s;
    }
}";
            Assert.Equal(new[] { "V3145" }, Codes(weak, typeof(V3145CSharpRule)));
            Assert.Empty(Codes(weak.Replace("s.Length > 0", "wr.IsAlive"), typeof(V3145CSharpRule)));
            const string ctor = "public class C { public int Len; public virtual string Name { get { return Len.ToString(); } } public C() { Len = Name.Length; } }";
            Assert.Equal(new[] { "V3068" }, Codes(ctor, typeof(V3068CSharpRule)));
            Assert.Empty(Codes(ctor.Replace("virtual ", ""), typeof(V3068CSharpRule)));
            const string unity = @"
namespace UnityEngine
{
    public class Object { }
    public class Component : Object { public Component GetComponent(System.Type type) { return null; } }
    public interface IMover { }
}
class C
{
    void M(UnityEngine.Component c) { c.GetComponent(typeof(string)); }
}";
            Assert.Equal(new[] { "V3213" }, Codes(unity, typeof(V3213CSharpRule)));
            Assert.Empty(Codes(unity.Replace("typeof(string)", "typeof(UnityEngine.IMover)"), typeof(V3213CSharpRule)));
        }

        /// <summary>
        /// A report made at a changed level leaves the level of the rule's later reports in the
        /// file as it was: !!f on a bool (3) before -(-x) (2); a shift by a constant sum (2) before
        /// one by n + 1 (3); repeated ifs around an unknown call (3) before repeated ifs around an
        /// increment (2).
        /// </summary>
        [Theory]
        [InlineData(typeof(V3075CSharpRule), "bool M(int x) { bool a = !!f; return a && -(-x) > 0; }", new uint[] { 3, 2 })]
        [InlineData(typeof(V3227CSharpRule), "int M(int x) { return (x << 1 + 2) + (x << n + 1); }", new uint[] { 2, 3 })]
        [InlineData(typeof(V3029CSharpRule), "void M() { if (f) System.Console.WriteLine(); if (f) System.Console.WriteLine(); n++;\n if (f) n++; if (f) n--; }", new uint[] { 3, 2 })]
        public void AReportAtAnotherLevelLeavesTheLaterReportsLevel(Type rule, string method, uint[] levels)
        {
            var errors = RuleFamiliesTests.Analyze("class C { int n; bool f;\n" + method + " }", new RulesContainer(new[] { rule }));
            Assert.Equal(levels, errors.Select(error => error.Level).ToArray());
        }
    }
}
