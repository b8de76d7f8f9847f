using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// The expressions an argument may pass on: the argument itself, or for `c ? a : b`,
    /// `a ?? b`, casts and parentheses, the expressions at their ends.
    /// </summary>
    public class LeafExpressionsCollector
    {
        private readonly ExpressionSyntax _expression;
        private readonly SemanticModelAdapter _model;

        public LeafExpressionsCollector(ExpressionSyntax expression, SemanticModelAdapter model)
        {
            _expression = expression;
            _model = model;
        }

        public List<ExpressionSyntax> Collect()
        {
            var leaves = new List<ExpressionSyntax>();
            void Visit(ExpressionSyntax expression)
            {
                switch (expression)
                {
                    case ParenthesizedExpressionSyntax parenthesized:
                        Visit(parenthesized.Expression);
                        break;
                    case CastExpressionSyntax cast:
                        Visit(cast.Expression);
                        break;
                    case ConditionalExpressionSyntax conditional:
                        Visit(conditional.WhenTrue);
                        Visit(conditional.WhenFalse);
                        break;
                    case BinaryExpressionSyntax coalesce when coalesce.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.CoalesceExpression):
                        Visit(coalesce.Left);
                        Visit(coalesce.Right);
                        break;
                    case null:
                        break;
                    default:
                        leaves.Add(expression);
                        break;
                }
            }
            Visit(_expression);
            return leaves;
        }
    }
}
