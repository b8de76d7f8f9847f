using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class StatementSyntaxExtension
    {
        /// <summary>
        /// Whether every path through the statement leaves the method by a return or a throw:
        /// an if counts only with an else, and a block once one of its statements always leaves.
        /// </summary>
        public static bool AlwaysReturn(StatementSyntax statement)
        {
            switch (statement)
            {
                case ReturnStatementSyntax _:
                case ThrowStatementSyntax _:
                    return true;
                case BlockSyntax block:
                    return block.Statements.Any(AlwaysReturn);
                case IfStatementSyntax ifStatement:
                    return ifStatement.Else != null
                        && AlwaysReturn(ifStatement.Statement)
                        && AlwaysReturn(ifStatement.Else.Statement);
                default:
                    return false;
            }
        }
    }
}
