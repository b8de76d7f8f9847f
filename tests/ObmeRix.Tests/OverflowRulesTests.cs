using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The overflow rules, which read the data flow's record of an arithmetic result that left
    /// its type's range.
    /// </summary>
    public class OverflowRulesTests
    {
        private static string[] Codes(string source, System.Type rule) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(new[] { rule })).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// int.MinValue - 1 wraps before the cast to long is reported; 10 - 3 is known and in range.
        /// </summary>
        [Fact]
        public void ACastOfAnOverflowingResultIsReported()
        {
            const string wraps = @"
class C
{
    long M()
    {
        int a = int.MinValue;
        int b = 1;
        return (long)(a - b);
    }
}";
            Assert.Equal(new[] { "V3200" }, Codes(wraps, typeof(V3200CSharpRule)));
            Assert.Empty(Codes(wraps.Replace("int.MinValue", "10").Replace("= 1", "= 3"), typeof(V3200CSharpRule)));
        }

        /// <summary>
        /// int.MaxValue + 1 overflows for every value; computed in long it does not.
        /// </summary>
        [Fact]
        public void AnArithmeticOverflowIsReported()
        {
            const string overflows = @"
class C
{
    long M()
    {
        int a = int.MaxValue;
        int b = 1;
        int c = a + b;
        return c;
    }
}";
            Assert.Equal(new[] { "V3217" }, Codes(overflows, typeof(V3217CSharpRule)));
            Assert.Empty(Codes(overflows.Replace("int c = a + b;", "long c = (long)a + b;"), typeof(V3217CSharpRule)));
        }
    }
}
