using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator
    {
        /// <summary>
        /// Applies a binary operation to each pair of operand variables of the same kind (integer
        /// with integer, reference with reference, ...): the results go into the node's variables.
        /// </summary>
        private void CompareAndDoOperation(BinaryExpressionSyntax node, List<IVirtualVariable> nodeVariables,
            List<IVirtualVariable> leftVariables, List<IVirtualVariable> rightVariables,
            Action<BinaryExpressionSyntax, List<IVirtualVariable>, IVirtualVariable, IVirtualVariable> operation)
        {
            if (leftVariables == null || rightVariables == null)
                return;
            foreach (var left in leftVariables)
            {
                foreach (var right in rightVariables)
                {
                    if (left.GetType() == right.GetType() && !(left is DummyVariable))
                        operation(node, nodeVariables, left, right);
                }
            }
        }

        /// <summary>
        /// Whether a value the expression evaluated to is tainted: gives where the taint came from
        /// and how it has been sanitized.
        /// </summary>
        private static bool TransferTaintAnnotation(Dictionary<SyntaxNode, List<IVirtualVariable>> results, ExpressionSyntax expression,
            out SyntaxNode taintSource, out SanitizationType sanitizationType)
        {
            taintSource = null;
            sanitizationType = SanitizationType.None;
            if (expression == null || !results.TryGetValue(expression.SkipParenthesize(), out var variables) || variables == null)
                return false;
            var taint = variables.SelectMany(variable => variable.GetValue().Annotations).OfType<TaintAnnotation>().FirstOrDefault();
            if (taint == null)
                return false;
            taintSource = taint.OriginatingNode;
            sanitizationType = taint.SanitizationType;
            return true;
        }

        private static bool TransferTaintAnnotation(SemanticModelAdapter model, Dictionary<SyntaxNode, List<IVirtualVariable>> results,
            ExpressionSyntax expression, out SyntaxNode taintSource, out SanitizationType sanitizationType) =>
            TransferTaintAnnotation(results, expression, out taintSource, out sanitizationType);

        /// <summary>
        /// A call whose body is not followed may change any field or property its code reaches:
        /// what was known of them before the call no longer holds after it.
        /// </summary>
        private void WriteInterproceduralMessages(SyntaxNode node)
        {
            if (node is InvocationExpressionSyntax invocation)
                VirtualValuesUtils.ResetOuterScopeVariables(Model, invocation, Container, false);
        }

        /// <summary>
        /// The values a followed call returns become the values of the call's node.
        /// </summary>
        private void AppendInterprocResults(ExpressionSyntax expression, ISymbol invokedSymbol, SyntaxNode bodySyntax, List<IVirtualVariable> variables)
        {
            if (Results.TryGetValue(bodySyntax, out var known))
                known.AddRange(variables);
            else
                Results.Add(bodySyntax, variables);
        }
    }
}
