using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// Rules reading the OriginType.Value origins the data flow records at a declarator or an
    /// assignment, through the analysis unit behind the licence check.
    /// </summary>
    public class OriginRulesTests
    {
        /// <summary>A variable captured by a lazy query and changed before the query runs gives V3219; unchanged, none.</summary>
        [Fact]
        public void ACapturedVariableChangedBeforeTheRunIsReported()
        {
            const string source = @"
using System.Collections.Generic;
using System.Linq;
class C
{
    int M(List<int> list, int k)
    {
        int n = k + 1;
        var big = list.Where(x => x > n);
        CHANGE
        int count = 0;
        RUNQ
        return count + n;
    }
}";
            var rules = new RulesContainer(new[] { typeof(V3219CSharpRule) });
            Assert.Equal(new[] { "V3219" }, RuleFamiliesTests.Analyze(source.Replace("CHANGE", "n = k + 2;").Replace("RUNQ", "count = big.ToList().Count;"), rules).Select(error => error.ErrorCode).ToArray());
            Assert.Empty(RuleFamiliesTests.Analyze(source.Replace("CHANGE", "").Replace("RUNQ", "count = big.ToList().Count;"), rules));
        }
    }
}
