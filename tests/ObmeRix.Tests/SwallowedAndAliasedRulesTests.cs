using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// Rules published under several codes, run through CSharpAnalysisUnit behind the licence check:
    /// each warning is reported under every alias of the rule.
    /// </summary>
    public class SwallowedAndAliasedRulesTests
    {
        private static string[] Codes(string source, System.Type rule) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(new[] { rule })).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// A catch throwing a new exception without the caught one is reported (as V3052: its OWASP
        /// alias V5603 is off, as the OWASP group is by default); passing the caught exception on
        /// as the inner one, it is not.
        /// </summary>
        [Fact]
        public void AnExceptionSwallowedByANewThrowIsReported()
        {
            const string swallowed = @"
using System;
class C
{
    void M()
    {
        try { Console.WriteLine(); }
        catch (InvalidOperationException e) { throw new ApplicationException(""failed""); }
    }
}";
            Assert.Equal(new[] { "V3052" }, Codes(swallowed, typeof(V3052CSharpRule)));
            Assert.Empty(Codes(swallowed.Replace(@"(""failed"")", @"(""failed"", e)"), typeof(V3052CSharpRule)));
        }

        /// <summary>
        /// User data used as a format pattern is reported under both codes of V5631 (V5631, V3232);
        /// a literal pattern with the user data as its argument is not.
        /// </summary>
        [Fact]
        public void UserDataUsedAsAFormatPatternIsReportedUnderEachAlias()
        {
            const string tainted = @"
class C
{
    string M(System.Web.UI.WebControls.TextBox textBox, int count)
    {
        string pattern = textBox.Text;
        return string.Format(pattern, count);
    }
}";
            Assert.Equal(new[] { "V5631", "V3232" }, Codes(tainted, typeof(V5631CSharpRule)));
            Assert.Empty(Codes(tainted.Replace("string.Format(pattern, count)", @"string.Format(""{0}: {1}"", pattern, count)"),
                typeof(V5631CSharpRule)));
        }
    }
}
