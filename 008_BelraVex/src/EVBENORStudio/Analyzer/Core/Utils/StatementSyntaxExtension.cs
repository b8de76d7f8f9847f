using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class StatementSyntaxExtension
    {
        /// <summary>
        /// Whether every path through the statement leaves the method (by return or throw): a block
        /// does once one of its statements does, an if only when both of its branches do, a try when
        /// its block and every catch do.
        /// </summary>
        public static bool AlwaysReturn(this StatementSyntax statement)
        {
            switch (statement)
            {
                case ReturnStatementSyntax _:
                case ThrowStatementSyntax _:
                case ExpressionStatementSyntax { Expression: ThrowExpressionSyntax }:
                    return true;
                case BlockSyntax block:
                    return block.Statements.Any(AlwaysReturn);
                case IfStatementSyntax ifStatement:
                    return ifStatement.Else != null
                        && AlwaysReturn(ifStatement.Statement)
                        && AlwaysReturn(ifStatement.Else.Statement);
                case TryStatementSyntax tryStatement:
                    return AlwaysReturn(tryStatement.Finally?.Block)
                        || AlwaysReturn(tryStatement.Block) && tryStatement.Catches.All(catchClause => AlwaysReturn(catchClause.Block));
                default:
                    return false;
            }
        }
    }
}
