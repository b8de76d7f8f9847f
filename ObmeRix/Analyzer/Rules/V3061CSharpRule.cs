/*
 * Reports parameters of methods, parenthesized lambdas and anonymous methods whose value is
 * overwritten before it is read. Each visitor passes its parameter list and body to
 * ApplyRuleV3061. That method asks ApplyRuleV3061_Impl for the offending pairs and appends one
 * error per pair. The implementation finds the first reference to each parameter in the body. It
 * keeps the parameter only when that reference is the target of a plain assignment whose right
 * side does not use the parameter. It then drops ref/out parameters, assignments inside branches
 * or loops that the IsIncorrect helpers clear, parameters that data flow shows as captured or
 * cannot analyze, and references preceded by conditional-compilation directives.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using System;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3061CSharpRule : ISingleErrorCodeRule,
                                   IVisitMethodDeclarationRule,
                                   IVisitParenthesizedLambdaExpressionRule,
                                   IVisitAnonymousMethodExpressionRule
    {
        public const string errorCode = "V3061";
        private const uint defaultLevel = 1;
        private uint level = defaultLevel;

        /// <summary>
        /// Preprocessor trivia kinds that AreConditionalTrivia looks for; finding any of them
        /// before the reference suppresses the report.
        /// </summary>
        private static readonly SyntaxKind[] ConditionalDirectives = new[]
        {
            SyntaxKind.IfDirectiveTrivia,
            SyntaxKind.ElseDirectiveTrivia,
            SyntaxKind.ElifDirectiveTrivia,
            SyntaxKind.EndIfDirectiveTrivia
        };

        /// <summary>
        /// Pairs a parameter with its first identifier reference in the body; that identifier is
        /// also a node the error is attached to.
        /// </summary>
        private struct ParamNodePair
        {
            public ParameterSyntax Param { get; set; }
            public IdentifierNameSyntax Node { get; set; }
        }

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => level;

        public uint CWEId => 0;

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRuleV3061(model, node.ParameterList.Parameters.ToList(), node.Body, results);
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            ApplyRuleV3061(model, node.ParameterList.Parameters.ToList(), node.Body, results);
        }

        public void VisitAnonymousMethodExpression(SemanticModelAdapter model, VisitInfo visitInfo, AnonymousMethodExpressionSyntax node, AnalysisResults results)
        {
            // An anonymous method written without a parameter list has a null ParameterList, so
            // the parameter list passed on is null and ApplyRuleV3061 returns early.
            ApplyRuleV3061(model, node.ParameterList?.Parameters.ToList(), node.Body, results);
        }

        public void ApplyRuleV3061(SemanticModelAdapter model, List<ParameterSyntax> parameters, SyntaxNode body, AnalysisResults results)
        {
            // Body is null for a method without a block body, such as an expression-bodied or
            // abstract method, so those are never checked.
            if (parameters is null || body is null)
            {
                return;
            }

            if (ApplyRuleV3061_Impl(model, parameters, body, out var errNodesList))
            {
                foreach (var paramNode in errNodesList)
                {
                    // Both the reference and the parameter declaration are attached to the error,
                    // and the verbose message is filled with the parameter name.
                    results.AppendError(this, new List<SyntaxNode> { paramNode.Node, paramNode.Param }, AnalyzerResources.V3061Message, string.Format(AnalyzerResources.V3061VerboseMessage, paramNode.Param.Identifier.ValueText));
                }
            }
        }

        private bool ApplyRuleV3061_Impl(SemanticModelAdapter model, List<ParameterSyntax> parameters, SyntaxNode body, out List<ParamNodePair> errNodesList)
        {
            errNodesList = new List<ParamNodePair>();

            // Built once in document order; the first-reference lookup, the directive scan and the
            // if-statement check all depend on this ordering.
            var bodyNodes = body.DescendantNodes().ToList();

            foreach (var pnPair in GetParamNodeList(model, parameters, bodyNodes))
            {
                // Skip unless the first reference is the left side of a plain '=' whose right side
                // does not mention the parameter. For example, p = p + 1 reads p first and is
                // skipped, while p = 5 passes. A compound form such as p += 1 fails the
                // SimpleAssignmentExpression test.
                if (!pnPair.Node.Parent.IsKind(SyntaxKind.SimpleAssignmentExpression)
                    || pnPair.Node.Parent is not AssignmentExpressionSyntax assign
                    || assign.Left != pnPair.Node
                    || assign.Right.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().Any(p => SyntaxNodeUtils.CompareExpressions(model, pnPair.Node, p, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)))
                {
                    continue;
                }

                // Assigning a ref or out parameter is visible to the caller, so such writes are
                // not reported.
                if (pnPair.Param.Modifiers.Any(p => p.IsKind(SyntaxKind.RefKeyword) || p.IsKind(SyntaxKind.OutKeyword)))
                {
                    continue;
                }

                // If UpToKind returns one of these branch or loop statements for the assignment, a
                // kind-specific helper decides whether the report stands.
                var branchNode = assign.UpToKind(SyntaxKind.IfStatement,
                                                 SyntaxKind.SwitchStatement,
                                                 SyntaxKind.TryStatement,
                                                 SyntaxKind.WhileStatement,
                                                 SyntaxKind.ForStatement,
                                                 SyntaxKind.ForEachStatement,
                                                 SyntaxKind.ForEachVariableStatement);

                if (branchNode != null)
                {
                    // Starts as true, so a returned kind without a matching case still goes on to
                    // the remaining checks.
                    bool isIncorrect = true;

                    switch (branchNode.Kind())
                    {
                        case SyntaxKind.IfStatement:
                            isIncorrect = IsIncorrectCorrectIfStatement(model, branchNode as IfStatementSyntax, pnPair.Node, bodyNodes);
                            break;
                        case SyntaxKind.TryStatement:
                            isIncorrect = IsIncorrectTryStatement(model, branchNode as TryStatementSyntax, pnPair.Node);
                            break;
                        case SyntaxKind.SwitchStatement:
                            isIncorrect = IsIncorrectSwitchStatement(model, branchNode as SwitchStatementSyntax, pnPair.Node);
                            break;
                        case SyntaxKind.ForEachStatement:
                        case SyntaxKind.ForEachVariableStatement:
                            // Loop helpers see only the loop's statement body. An assignment in a
                            // for header or foreach expression is not among those nodes, so the
                            // helper returns false and the parameter is skipped.
                            isIncorrect = IsIncorrectCicleBody(model, (branchNode as CommonForEachStatementSyntax)?.Statement?.DescendantNodes(), pnPair.Node);
                            break;
                        case SyntaxKind.ForStatement:
                            isIncorrect = IsIncorrectCicleBody(model, (branchNode as ForStatementSyntax)?.Statement?.DescendantNodes(), pnPair.Node);
                            break;
                        case SyntaxKind.WhileStatement:
                            isIncorrect = IsIncorrectCicleBody(model, (branchNode as WhileStatementSyntax)?.Statement?.DescendantNodes(), pnPair.Node);
                            break;
                        default:
                            break;
                    }

                    if (!isIncorrect)
                    {
                        continue;
                    }
                }

                // IsClosedObject yields null when no data-flow result is available; comparing with
                // == false treats null like a capture, so a report needs a definite false.
                if (IsClosedObject(model, pnPair) == false && !AreConditionalTrivia(bodyNodes, pnPair.Node))
                {
                    errNodesList.Add(new ParamNodePair { Param = pnPair.Param, Node = pnPair.Node });
                }
            }

            return errNodesList.Count != 0;
        }

        private List<ParamNodePair> GetParamNodeList(SemanticModelAdapter model, List<ParameterSyntax> parameters, List<SyntaxNode> bodyNodes)
        {
            var paramNodeList = new List<ParamNodePair>(parameters.Count);

            if (parameters.Count != 0)
            {
                // Collected once and shared by every parameter lookup so each one scans the same
                // ordered identifiers.
                var identifiersInMethodBody = bodyNodes.OfType<IdentifierNameSyntax>().ToList();

                foreach (var param in parameters)
                {
                    var paramFirstNode = GetParamFirstNode(model, param, identifiersInMethodBody);
                    // A parameter that is never referenced in the body produces no pair and so is
                    // never reported here.
                    if (paramFirstNode != null)
                    {
                        paramNodeList.Add(new ParamNodePair { Node = paramFirstNode, Param = param });
                    }
                }
            }

            return paramNodeList;
        }

        private IdentifierNameSyntax GetParamFirstNode(SemanticModelAdapter model, ParameterSyntax param, List<IdentifierNameSyntax> identifiersInMethodBody)
        {
            var symbolParam = model.GetSymbol(param);
            if (symbolParam is null)
            {
                return null;
            }

            // The list is in document order, so FirstOrDefault gives the earliest reference. The
            // match is by symbol, so an identifier of the same name bound to another symbol is
            // ignored.
            return identifiersInMethodBody.FirstOrDefault(p => model.GetSymbol(p).EqualsSymbol(symbolParam));
        }

        private bool AreConditionalTrivia(List<SyntaxNode> bodyNodes, SyntaxNode last)
        {
            // Scans the nodes that precede the reference in preorder. Enclosing nodes precede
            // their children, and their trivia counts too, so a directive anywhere inside an
            // enclosing statement of the body suppresses the report.
            return bodyNodes.TakeWhile(p => p != last).Any(p => p.DescendantTrivia().Any(s => ConditionalDirectives.Any(q => s.IsKind(q))));
        }

        private bool? IsClosedObject(SemanticModelAdapter model, ParamNodePair paramNode)
        {
            // The analysis covers only the reference itself; the pair is kept for reporting only
            // when the symbol is not found among the captured variables.
            var dataFlow = model.AnalyzeDataFlow(paramNode.Node);
            if (dataFlow is null)
            {
                return null;
            }

            return dataFlow.Captured.Any(p => p.EqualsSymbol(model.GetSymbol(paramNode.Node)));
        }

        /// <summary>
        /// Returns false, clearing the report, when the then-branch or an existing else branch is
        /// not a block. Otherwise it reports only if the body has no reference to the parameter
        /// outside this if statement and the parameter is read after the assignment inside a branch
        /// block. Example: if (c) { p = 1; Use(p); } with no other use of p is reported, but adding
        /// Use(p) after the if clears it.
        /// </summary>
        private bool IsIncorrectCorrectIfStatement(SemanticModelAdapter model, IfStatementSyntax node, IdentifierNameSyntax identifier, List<SyntaxNode> bodyNodes)
        {
            var body = node.Statement as BlockSyntax;
            var elseBody = node.Else?.Statement as BlockSyntax;
            if (body is null
                || (elseBody is null && node.Else is not null))
            {
                return false;
            }

            var usedAtBody = IsUsedAtNodesAfterNode(model, body.DescendantNodes(), identifier);
            // With no else branch, elseBody is null and IsUsedAtNodesAfterNode returns false for
            // it.
            var usedAtElse = IsUsedAtNodesAfterNode(model, elseBody?.DescendantNodes(), identifier);

            return !bodyNodes.Except(node.DescendantNodesAndSelf()).OfType<IdentifierNameSyntax>().Any(p => SyntaxNodeUtils.CompareExpressions(model, p, identifier, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)) && (usedAtBody || usedAtElse);
        }

        private bool IsIncorrectTryStatement(SemanticModelAdapter model, TryStatementSyntax node, IdentifierNameSyntax identifier)
        {
            var usedAtTryBlock = IsUsedAtNodesAfterNode(model, node.Block?.DescendantNodes(), identifier);
            var usedAtCatchBlock = node.Catches.Any(p => IsUsedAtNodesAfterNode(model, p.Block?.DescendantNodes(), identifier));
            var usedAtFinallyBlock = IsUsedAtNodesAfterNode(model, node.Finally?.Block?.DescendantNodes(), identifier);

            // Reports when the value is read after the assignment within the try block itself. It
            // also reports when exactly one of "some catch clause" and "the finally block" reads
            // it after the assignment. Each block is searched on its own, so a block that does not
            // contain the assignment contributes false.
            return usedAtTryBlock || (usedAtFinallyBlock && !usedAtCatchBlock) || (usedAtCatchBlock && !usedAtFinallyBlock);
        }

        private bool IsIncorrectSwitchStatement(SemanticModelAdapter model, SwitchStatementSyntax node, IdentifierNameSyntax identifier)
        {
            // Reports when any section reads the parameter after the assignment inside that same
            // section.
            return node.Sections.Any(p => IsUsedAtNodesAfterNode(model, p.DescendantNodes(), identifier));
        }

        private bool IsIncorrectCicleBody(SemanticModelAdapter model, IEnumerable<SyntaxNode> nodes, IdentifierNameSyntax identifier)
        {
            return IsUsedAtNodesAfterNode(model, nodes, identifier);
        }

        private bool IsUsedAtNodesAfterNode(SemanticModelAdapter model, IEnumerable<SyntaxNode> nodes, IdentifierNameSyntax identifier)
        {
            if (nodes is null)
            {
                return false;
            }

            // Drops every node up to and including the identifier, then looks for a later
            // expression equal by value to it. If the identifier is not among the nodes, SkipWhile
            // consumes everything and the result is false.
            return nodes.SkipWhile(p => p != identifier)
                        .Skip(1)
                        .OfType<ExpressionSyntax>()
                        .Any(p => SyntaxNodeUtils.CompareExpressions(model, p, identifier, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways));
        }
    }
}
