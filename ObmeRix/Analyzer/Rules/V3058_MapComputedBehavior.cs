/*
 * Two data holders: an expression with its computed value and modification kind, and a map
 * instance name with a statement position.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class MapComputedBehavior
    {
        public ExpressionSyntax Expr            { get; set; }
        
        public string           ComputedValue { get; set; }

        public MapModificationBehavior ModificationBehavior { get; set; }
    }

    public sealed class OrderedExpr
    {
        public string MapInstanceName    { get; set; }
        
        public int    BlockStatementOrder { get; set; }
    }
}
