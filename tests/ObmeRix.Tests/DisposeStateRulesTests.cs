using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The rules on the dispose state the data flow records, through the analysis unit behind the
    /// licence check.
    /// </summary>
    public class DisposeStateRulesTests
    {
        private static string[] Codes(string source, params Type[] rules) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(rules)).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// A stream used after its Dispose() gives V3178 once (its second use is not reported
        /// again); used before it, none.
        /// </summary>
        [Fact]
        public void AnObjectUsedAfterDisposeIsReported()
        {
            const string source = @"
using System.IO;
class C
{
    long M()
    {
        var stream = new MemoryStream();
        stream.Dispose();
        stream.WriteByte(1);
        return stream.Length;
    }
}";
            Assert.Equal(new[] { "V3178" }, Codes(source, typeof(V3178CSharpRule)));
            Assert.Empty(Codes(source.Replace("stream.Dispose();", "").Replace("return stream.Length;", "stream.Dispose(); return 0;"), typeof(V3178CSharpRule)));
        }
    }
}
