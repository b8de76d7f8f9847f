/*
 * Checks IDisposable classes for variable declarators that no node reached from their Dispose
 * method matches. VisitClassDeclaration picks a block-bodied Dispose, preferring the parameterless
 * one and falling back to Dispose(bool), and stops if neither exists. CheckFieldsDeclaration
 * removes the declarators matched by the nodes in that method, by the nodes one call deeper and by
 * the method's using values. It records the rest into the box's Accumulate list and ResultLevel,
 * and AppendError runs afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3073CSharpRule : DisposeFunctionCSharpRuleBase, IVisitClassDeclarationRule
    {
        public const string errorCode = "V3073";

        public override AnalyzerType AnalyzerType => AnalyzerType.General;

        public override string ErrorCode => errorCode;

        public override uint Level => 0;

        public override uint CWEId => 0;

        public void VisitClassDeclaration(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            var currentSymbol = model.GetSymbol(node) as ITypeSymbol;
            // A null symbol ends the visit, and only IDisposable classes go on, so a class that
            // implements only IAsyncDisposable is skipped.
            if (currentSymbol == null || !currentSymbol.IsSubclassOf(model, "System", "IDisposable"))
                return;

            var box = GetInfoClass(model, node, currentSymbol);

            // The first parameterless Dispose in AllMethods whose first declaring syntax is a
            // method declaration with a block body is taken. Expression-bodied and abstract
            // methods have a null Body and are passed over.
            var disposeMethodSymbol = box.AllMethods.Value
                .Where(m => m.Kind == SymbolKind.Method && m.Name == "Dispose" && m.Parameters.Length == 0)
                .Select(m => m.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax())
                .Where(d => (d as MethodDeclarationSyntax)?.Body != null)
                .FirstOrDefault() as MethodDeclarationSyntax;

            if (disposeMethodSymbol == null)
            {
                // The fallback takes a Dispose with exactly one parameter whose type's FullName()
                // equals typeof(bool).FullName, "System.Boolean", which is the Dispose(bool)
                // shape.
                disposeMethodSymbol = box.AllMethods.Value
                .Where(m => m.Kind == SymbolKind.Method && m.Name == "Dispose")
                .Where(m =>
                {
                    if (m.Parameters.Length == 1)
                        return m.Parameters[0].Type.FullName() == typeof(bool).FullName;

                    return false;
                })
                .Select(m => m.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax())
                .Where(d => (d as MethodDeclarationSyntax)?.Body != null)
                .FirstOrDefault() as MethodDeclarationSyntax;

                // Without a block-bodied Dispose of either shape, nothing is checked or reported.
                if (disposeMethodSymbol == null)
                    return;
            }

            CheckFieldsDeclaration(box, disposeMethodSymbol, results);

            AppendError(box, AnalyzerResources.V3073Message, results);
        }

        private void CheckFieldsDeclaration(BoxDisposableCSharp box, MethodDeclarationSyntax disposeMethodSymbol, AnalysisResults results)
        {
            var varDeclarators = GetAllVariableDeclarators(box);

            var dispMethodSubInvocationExpr = GetSubInvocationExpressions(box, disposeMethodSymbol);

            foreach (var invocationExpression in dispMethodSubInvocationExpr)
            {
                MethodDeclarationSyntax invocationExprMethodSymbol = null;
                // When CheckDescendantMethod resolves a call to a method declaration, the nodes
                // inside that method also clear declarators. This covers work done one call deep;
                // calls made from that method are not followed.
                if (invocationExpression is InvocationExpressionSyntax ie && CheckDescendantMethod(box, invocationExpression as InvocationExpressionSyntax, out invocationExprMethodSymbol))
                {
                    var ss = GetSubInvocationExpressions(box, invocationExprMethodSymbol);

                    foreach (var v in ss)
                        RemoveVariableDeclarators(box, varDeclarators, v);
                }

                // Every node, including the calls already followed above, is also matched on its
                // own.
                RemoveVariableDeclarators(box, varDeclarators, invocationExpression);
            }

            foreach (var variableDeclaratorInfo in varDeclarators)
            {
                // The level is Exp when the member is uninitialized or when
                // CheckInvocationAndUsing accepts some invocation in AllInvocations, and Default
                // otherwise. Unlike V3072CSharpRule, such a match does not remove the declarator;
                // it only selects Exp.
                var level = !variableDeclaratorInfo.IsInitialized
                    || box.AllInvocations.Value.Any(id => variableDeclaratorInfo.ForeachValue(value => CheckInvocationAndUsing(box, variableDeclaratorInfo, id)))
                        ? HelpLevel.Exp
                        : HelpLevel.Default;

                AccumulatedError(box, variableDeclaratorInfo, disposeMethodSymbol, results, (uint)level);
            }
        }

        /// <summary>
        /// Joins the member nodes that GetMemberNodes finds in the method, using the Method and
        /// AlwaysParseArguments options, with the values of every using statement inside it. A
        /// member placed in a using within Dispose can therefore clear its declarator just like a
        /// called member.
        /// </summary>
        private static IEnumerable<SyntaxNode> GetSubInvocationExpressions(BoxDisposableCSharp box, MethodDeclarationSyntax declaringDescendantMethod)
        {
            return box.Model
                .GetMemberNodes(declaringDescendantMethod, SyntaxNodeUtils.FindMemberOptions.Method | SyntaxNodeUtils.FindMemberOptions.AlwaysParseArguments)
                .Concat(declaringDescendantMethod.DescendantNodes().OfType<UsingStatementSyntax>().SelectMany(us => DisposableCSharpRuleBase.GetUsingValues(us)));
        }

        private void AccumulatedError(BoxDisposableCSharp box, VariableDeclaratorInfo variableDeclaratorInfo, MethodDeclarationSyntax disposeMethodSymbol, AnalysisResults results, uint level)
        {
            // The member's identifier token is taken from the declarator or the property, and
            // stays default when neither is present.
            SyntaxToken token = default;

            if (variableDeclaratorInfo.VariableDeclarator != null)
                token = variableDeclaratorInfo.VariableDeclarator.Identifier;
            else if (variableDeclaratorInfo.PropertyDeclaration != null)
                token = variableDeclaratorInfo.PropertyDeclaration.Identifier;

            box.Accumulate.Add(token);
            // ResultLevel keeps the minimum of its current value and each level passed. For
            // example, 1 and then 0 give 0, while 0 and then 1 stay 0.
            box.ResultLevel = Math.Min(box.ResultLevel, level);
        }
    }
}
