using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// After a call, the fields and properties the call may change no longer hold the values
        /// tracked for them (see ResetOuterScopeValue for which ones keep them).
        /// </summary>
        public static void ResetOuterScopeVariables(SemanticModelAdapter model, InvocationExpressionSyntax invocation,
            VirtualValuesContainer container, bool isThreadSync)
        {
            if (!(model.GetSymbol(invocation) is IMethodSymbol methodSymbol))
                return;

            foreach (var variable in container.AllVariables.ToList())
            {
                var node = variable.GetNode();
                var symbol = model.GetSymbol(node);
                if (!IsFieldOrProperty(symbol) && variable.GetOwner() == null)
                    continue;
                ResetOuterScopeValue(model, invocation, container, isThreadSync, methodSymbol, symbol, variable.GetOwner(), node, variable.GetValue());
            }
        }

        /// <summary>
        /// Resets the values the evaluation of the node may change: what the calls and object
        /// creations in it may change, and the variables it assigns or increments. Parts that run
        /// only on a condition (after &amp;&amp;, ||, ??, ?:, ?.) count when includeConditionalParts is set.
        /// </summary>
        public static void ResetChangedVariables(SemanticModelAdapter model, SyntaxNode node, VirtualValuesContainer container,
            bool includeConditionalParts = true, bool resetAssignedVariables = true)
        {
            if (node == null)
                return;

            foreach (var part in node.DescendantNodesAndSelf().ToList())
            {
                if (!includeConditionalParts && IsInsideShortCircuitOperator(part, ignoreAndOr: false))
                    continue;

                switch (part)
                {
                    case InvocationExpressionSyntax invocation:
                        var isThreadSync = model.GetSymbol(invocation) is IMethodSymbol { ContainingType: { } type }
                                           && type.ContainingNamespace?.ToDisplayString() == "System.Threading";
                        ResetOuterScopeVariables(model, invocation, container, isThreadSync);
                        break;
                    case ObjectCreationExpressionSyntax objectCreation:
                        ResetChangedVariables(model, objectCreation, container);
                        break;
                    case AssignmentExpressionSyntax assignment when resetAssignedVariables:
                        FindVirtualVariable<IVirtualVariable>(model, container.AllVariables, assignment.Left)?.GetValue().ResetToDefault();
                        break;
                    case PrefixUnaryExpressionSyntax prefix when resetAssignedVariables
                        && (prefix.IsKind(SyntaxKind.PreIncrementExpression) || prefix.IsKind(SyntaxKind.PreDecrementExpression)):
                        FindVirtualVariable<IVirtualVariable>(model, container.AllVariables, prefix.Operand)?.GetValue().ResetToDefault();
                        break;
                    case PostfixUnaryExpressionSyntax postfix when resetAssignedVariables
                        && (postfix.IsKind(SyntaxKind.PostIncrementExpression) || postfix.IsKind(SyntaxKind.PostDecrementExpression)):
                        FindVirtualVariable<IVirtualVariable>(model, container.AllVariables, postfix.Operand)?.GetValue().ResetToDefault();
                        break;
                }
            }
        }

        /// <summary>
        /// When a variable changes, the values known for its members (`a.b`, `a.b.c`, `a[i]` after
        /// `a` changes) no longer hold.
        /// </summary>
        public static void ResetDependentProperties(SemanticModelAdapter model, ExpressionSyntax changed, VirtualValuesContainer container)
        {
            if (changed == null)
                return;
            foreach (var variable in container.AllVariables.ToList())
            {
                for (var owner = variable.GetOwner(); owner != null; owner = GetOwner(owner))
                {
                    if (AreNodesEqual(model, owner, changed))
                    {
                        variable.GetValue().ResetToDefault();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A reference that gets a new object loses the places it was last accessed and checked at.
        /// </summary>
        public static void ResetLastAccessAndLastNullCheckNode(SemanticModelAdapter model, ExpressionSyntax expression, VirtualValuesContainer container)
        {
            var variable = FindVirtualVariable<ReferenceVariable>(model, container.ReferenceVariables, expression);
            if (variable == null)
                return;
            variable.Value.LastAccessNode = null;
            variable.Value.LastNullCheck = null;
        }

        /// <summary>
        /// A tainted value that came from a parameter: the use is recorded on the parameter, so that
        /// the callers learn that what they pass is used so.
        /// </summary>
        internal static void AppendUtilizationForRelatedParameters(IEnumerable<TaintAnnotation> taintAnnotations, SemanticModelAdapter model,
            VirtualValuesContainer container, System.Func<VariableAnnotation<UtilizationEventType>> createAnnotation)
        {
            foreach (var taint in taintAnnotations)
            {
                if (!(taint.OriginatingNode is ParameterSyntax parameter))
                    continue;
                foreach (var variable in container.AllVariables.Where(variable => variable.GetNode() == parameter))
                    variable.GetValue().AppendUtilizationEvent(createAnnotation());
            }
        }

        /// <summary>
        /// A loop whose body makes many calls is walked without following the calls again on each
        /// pass (as for a call body, more than MAX_INVOCATIONS_FOR_INTERPROCEDURAL calls).
        /// </summary>
        private static bool ShouldOptimizeLoopEvaluation(SyntaxNode loopNode) =>
            loopNode.DescendantNodes().CountOfTypeLargerThan<InvocationExpressionSyntax>(VirtualValuesEvaluator.MAX_INVOCATIONS_FOR_INTERPROCEDURAL);

        /// <summary>
        /// Whether the declaration declares the variable and the list holds no variable for the
        /// declaration yet: then newVar is a new variable of the same kind for it (with the value
        /// given, or one that knows nothing).
        /// </summary>
        private static bool FindMatchingVariable<T1, T2>(T1 variable, SyntaxNode declaration, SemanticModelAdapter model,
            List<IVirtualVariable> virtualVariables, System.Func<T2> newVirtVal, out IVirtualVariable newVar)
            where T1 : IVirtualVariable
            where T2 : IVirtualValue
        {
            newVar = null;
            var symbol = model.GetSymbol(variable.GetNode());
            if (symbol == null || !SymbolEqualityComparer.Default.Equals(model.GetDeclaredSymbol(declaration), symbol))
                return false;
            if (virtualVariables.Any(known => known.GetNode() == declaration && known is T1))
                return false;
            newVar = CreateVariablesForNode(declaration, model, newVirtVal != null ? newVirtVal() : null).OfType<T1>().FirstOrDefault();
            return newVar != null;
        }
    }
}
