using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Whether the expression names a variable (`x`, `this.x`, `a.b.c`) rather than computing a value.
        /// </summary>
        public static bool IsNodeAVariable(this SyntaxNode node)
        {
            switch (node)
            {
                case ParenthesizedExpressionSyntax parenthesized:
                    return parenthesized.Expression.IsNodeAVariable();
                case IdentifierNameSyntax:
                    return true;
                case MemberAccessExpressionSyntax memberAccess:
                    return memberAccess.Expression is ThisExpressionSyntax || memberAccess.Expression.IsNodeAVariable();
                default:
                    return false;
            }
        }

        private static bool IsStringMethodCall(SyntaxNode node, string methodName) =>
            node.SkipParenthesize() is InvocationExpressionSyntax { Expression: MemberAccessExpressionSyntax memberAccess }
            && memberAccess.Name.Identifier.ValueText == methodName
            && memberAccess.Expression.ToString() is "string" or "String" or "System.String";

        /// <summary>
        /// A call of string.IsNullOrEmpty.
        /// </summary>
        public static bool IsIsNullOrEmpty(this SyntaxNode node) => IsStringMethodCall(node, nameof(string.IsNullOrEmpty));

        /// <summary>
        /// A call of string.IsNullOrWhiteSpace.
        /// </summary>
        public static bool IsIsNullOrWhiteSpace(this SyntaxNode node) => IsStringMethodCall(node, nameof(string.IsNullOrWhiteSpace));

        /// <summary>
        /// Whether the node is the object a conditional access is made on (`a` in `a?.b`).
        /// </summary>
        public static bool IsLeftPartOfConditionalAccess(SyntaxNode node) =>
            node?.ParentSkippingParenthesized() is ConditionalAccessExpressionSyntax conditionalAccess
            && conditionalAccess.Expression.Contains(node);

        /// <summary>
        /// The object a method is called on (`a` in `a.M()` and in `a?.M()`), null when it is called
        /// without one.
        /// </summary>
        public static ExpressionSyntax GetCaller(this SyntaxNode node) =>
            node is InvocationExpressionSyntax { Expression: MemberAccessExpressionSyntax memberAccess }
                ? memberAccess.Expression
                : node is InvocationExpressionSyntax { Expression: MemberBindingExpressionSyntax, Parent: ConditionalAccessExpressionSyntax conditionalAccess }
                    ? conditionalAccess.Expression
                    : node is MemberAccessExpressionSyntax access ? access.Expression : null;

        /// <summary>
        /// The type that declares the called method.
        /// </summary>
        public static ITypeSymbol GetOwnerTypeSymbol(this InvocationExpressionSyntax invocation, SemanticModelAdapter model) =>
            (model.GetSymbol(invocation) as IMethodSymbol)?.ContainingType;

        public static string GetMethodName(this InvocationExpressionSyntax invocation) =>
            invocation.Expression switch
            {
                MemberAccessExpressionSyntax memberAccess => memberAccess.Name.Identifier.ValueText,
                MemberBindingExpressionSyntax memberBinding => memberBinding.Name.Identifier.ValueText,
                SimpleNameSyntax name => name.Identifier.ValueText,
                _ => invocation.Expression.ToString()
            };

        /// <summary>
        /// The attributes of every attribute list of the member.
        /// </summary>
        public static IEnumerable<AttributeSyntax> GetAllAttributes(this MemberDeclarationSyntax member) =>
            member.AttributeLists.SelectMany(list => list.Attributes);

        /// <summary>
        /// The statements that follow the node in its block.
        /// </summary>
        public static IEnumerable<SyntaxNode> EnumerateSiblingsAfterNode(this SyntaxNode node) =>
            node.Parent?.ChildNodes().SkipWhile(sibling => sibling != node).Skip(1) ?? Enumerable.Empty<SyntaxNode>();

        /// <summary>
        /// The declaration, in the analyzed sources, of what the node names.
        /// </summary>
        public static SyntaxNode GetDeclaringSyntax(this SyntaxNode node, SemanticModelAdapter model) =>
            model.GetSymbol(node)?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();

        /// <summary>
        /// Whether the called method leaves every state as it was: true when its body, in the
        /// sources, assigns nothing but its own locals and calls nothing; false when it assigns a
        /// field, a property or a ref/out parameter; null when it cannot be told (no body, or calls).
        /// </summary>
        public static bool? IsImmutableStateMethod(this SemanticModelAdapter model, InvocationExpressionSyntax invocation)
        {
            if (!(model.GetSymbol(invocation) is IMethodSymbol method))
                return null;
            if (method.ContainingType?.SpecialType == SpecialType.System_String || method.ContainingType?.ToDisplayString() == "System.Math")
                return true;
            var body = method.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
            if (body == null)
                return null;
            var bodyModel = model.GetModelAdapter(body);
            if (bodyModel == null)
                return null;
            foreach (var changed in ChangedVariablesCollector.Collect(bodyModel, body, true, false))
            {
                if (!(bodyModel.GetSymbol(changed) is ILocalSymbol))
                    return false;
            }
            return body.DescendantNodes().OfType<InvocationExpressionSyntax>().Any() ? (bool?)null : true;
        }

        /// <summary>
        /// Whether two calls of the method one after the other give the same result: it changes
        /// no state and reads no state another call could change (a field or property that is
        /// not read-only); null when it cannot be told.
        /// </summary>
        public static bool? IsReentrantMethod(this SemanticModelAdapter model, InvocationExpressionSyntax invocation)
        {
            if (invocation == null)
                return null;
            var immutable = IsImmutableStateMethod(model, invocation);
            if (immutable != true)
                return immutable;
            var method = (IMethodSymbol)model.GetSymbol(invocation);
            var body = method.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
            if (body == null)
                return true;
            var bodyModel = model.GetModelAdapter(body);
            return !body.DescendantNodes().OfType<IdentifierNameSyntax>().Any(identifier =>
                bodyModel.GetSymbol(identifier) is IFieldSymbol { IsReadOnly: false, IsConst: false } or IPropertySymbol { IsReadOnly: false });
        }
    }
}
