/*
 * Reports boolean sub-expressions that the virtual-value evaluator finds to be constant, as error
 * V3063. A boolean binary expression with no enclosing collection becomes the root: it stores a
 * list in its visit tag and hooks AfterInitialBinaryExpression. Nested binary, identifier,
 * member-access, prefix-unary and invocation nodes find that list through the parent container and
 * pass through ApplyRule. ApplyRule filters out constants, literals, assert and debug contexts,
 * evaluates what is left and records (node, value) pairs. When the root's visit ends, the
 * innermost recorded nodes are reported and the Disable flag, which several visits set, is
 * cleared.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Implements one visit interface per node kind it evaluates; per-root state lives in visit
    /// tags keyed by this instance, and Disable is the only mutable property.
    /// </summary>
    public class V3063CSharpRule : ISingleErrorCodeRule,
        IVisitBinaryExpressionRule, IVisitIdentifierNameRule,
        IVisitPrefixUnaryExpressionRule, IVisitMemberAccessExpressionRule,
        IVisitArgumentListRule, IVisitInvocationExpressionRule, IDisableableRule
    {
        public const string errorCode = "V3063";
        private const uint CWEIdAlwaysTrue = 571; // CWE-571 : Expression is Always True 
        private const uint CWEIdAlwaysFalse = 570; // CWE-570 : Expression is Always False 
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType { get; } = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General;
        /// <summary>
        /// Set by the root visit for expressions with #if/#else/#endif trivia, assert call
        /// arguments or more than 20 nested binary expressions, and by member-access visits;
        /// AfterInitialBinaryExpression and EnableRule reset it to false.
        /// </summary>
        public bool Disable { get; set; }
        public string ErrorCode => errorCode;
        public uint Level => 2;
        /// <summary>
        /// Returns 0; each report instead passes CWE 571 or 570 explicitly, chosen by the evaluated
        /// value.
        /// </summary>
        public uint CWEId => 0;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            // A non-null list means an enclosing root binary expression is collecting results, so
            // this node is just another candidate for ApplyRule.
            var evaluatedNodesContainer = visitInfo.ParentContainer.GetLastTag<List<Tuple<SyntaxNode, bool>>>(this);
            if (evaluatedNodesContainer != null)
            {
                ApplyRule(node, model, evaluatedNodesContainer, visitInfo.ParentContainer, visitInfo);
                return;
            }

            // Only operators accepted by IsBoolOperation start a new root; other binary
            // expressions outside a root are ignored.
            if (!node.OperatorToken.IsBoolOperation())
            {
                return;
            }

            // The root itself is never passed to ApplyRule; it only owns the list its descendants
            // fill, and the handler reports from it after the whole subtree has been visited.
            evaluatedNodesContainer = new List<Tuple<SyntaxNode, bool>>();
            visitInfo.Tag.Set(this, evaluatedNodesContainer);
            visitInfo.AfterNodeVisit += AfterInitialBinaryExpression;

            SyntaxNode parentNode = node.ParentSkippingParenthesized();
            var isContainAssert = false;
            // Conditional-compilation directives inside the expression make its value depend on
            // build symbols, so the rule is disabled for this root.
            if (node.DescendantTrivia().Any(trivia => trivia.Kind() == SyntaxKind.IfDirectiveTrivia ||
                                                      trivia.Kind() == SyntaxKind.ElseDirectiveTrivia ||
                                                      trivia.Kind() == SyntaxKind.EndIfDirectiveTrivia))
            {
                isContainAssert = true;
            }

            if (parentNode is ArgumentSyntax argumentNode)
            {
                if (argumentNode.Parent?.Parent is InvocationExpressionSyntax argumentInvocationExpression)
                {
                    // When the root is a direct call argument and a name among the call's
                    // expressions contains "assert" in any case, as in Debug.Assert(x > 0), the
                    // rule is disabled.
                    if (argumentInvocationExpression.GetAllExpressions(WrappingExpressions.None, AllExpressionsOptions.ReturnFirstElement)
                        .Any(expression =>
                            expression.GetTokenName()?.ToString().ToLower().Contains("assert") == true))
                    {
                        isContainAssert = true;
                    }
                }
            }

            // More than 20 nested binary expressions also disable the rule for this root.
            if (node.DescendantNodes().OfType<BinaryExpressionSyntax>().Count() > 20)
            {
                isContainAssert = true;
            }

            // Assigned unconditionally, so a value left from an earlier node is overwritten here.
            Disable = isContainAssert;
        }

        public void VisitIdentifierName(SemanticModelAdapter model, VisitInfo visitInfo, IdentifierNameSyntax node, AnalysisResults results)
        {
            var evaluatedNodesContainer = visitInfo.ParentContainer.GetLastTag<List<Tuple<SyntaxNode, bool>>>(this);
            // Identifiers are only candidates inside a root binary expression; elsewhere this
            // visit does nothing.
            if (evaluatedNodesContainer != null)
            {
                ApplyRule(node, model, evaluatedNodesContainer, visitInfo.ParentContainer, visitInfo);
            }
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node,
            AnalysisResults results)
        {
            var evaluatedNodesContainer = visitInfo.ParentContainer.GetLastTag<List<Tuple<SyntaxNode, bool>>>(this);
            if (evaluatedNodesContainer != null)
            {
                // A member access is evaluated as a whole; doNotDescend keeps Disable set until
                // this node's visit ends.
                ApplyRule(node, model, evaluatedNodesContainer, visitInfo.ParentContainer, visitInfo, doNotDescend: true);
            }
        }

        private void EnableRule(object sender, AfterBlockVisitEventArgs e)
        {
            // Registered by ApplyRule on a member-access node's AfterNodeVisit to undo its Disable
            // = true.
            Disable = false;
        }

        public void VisitPrefixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, PrefixUnaryExpressionSyntax node,
            AnalysisResults results)
        {
            var evaluatedNodesContainer = visitInfo.ParentContainer.GetLastTag<List<Tuple<SyntaxNode, bool>>>(this);
            if (evaluatedNodesContainer != null)
            {
                ApplyRule(node, model, evaluatedNodesContainer, visitInfo.ParentContainer, visitInfo);
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            var evaluatedNodesContainer = visitInfo.ParentContainer.GetLastTag<List<Tuple<SyntaxNode, bool>>>(this);
            if (evaluatedNodesContainer != null)
            {
                ApplyRule(node, model, evaluatedNodesContainer, visitInfo.ParentContainer, visitInfo);
            }
        }

        public void VisitArgumentList(SemanticModelAdapter model, VisitInfo visitInfo, ArgumentListSyntax node, AnalysisResults results)
        {
            var evaluatedNodesContainer = visitInfo.ParentContainer.GetLastTag<List<Tuple<SyntaxNode, bool>>>(this);
            if (evaluatedNodesContainer != null)
            {
                // Stores null as this rule's tag on the argument list, in place of the container
                // its parent returned, for the nodes beneath it.
                visitInfo.Tag.Set(this, null);
            }
        }

        private void ApplyRule(ExpressionSyntax node, SemanticModelAdapter model, List<Tuple<SyntaxNode, bool>> evaluatedNodesContainer, VisitInfoContainer infoContainer, VisitInfo visitInfo, bool doNotDescend = false)
        {
            // Every check below only clears the flag, so their order does not change the outcome,
            // and all of them run even after one fails.
            var needEvaluateExpression = true;
            if (node.IsInsideAssertArguments(model))
            {
                needEvaluateExpression = false;
            }

            // Only expressions of type bool are candidates; a null type symbol counts as
            // non-boolean.
            var typeSymbol = model.GetTypeSymbol(node);
            if (typeSymbol == null || typeSymbol.SpecialType != SpecialType.System_Boolean)
            {
                needEvaluateExpression = false;
            }

            if (node is BinaryExpressionSyntax binaryExpressionSyntax && !CheckBinaryExpression(binaryExpressionSyntax))
            {
                needEvaluateExpression = false;
            }

            if (node is IdentifierNameSyntax identifierNameSyntax && !CheckIdentifier(identifierNameSyntax, model))
            {
                needEvaluateExpression = false;
            }
            if (node is MemberAccessExpressionSyntax memberAccessSyntax && !CheckIdentifier(memberAccessSyntax, model))
            {
                needEvaluateExpression = false;
            }

            if (node is PrefixUnaryExpressionSyntax prefixExpressionSyntax && !CheckUnaryExpression(prefixExpressionSyntax, model))
            {
                needEvaluateExpression = false;
            }

            if (node is InvocationExpressionSyntax invocationSyntax && !CheckInvocation(invocationSyntax, model))
            {
                needEvaluateExpression = false;
            }

            // An operand of ! is skipped: in !(a && b) the inner a && b is not recorded, and only
            // the ! expression itself can be.
            if (IsChildOfNotExpression(node))
            {
                needEvaluateExpression = false;
            }

            if (needEvaluateExpression)
            {
                // The finder gets the walker's timeout and cancellation token; a null result from
                // Evaluate means the value is unknown, and nothing is recorded.
                var virtualValuesFinder = VirtualValuesFinder.Create(model, infoContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
                var evaluator = new BooleanVirtualValuesEvaluator(model, node, virtualValuesFinder.GetVirtualValuesContainer(node));
                var value = evaluator.Evaluate();
                if (value != null)
                {
                    evaluatedNodesContainer.Add(new Tuple<SyntaxNode, bool>(node, value.Value));
                }
            }

            // Runs whether or not evaluation happened, but only member-access visits pass true.
            if (doNotDescend)
            {
                Disable = true;
                visitInfo.AfterNodeVisit += EnableRule;
            }
        }

        private bool CheckInvocation(InvocationExpressionSyntax invocation, SemanticModelAdapter model)
        {
            // Any invocation other than IsNullOrEmpty or IsNullOrWhiteSpace with a const first
            // argument passes the check.
            string stringInvocation = invocation.GetTokenName()?.ToString();
            if (stringInvocation != null && (stringInvocation == "IsNullOrEmpty" || stringInvocation == "IsNullOrWhiteSpace"))
            {
                // если в аргументе, который проверят на строковое значения, находится константа, то не формируем предупреждение
                if (invocation?.ArgumentList.Arguments.FirstOrDefault()?.Expression
                        .SkipParenthesize() is ExpressionSyntax string_invocation)
                {
                    var symbolInvalocation = model.GetSymbol(string_invocation);
                    if (symbolInvalocation != null)
                    {
                        if ((symbolInvalocation is IFieldSymbol field && field.IsConst) || (symbolInvalocation is ILocalSymbol local && local.IsConst))
                            return false;
                    }
                }
            }
            return true;
        }

        private static bool CheckBinaryExpression(BinaryExpressionSyntax binaryExpression)
        {
            // Expressions containing a true or false literal anywhere, the expression itself
            // included, are skipped, e.g. flag && true.
            if (binaryExpression.DescendantNodesAndSelf().OfType<LiteralExpressionSyntax>().Any(literal => literal.Kind() == SyntaxKind.TrueLiteralExpression || literal.Kind() == SyntaxKind.FalseLiteralExpression))
            {
                return false;
            }

            // Any descendant expression whose token name contains "debug" in any case, e.g.
            // isDebugMode, excludes the whole binary expression.
            if (binaryExpression.DescendantNodes().Any(desc =>
            {
                if (desc is ExpressionSyntax expression)
                {
                    var tokenName = expression.GetTokenName();
                    return tokenName != null && tokenName.ToString().ToLower().Contains("debug");
                }

                return false;
            }))
            {
                return false;
            }

            // Comparisons of two char or numeric literals, e.g. 1 == 2 or 'a' != 'b', are skipped;
            // a literal compared with a variable still passes.
            if (binaryExpression.Kind() == SyntaxKind.EqualsExpression || binaryExpression.Kind() == SyntaxKind.NotEqualsExpression)
            {
                if (binaryExpression.Left.SkipParenthesize().Kind() == SyntaxKind.CharacterLiteralExpression || binaryExpression.Left.SkipParenthesize().Kind() == SyntaxKind.NumericLiteralExpression)
                {
                    if (binaryExpression.Right.SkipParenthesize().Kind() == SyntaxKind.CharacterLiteralExpression || binaryExpression.Right.SkipParenthesize().Kind() == SyntaxKind.NumericLiteralExpression)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool CheckIdentifier(ExpressionSyntax node, SemanticModelAdapter model)
        {
            var symbol = model.GetSymbol(node);
            // Const fields, readonly fields and const locals count as fixed values, so conditions
            // on them are not reported; other symbols, or a null symbol, pass.
            if ((symbol is IFieldSymbol field && field.IsConst) || (symbol is IFieldSymbol field_symbol && field_symbol.IsReadOnly) ||
                (symbol as ILocalSymbol)?.IsConst == true)
            {
                return false;
            }

            return true;
        }

        private bool CheckUnaryExpression(PrefixUnaryExpressionSyntax prefixExpression, SemanticModelAdapter model)
        {
            // Parentheses are skipped first, so !(true) is rejected just as !true is; operands of
            // other kinds, e.g. !(a == b), pass without further checks here.
            var operand = prefixExpression.Operand.SkipParenthesize();
            if (operand is LiteralExpressionSyntax)
            {
                return false;
            }

            if (operand is IdentifierNameSyntax)
            {
                return CheckIdentifier(operand as IdentifierNameSyntax, model);
            }
            if (operand is MemberAccessExpressionSyntax)
            {
                return CheckIdentifier(operand as MemberAccessExpressionSyntax, model);
            }

            return operand is InvocationExpressionSyntax ? CheckInvocation(operand as InvocationExpressionSyntax, model) : true;
        }

        private bool IsChildOfNotExpression(ExpressionSyntax node)
        {
            // Only the immediate parent, skipping parentheses, is checked; a node deeper inside
            // the negated operand, such as a in !(a && b), is still evaluated.
            var parent = node.ParentSkippingParenthesized();
            if (parent is PrefixUnaryExpressionSyntax && ((PrefixUnaryExpressionSyntax)parent).OperatorToken.Kind() == SyntaxKind.ExclamationToken)
            {
                return true;
            }

            return false;
        }

        private void AfterInitialBinaryExpression(object sender, AfterBlockVisitEventArgs e)
        {
            // Clears the Disable flag set by the root visit, whether or not anything was recorded.
            Disable = false;

            // Reads the list from the root's own visit tag and returns if that tag holds null.
            var evaluatedNodesContainer = e.VisitInfo.Tag.Get<List<Tuple<SyntaxNode, bool>>>(this);

            if (evaluatedNodesContainer == null)
            {
                return;
            }

            // Keeps only entries whose node contains no other recorded node, so the innermost
            // constant part is reported: if x > 5 and x > 5 || y were both recorded, only x > 5 is
            // reported.
            foreach (var expression in evaluatedNodesContainer.Where(expression => !evaluatedNodesContainer.Any(otherExpression => expression.Item1 != otherExpression.Item1 && expression.Item1.Contains(otherExpression.Item1))))
            {
                // The value is lowercased to true or false for both messages, and the CWE id
                // follows that value.
                e.Results.AppendError(this, new List<int>{expression.Item1.GetLineNumber()},
                    string.Format(AnalyzerResources.V3063Message, expression.Item2.ToString().ToLower()),
                    string.Format(AnalyzerResources.V3063VerboseMessage, expression.Item2.ToString().ToLower(),
                        expression.Item1.GetNormalizedText()),
                    cwe: expression.Item2 == true ? CWEIdAlwaysTrue : CWEIdAlwaysFalse);
            }
        }
    }
}
