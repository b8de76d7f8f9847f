/*
 * Flags equality checks between a GetType() call on an expression whose static type is Nullable<T>
 * and a typeof expression that names a Nullable<T> type. Both visitor entry points lead into
 * ApplyRule. Binary ==/!= passes its two operands directly, while Equals/ReferenceEquals calls are
 * first split into an operand pair by IsTypeEquals or IsObjectEqualsOrReferenceEquals. ApplyRule
 * tries the pair in both orders, checks both types with IsNullableValueType, and reports the whole
 * comparison with the nullable's type argument in the verbose message.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3230CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitBinaryExpressionRule
    {
        public string ErrorCode => "V3230";
        public uint Level => 1;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        public void VisitInvocationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results)
        {

            if (!model.TryGetSymbol(node, out IMethodSymbol symbol))
                return;
            // The name filter is only a quick early exit. The helpers below also check the
            // containing namespace and type, so a user method named Equals on another type passes
            // here but is rejected there.
            if (symbol.Name != "Equals" && symbol.Name != "ReferenceEquals")
                return;

            // Instance Type.Equals is tried first and its receiver becomes the first operand, so
            // `x.GetType().Equals(typeof(int?))` yields the pair (x.GetType(), typeof(int?)).
            if (IsTypeEquals(node, symbol, out ExpressionSyntax firts, out ExpressionSyntax second))
            {
                ApplyRule(model, node, firts, second, results);
            }
            else if (IsObjectEqualsOrReferenceEquals(node, symbol, out firts, out second))
            {
                ApplyRule(model, node, firts, second, results);
            }
        }



        public void VisitBinaryExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            BinaryExpressionSyntax node,
            AnalysisResults results)
        {
            // Only == and != matter here; every other binary operator that reaches this visitor is
            // dropped.
            if (!node.IsKind(SyntaxKind.EqualsExpression) && !node.IsKind(SyntaxKind.NotEqualsExpression))
                return;

            ApplyRule(model, node, node.Left, node.Right, results);
        }

        private void ApplyRule(
            SemanticModelAdapter model,
            ExpressionSyntax originExpr,
            ExpressionSyntax first,
            ExpressionSyntax second,
            AnalysisResults results)
        {
            // The GetType call may be on either side, so `typeof(int?) == x.GetType()` fails the
            // first attempt and matches on the swapped second one, which overwrites the out
            // values.
            if (!TryGetGetTypeCallAndTypeOf(first, second, model, out var getTypeCall, out var typeOf) &&
                    !TryGetGetTypeCallAndTypeOf(second, first, model, out getTypeCall, out typeOf))
                return;

            // The type checked is the static type of the receiver of GetType, not the GetType
            // result; for `int? x`, `x.GetType()` gives Nullable<int> here.
            var realTypeSymbol = model.GetTypeSymbol(getTypeCall.GetCaller());
            if (!IsNullableValueType(realTypeSymbol))
                return;
            // The typeof operand must also resolve to a named Nullable<T>; `typeof(int)` stops the
            // rule here even when the receiver is nullable.
            if (!(model.GetTypeSymbol(typeOf.Type) is INamedTypeSymbol typeSymbol) ||
                    !IsNullableValueType(typeSymbol))
                return;

            if (typeSymbol.TypeArguments.Length != 1)
                return;

            // For `typeof(int?)` the single type argument is int, and its display string fills the
            // verbose template.
            var verboseMessage = string.Format(AnalyzerResources.V3230MessageVerbose,
                                               typeSymbol.TypeArguments[0].ToString());
            results.AppendError(this, 
                                originExpr, 
                                AnalyzerResources.V3230Message, 
                                verboseMessage,
                                verboseMessageTemplate: AnalyzerResources.V3230MessageVerbose);
        }

        private static bool IsTypeEquals(
            InvocationExpressionSyntax invocation,
            IMethodSymbol symbol,
            out ExpressionSyntax arg1,
            out ExpressionSyntax arg2)
        {
            arg1 = null;
            arg2 = null;
            if (symbol == null)
                return false;

            // Only the simple namespace name is compared, so any namespace whose last segment is
            // System passes this test.
            if (symbol.ContainingNamespace?.Name == "System" &&
                symbol.ContainingType?.Name == "Type" &&
                symbol.Name == "Equals")
            {
                if (invocation.ArgumentList.Arguments.Count != 1)
                    return false;

                arg1 = invocation.GetCaller();
                arg2 = invocation.ArgumentList.Arguments[0].Expression;
                return true;
            }

            return false;
        }

        private static bool IsObjectEqualsOrReferenceEquals(
            InvocationExpressionSyntax invocation,
            IMethodSymbol symbol,
            out ExpressionSyntax arg1,
            out ExpressionSyntax arg2)
        {
            arg1 = null;
            arg2 = null;
            if (symbol == null)
                return false;

            var isCall = symbol.ContainingNamespace?.Name == "System" &&
                         symbol.ContainingType?.Name == nameof(Object) &&
                         symbol.Name is "Equals" or "ReferenceEquals";

            if (isCall)
            {
                // Instance object.Equals(obj) also has Object as its containing type but takes one
                // argument, so it is rejected here; only two-argument forms such as
                // object.Equals(a, b) give a pair.
                if (invocation.ArgumentList.Arguments.Count != 2)
                    return false;
                arg1 = invocation.ArgumentList.Arguments[0].Expression;
                arg2 = invocation.ArgumentList.Arguments[1].Expression;
                return true;
            }
            return false;
        }

        private static bool TryGetGetTypeCallAndTypeOf(
            ExpressionSyntax left,
            ExpressionSyntax right,
            SemanticModelAdapter model,
            out ExpressionSyntax getTypeCall,
            out TypeOfExpressionSyntax typeOf)
        {

            getTypeCall = null;
            typeOf = null;

            InvocationExpressionSyntax invocationLeft = null;
            // A plain call like `x.GetType()` is used as it is, and a null-conditional form like
            // `x?.GetType()` is unwrapped to its inner invocation.
            if (left is InvocationExpressionSyntax leftInvocation)
            {
                invocationLeft = leftInvocation;
            }
            else if (left is ConditionalAccessExpressionSyntax leftCondAccess)
            {
                if (leftCondAccess.GetWhenNotNullSkippingConditionalAccess() is InvocationExpressionSyntax invLeft)
                {
                    invocationLeft = invLeft;
                }
            }

            if (invocationLeft != null && IsGetTypeCall(invocationLeft, model))
            {
                // The other side must itself be a typeof expression; anything wrapped around it
                // makes this return false.
                if (right is TypeOfExpressionSyntax typeOfRight)
                {
                    getTypeCall = invocationLeft;
                    typeOf = typeOfRight;
                    return true;
                }
            }

            return false;
        }

        private static bool IsGetTypeCall(InvocationExpressionSyntax invocation, SemanticModelAdapter model)
        {
            var symbol = model.GetSymbol(invocation);
            // The match uses simple names only; when the invocation has no symbol, the
            // null-conditional chain yields false.
            if (symbol?.ContainingNamespace?.Name == "System" &&
                symbol.ContainingType?.Name == nameof(Object) &&
                symbol.Name == "GetType")
                return true;

            return false;
        }

        /// <summary>
        /// The original definition is compared, so any constructed Nullable&lt;T&gt; such as int?
        /// matches, and a null type gives false.
        /// </summary>
        private static bool IsNullableValueType(ITypeSymbol type) =>
            type?.OriginalDefinition.SpecialType == SpecialType.System_Nullable_T;
    }
}
