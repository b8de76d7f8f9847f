using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    /// <summary>
    /// Collects the variables a piece of code changes: the targets of its assignments, of its
    /// increments and decrements and, when asked, its ref and out arguments; with locals only,
    /// fields and properties are left out.
    /// </summary>
    internal static class ChangedVariablesCollector
    {
        public static List<ExpressionSyntax> Collect(SemanticModelAdapter model, SyntaxNode node, bool includeRefAndOutArguments, bool localsOnly)
        {
            var changed = new List<ExpressionSyntax>();
            foreach (var part in node.DescendantNodesAndSelf(descendant => !(descendant is AnonymousFunctionExpressionSyntax)))
            {
                ExpressionSyntax target = part switch
                {
                    AssignmentExpressionSyntax assignment => assignment.Left,
                    PrefixUnaryExpressionSyntax prefix when prefix.IsKind(SyntaxKind.PreIncrementExpression) || prefix.IsKind(SyntaxKind.PreDecrementExpression) => prefix.Operand,
                    PostfixUnaryExpressionSyntax postfix when postfix.IsKind(SyntaxKind.PostIncrementExpression) || postfix.IsKind(SyntaxKind.PostDecrementExpression) => postfix.Operand,
                    ArgumentSyntax argument when includeRefAndOutArguments && !argument.RefKindKeyword.IsKind(SyntaxKind.None) => argument.Expression,
                    _ => null
                };
                if (target == null)
                    continue;
                if (localsOnly && !(model.GetSymbol(target) is ILocalSymbol || model.GetSymbol(target) is IParameterSymbol))
                    continue;
                changed.Add(target);
            }
            return changed;
        }
    }
}
