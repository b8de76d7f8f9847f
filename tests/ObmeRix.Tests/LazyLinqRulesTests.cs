using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// V3125 (a value used after its null check) and the rules on deferred LINQ queries (the evaluator marks a Where/Select result as lazy and
    /// its run by ToList/Any, foreach or a call), through the analysis unit behind the licence check.
    /// </summary>
    public class LazyLinqRulesTests
    {
        private static string[] Codes(string source, params Type[] rules) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(rules)).Select(error => error.ErrorCode).ToArray();

        private const string Source = @"
using System.Collections.Generic;
using System.Linq;
class C
{
    void Use(IEnumerable<int> items) { }
    int M(List<int> list)
    {
        var big = list.Where(x => x > 1);
        RUN
        return list.Count;
    }
}";

        /// <summary>A query built and never run gives V3220; run by ToList, foreach or a call, none.</summary>
        [Fact]
        public void AnUnrunLazyQueryIsReported()
        {
            Assert.Equal(new[] { "V3220" }, Codes(Source.Replace("RUN", ""), typeof(V3220CSharpRule)));
            Assert.Empty(Codes(Source.Replace("RUN", "var all = big.ToList(); Use(all);"), typeof(V3220CSharpRule)));
            Assert.Empty(Codes(Source.Replace("RUN", "foreach (var b in big) Use(null);"), typeof(V3220CSharpRule)));
            Assert.Empty(Codes(Source.Replace("RUN", "Use(big);"), typeof(V3220CSharpRule)));
        }

        /// <summary>A value checked against null and then used unchecked gives V3125; used only where checked, none.</summary>
        [Fact]
        public void AValueUsedAfterItsNullCheckIsReported()
        {
            const string source = @"
class C
{
    int M(string s)
    {
        int n = 0;
        if (s != null) n = s.Length;
        return n + s.Length;
    }
}";
            var rules = new RulesContainer(new[] { typeof(V3125CSharpRule) });
            Assert.Equal(new[] { 8 }, RuleFamiliesTests.Analyze(source, rules).Select(error => error.LineNumber).ToArray());
            Assert.Empty(RuleFamiliesTests.Analyze(source.Replace("return n + s.Length;", "return n;"), rules));
        }
    }
}
