/*
 * Collects the syntax nodes that make up a using statement's resource. For a declaration it takes
 * the first declared variable and its initializer value. For an expression it takes the target and
 * value of an assignment, or else the bare expression. Values are passed through
 * RetrieveExpression with the Cast, CastAs and Parenthesize flags.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.WrappingExpressions;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public abstract class DisposableCSharpRuleBase
    {
        protected static List<SyntaxNode> GetUsingValues(UsingStatementSyntax usingNode)
        {
            var values = new List<SyntaxNode>();

            if (usingNode.Declaration != null)
            {
                // Only the first declarator is used, so in `using (A a = x, b = y)` only `a` and
                // its initializer are collected; with no declarators this is null.
                var declarator = usingNode.Declaration.Variables.FirstOrDefault();
                values.Add(declarator);
                values.Add(declarator?.Initializer?.Value?.RetrieveExpression(Cast | CastAs | Parenthesize));
            }
            else if (usingNode.Expression != null)
            {
                var expression = usingNode.Expression.SkipParenthesize();
                if (expression is AssignmentExpressionSyntax assignment)
                {
                    values.Add(assignment.Left);
                    values.Add(assignment.Right.RetrieveExpression(Cast | CastAs | Parenthesize));
                }
                else
                    values.Add(usingNode.Expression.RetrieveExpression(Cast | CastAs | Parenthesize));
            }

            // Null entries are dropped here, including a missing declarator or initializer, and so
            // is any value that is a method call.
            return values.Where(r => r != null && !(r is InvocationExpressionSyntax)).ToList();
        }
    }
}
