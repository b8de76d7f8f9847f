using System.Linq;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The rules that rest on what the data flow records for them, behind the licence check.
    /// </summary>
    public class DataFlowRules4Tests
    {
        private static string[] Codes(string source, params System.Type[] rules) =>
            RuleFamiliesTests.Analyze(source, new BelraVex.ObmeRix.Analyzer.Core.RulesContainer(rules))
                .Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// An SQL query joined without a space between its parts is reported where it is given to
        /// the command; with the space it is not.
        /// </summary>
        [Fact]
        public void V3187_QueryJoinedWithoutSeparator()
        {
            const string source = @"using System.Data.SqlClient;
class C
{
    SqlCommand M(string id, SqlConnection connection)
    {
        var query = ""SELECT * FROM Users"" + ""WHERE Id = "" + id;
        return new SqlCommand(query, connection);
    }
}";
            Assert.Equal(new[] { "V3187" }, Codes(source, typeof(V3187CSharpRule)));
            Assert.Empty(Codes(source.Replace(@"""WHERE", @""" WHERE"), typeof(V3187CSharpRule)));
        }
    }
}
