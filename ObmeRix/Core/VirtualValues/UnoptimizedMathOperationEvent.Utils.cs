using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class UnoptimizedMathOperationEvent : OptimizationEvent
    {
        /// <summary>
        /// Groups hold operators of equal precedence; only the group containing an operation is
        /// searched, and list order matters only for which group FirstOrDefault returns.
        /// </summary>
        private static List<List<SyntaxKind>> _mathOperationGroupsByPriority = new List<List<SyntaxKind>>
        {
            // Multiplication first, division second
            new List<SyntaxKind>
            {
                SyntaxKind.MultiplyExpression,
                SyntaxKind.DivideExpression
            },
            // Addition first, substraction second
            new List<SyntaxKind>
            {
                SyntaxKind.AddExpression,
                SyntaxKind.SubtractExpression
            },
        };

        /// <summary>
        /// Flags chains like v * 2f * 3f, where a non-base left value is combined twice with
        /// base-type values and the base values could be grouped first.
        /// </summary>
        public static void AppendIfNecessary(BinaryExpressionSyntax operation, SemanticModelAdapter model, System.Action appendEventFunc)
        {
            // Check that mathOperation contains an oparation
            var group = _mathOperationGroupsByPriority.FirstOrDefault(g => g.Contains(operation.Kind()));
            if (group == null)
            {
                return;
            }

            // Check that the type of left value is complex
            var leftType = model.GetTypeSymbol(operation.Left);
            if (leftType == null)
            {
                return;
            }

            // Check that the type of right value isn't complex
            var rightType = model.GetTypeSymbol(operation.Right);
            if (rightType == null)
            {
                return;
            }

            // When the left side is itself a binary expression this node is the outer link of a
            // chain, so only the innermost operation reports it once.
            var skipped = operation.Left.SkipParenthesizeCastAndAs<ExpressionSyntax>();
            if (skipped is BinaryExpressionSyntax)
            {
                return;
            }

            // The left value must be a non-base type and the right a base type; e.g. vector *
            // float qualifies, float * vector does not.
            if (!leftType.IsBaseType() && rightType.IsBaseType())
            {
                // Check that operation is child of another BinExpr
                if (operation.ParentSkippingParenthesized() is BinaryExpressionSyntax expressionSyntax)
                {
                    // Check that parent binary expression has same set of operation
                    if (group.Contains(expressionSyntax.Kind()))
                    {
                        // Check that type of right value of the parent is not complex
                        var parentRightValueType = model.GetTypeSymbol(expressionSyntax.Right);
                        if (parentRightValueType == null)
                            return;

                        if (parentRightValueType.IsBaseType())
                        {
                            appendEventFunc();
                        }
                    }
                }
            }
        }
    }
}
