/*
 * Reports a comparison with null when the compared value's type is a type parameter that is not
 * known to be a reference type. Class and struct visits both call ApplyRule, which walks every
 * node inside the declaration. It picks out ==/!= expressions, ?. accesses and Equals calls tied
 * to System.Object. CheckNodes requires one operand to be the null literal, then hands the other
 * operand to CheckGenericNode, which checks its type and applies the exemptions. ShowError records
 * each reported node in TargetNodes so that a node is reported once per rule instance.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3111CSharpRule : ISingleErrorCodeRule,
        IVisitClassDeclarationRule,
        IVisitStructDeclarationRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => "V3111";

        public uint Level => 3;

        public uint CWEId => 0;

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            ClassDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRule(model, visitInfo, node, results);
        }

        public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            StructDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRule(model, visitInfo, node, results);
        }

        /// <summary>
        /// Skips null input and nodes already in TargetNodes. The error is placed on the whole
        /// comparison or call, and the verbose message embeds the normalized text of the checked
        /// operand.
        /// </summary>
        private void ShowError(SyntaxNode node, SyntaxNode exp, AnalysisResults results)
        {
            if (node == null || exp == null)
                return;

            if (TargetNodes.Any(x => x == node))
                return;

            var msg = AnalyzerResources.V3111Message;
            var verboseMsg = string.Format(AnalyzerResources.V3111VerboseMessage, exp.GetNormalizedText());
            results.AppendError(this, node, msg, verboseMsg);
            TargetNodes.Add(node);
        }

        /// <summary>
        /// Walks the declaration and all its descendants, inspecting each matching node on its own;
        /// nested type declarations are included in the walk.
        /// </summary>
        private void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, TypeDeclarationSyntax body, AnalysisResults results)
        {
            if (body == null)
                return;

            foreach (var node in body.DescendantNodesAndSelf())
            {
                if (node.Kind() == SyntaxKind.EqualsExpression || node.Kind() == SyntaxKind.NotEqualsExpression)
                {
                    var be = (BinaryExpressionSyntax)node;

                    // Null may stand on either side, so the swapped order is tried only when the
                    // first order reported nothing; for null == item the first call fails and the
                    // second reports.
                    if (!CheckNodes(model, be, be.Left, be.Right, results))
                    {
                        CheckNodes(model, be, be.Right, be.Left, results);
                    }
                }
                else if (node.Kind() == SyntaxKind.ConditionalAccessExpression)
                {
                    var cae = (ConditionalAccessExpressionSyntax)node;
                    // A ?. access needs no null literal: the receiver itself is checked, so
                    // item?.ToString() with item of an unconstrained type parameter T is reported.
                    var exp = cae?.Expression?.SkipParenthesize();
                    if (exp != null)
                        CheckGenericNode(model, cae, exp, results);
                }
                else if (node.Kind() == SyntaxKind.InvocationExpression)
                {
                    var ie = (InvocationExpressionSyntax)node;
                    var sym = model.GetSymbol(ie) as IMethodSymbol;

                    if (ie != null && ie.ArgumentList?.Arguments != null && sym != null && sym.Name != null && sym.ContainingType != null)
                    {
                        // Calls are kept only if declared on System.Object, or if a method
                        // returned by GetOverridenMethods belongs to System.Object; all other
                        // calls are skipped.
                        if (!sym.ContainingType.FullName().Equals(typeof(object).FullName, StringComparison.InvariantCulture))
                        {
                            if (!sym.GetOverridenMethods().Any(x => x?.ContainingType?.FullName()?.Equals(typeof(object).FullName, StringComparison.InvariantCulture) == true))
                                continue;
                        }

                        if (sym.Name.Equals("Equals", StringComparison.InvariantCulture))
                        {
                            if (ie.ArgumentList.Arguments.Count == 1)
                            {
                                // For a one-argument call, only a null argument is looked for, and
                                // the other operand is the expression that GetExpression derives
                                // from the call target.
                                if (((CheckNodes(model, ie, ie.ArgumentList.Arguments[0].Expression, ie.Expression?.GetExpression(), results)) == false))
                                    continue;
                            }
                            else if (ie.ArgumentList.Arguments.Count == 2)
                            {
                                // The two-argument form, such as Equals(a, null), is checked in
                                // both orders, as in the binary case.
                                if (!CheckNodes(model, ie, ie.ArgumentList.Arguments[0].Expression, ie.ArgumentList.Arguments[1].Expression, results))
                                    CheckNodes(model, ie, ie.ArgumentList.Arguments[1].Expression, ie.ArgumentList.Arguments[0].Expression, results);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when one, ignoring parentheses, is the null literal and two was
        /// reported; callers use false to decide whether to try the swapped order.
        /// </summary>
        bool CheckNodes(SemanticModelAdapter model, SyntaxNode main, SyntaxNode one, SyntaxNode two, AnalysisResults results)
        {
            if (main == null || one == null || two == null)
                return false;

            if (((one.SkipParenthesize().Kind() == SyntaxKind.NullLiteralExpression) == true))
            {
                if (((CheckGenericNode(model, main, two, results)) == true))
                    return true;
            }

            return false;
        }

        bool CheckGenericNode(SemanticModelAdapter model, SyntaxNode main, SyntaxNode node, AnalysisResults results)
        {
            if (main == null || node == null)
                return false;

            var ns = node.SkipParenthesize();
            var ti = (model.GetTypeSymbol(ns));
            // IsReferenceType false together with kind TypeParameter means T is not constrained to
            // reference types, so a value-type argument is possible.
            if (ti != null && ti.IsReferenceType == false && ti.Kind == SymbolKind.TypeParameter)
            {
                // Operands that contain a default expression anywhere inside are not reported.
                if (ns.DescendantNodesAndSelf().Any(x => x.Kind() == SyntaxKind.DefaultExpression))
                    return false;

                // Comparisons nested inside any call whose method belongs to Debug or Contract are
                // not reported; a null model or symbol gives a null name, which matches neither
                // entry.
                if (main.Ancestors().OfType<InvocationExpressionSyntax>().Any(x => new string[] { typeof(Debug).FullName, typeof(System.Diagnostics.Contracts.Contract).FullName }.Contains(model?.GetSymbol(x)?.ContainingType?.FullName())))
                    return false;

                ShowError(main, ns, results);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Kept for the life of this instance and never cleared; when a nested type's declaration
        /// is visited as well as its enclosing one, both walks reach the same nodes, and this list
        /// stops a second report.
        /// </summary>
        private List<SyntaxNode> TargetNodes { get; set; } = new List<SyntaxNode>();
    }
}
