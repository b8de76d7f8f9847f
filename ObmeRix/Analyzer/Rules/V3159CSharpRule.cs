/*
 * Flags a ++ or -- on a local or parameter whose new value the usage analysis reports as never
 * used afterwards. The visit methods collect every increment and decrement and sort candidates
 * into two lists. Candidates inside a return statement are reported as they are. All other
 * candidates wait until the visit of the enclosing method or property ends. At that point
 * AfterBlockVisit drops waiting candidates whose area holds a goto or repeats the same variable
 * too often, reports the rest, and empties all the shared instance lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3159CSharpRule : ISingleErrorCodeRule, IVisitPostfixUnaryExpressionRule,
        IVisitPrefixUnaryExpressionRule, IVisitMethodDeclarationRule, IVisitPropertyDeclarationRule,
        IVisitGotoStatementRule
    {
        /// <summary>
        /// Candidates found inside a return statement; reported without filtering when the
        /// enclosing declaration's visit ends.
        /// </summary>
        private List<ExpressionSyntaxV3159> _warningReturnExpressions = new List<ExpressionSyntaxV3159>();
        /// <summary>
        /// Every ++ and -- seen since the last flush, whether warned or not; used only to count
        /// repeats of the same variable in ExcludeCopyPastePattern.
        /// </summary>
        private List<ExpressionSyntax> _allPostfixPrefixExpression = new List<ExpressionSyntax>();
        /// <summary>
        /// Candidates outside return statements; the goto and repeat filters may clear their
        /// IsWarning before reporting.
        /// </summary>
        private List<ExpressionSyntaxV3159> _warningExpressions = new List<ExpressionSyntaxV3159>();
        /// <summary>
        /// Enclosing areas that contain a goto; a deferred candidate whose area matches one of
        /// these is not reported.
        /// </summary>
        private List<SyntaxNode> _allMethodsWithGOTO = new List<SyntaxNode>();
        /// <summary>
        /// A candidate is dropped when more than this many uses of the same variable occur in an
        /// argument list or indexer area; the value is also passed as every candidate's warning
        /// level.
        /// </summary>
        private const uint LimitCopyPasteExcludeMethod = 2;
        /// <summary>
        /// A candidate is dropped when more than this many uses of the same variable occur in areas
        /// of its kind, whatever that kind is.
        /// </summary>
        private const uint LimitCopyPasteExcludeVariable = 10;

        public string ErrorCode { get { return "V3159"; } }
        public uint Level { get { return 2u; } }
        public uint CWEId { get { return 563; } }
        public AnalyzerType AnalyzerType { get { return AnalyzerType.General; } }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            MethodDeclarationSyntax node, AnalysisResults results)
        {
            // Flushing after the declaration has been visited means every increment and goto
            // inside it is already collected when filtering runs.
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            PropertyDeclarationSyntax node, AnalysisResults results)
        {
            // Properties get the same end-of-visit flush as methods.
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        public void VisitGotoStatement(SemanticModelAdapter model, VisitInfo visitInfo, 
            GotoStatementSyntax node, AnalysisResults results)
        {
            // Stores the nearest enclosing method, property, constructor, lambda, anonymous
            // method, local function or type, so candidates in that same area can later be
            // suppressed.
            var areaForGotoLabel = GetAreaInWhichNodeIsLocated(node);

            if (areaForGotoLabel != null)
            {
                _allMethodsWithGOTO.Add(areaForGotoLabel);
            }
        }

        public void VisitPostfixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            PostfixUnaryExpressionSyntax node, AnalysisResults results)
        {
            if (node.IsKind(SyntaxKind.PostIncrementExpression) || 
                node.IsKind(SyntaxKind.PostDecrementExpression))
            {
                _allPostfixPrefixExpression.Add(node);

                // If the nearest matched ancestor is a lambda rather than a return statement, the
                // as-cast yields null and the increment is treated like any other statement.
                var returnStatement = node.UpToKind(SyntaxKind.ReturnStatement, 
                        SyntaxKind.ParenthesizedLambdaExpression, SyntaxKind.SimpleLambdaExpression) 
                    as ReturnStatementSyntax;

                if (returnStatement != null)
                {
                    ApplyRuleV3159ReturnCase(model, node, returnStatement);
                }
                else
                {
                    // A postfix form outside a return is checked whatever its parent, so both i++;
                    // and y = i++; can become candidates.
                    ApplyRuleV3159DontUseCase(model, node, node.Operand);
                }
            }
        }

        public void VisitPrefixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            PrefixUnaryExpressionSyntax node, AnalysisResults results)
        {
            if (node.IsKind(SyntaxKind.PreIncrementExpression) || 
                node.IsKind(SyntaxKind.PreDecrementExpression))
            {
                _allPostfixPrefixExpression.Add(node);

                // Only a standalone ++x; is checked; a prefix form used as a value, as in y = ++x,
                // already reads the new value.
                if (node.Parent is ExpressionStatementSyntax)
                {
                    ApplyRuleV3159DontUseCase(model, node, node.Operand);
                }
            }
        }

        private void ApplyRuleV3159ReturnCase(SemanticModelAdapter model, PostfixUnaryExpressionSyntax node, 
            ReturnStatementSyntax returnStatement)
        {
            // The usage analysis runs over the returned expression; only a true result leads to an
            // immediate warning.
            var analysisResult = SyntaxNodeUtils.AnalyzeUsageInBlockAfterValue(model, node.Operand, 
                returnStatement.Expression, SyntaxNodeUtils.UsageAnalysisOptions.ReadWriteValue);
            if (analysisResult == true)
            {
                ApplyRuleV3159(model, node, node.Operand, addWarningImmediately: true);
            }
        }

        private void ApplyRuleV3159DontUseCase(SemanticModelAdapter model, ExpressionSyntax unaryExpr, ExpressionSyntax operand)
        {
            // Inside a loop the new value can be read on a later iteration, so increments in loops
            // are never checked.
            if (unaryExpr.IsInsideLoop())
            {
                return;
            }

            var area = unaryExpr.UpToKind(SyntaxKind.MethodDeclaration, SyntaxKind.PropertyDeclaration, 
                                          SyntaxKind.ConstructorDeclaration, SyntaxKind.ClassDeclaration, 
                                          SyntaxKind.StructDeclaration);
            SyntaxNode body = null;

            var method = area as BaseMethodDeclarationSyntax;

            if (method != null)
            {
                // Methods and constructors are searched from their block body or their expression
                // body; with neither, body stays null and nothing is checked.
                body = (SyntaxNode)method.Body ?? method.ExpressionBody;
            }
            else if (area is BasePropertyDeclarationSyntax)
            {
                // A property is searched as a whole declaration. An area found as a class or
                // struct, such as a field initializer, leaves body null and is skipped.
                body = (SyntaxNode)area;
            }

            if (body != null)
            {
                // A true result from the usage analysis creates a deferred candidate, which the
                // filters in AfterBlockVisit may still drop.
                var analysisResult = SyntaxNodeUtils.AnalyzeUsageInBlockAfterValue(model, operand, body, 
                                          SyntaxNodeUtils.UsageAnalysisOptions.ReadWriteValue);

                if(analysisResult == true)
                {
                    ApplyRuleV3159(model, unaryExpr, operand, addWarningImmediately: false);
                }
            }
        }

        private void ApplyRuleV3159(SemanticModelAdapter model, ExpressionSyntax unaryExpr, 
            ExpressionSyntax operand, bool addWarningImmediately)
        {
            if (CheckDiagnosticExceptions(model, unaryExpr, operand))
            {
                return;
            }

            // Only locals and parameters that pass IsParameterWithoutKeyword are checked; any
            // other operand, such as a field, produces no candidate.
            if (operand.IsLocal(model) || operand.IsParameterWithoutKeyword(model))
            {
                string typeExpression;

                // The kind chooses the wording used in both messages; any other kind ends without
                // a candidate.
                switch (unaryExpr.Kind())
                {
                    case SyntaxKind.PreIncrementExpression:
                        typeExpression = "prefix increment";
                        break;
                    case SyntaxKind.PreDecrementExpression:
                        typeExpression = "prefix decrement";
                        break;
                    case SyntaxKind.PostIncrementExpression:
                        typeExpression = "postfix increment";
                        break;
                    case SyntaxKind.PostDecrementExpression:
                        typeExpression = "postfix decrement";
                        break;
                    default:
                        return;
                }

                var warningMessage = CreateMessages(operand, typeExpression);

                if (addWarningImmediately)
                {
                    // Return-case candidates carry no area because they never pass through the
                    // goto or repeat filters.
                    _warningReturnExpressions.Add(new ExpressionSyntaxV3159(unaryExpr, isWarning: true,
                        warningMessage, LimitCopyPasteExcludeMethod, methodInWhichIsLocated: null));
                }
                else
                {
                    // The area is stored so that ExcludeGOTOPattern can compare it with the areas
                    // that hold a goto.
                    var areaForExpr = GetAreaInWhichNodeIsLocated(unaryExpr);

                    _warningExpressions.Add(new ExpressionSyntaxV3159(unaryExpr, isWarning : true, warningMessage,
                        LimitCopyPasteExcludeMethod, areaForExpr));
                }
            }
        }

        private void AfterBlockVisit(SemanticModelAdapter model, AnalysisResults results)
        {
            // Return-case candidates are reported first and always.
            foreach (var expr in _warningReturnExpressions)
            {
                AppendError(results, expr);
            }

            // With no deferred candidate the filters have nothing to check, but the shared lists
            // are still emptied so the next declaration starts fresh.
            if (_warningExpressions.Count == 0)
            {
                _allPostfixPrefixExpression.Clear();
                _allMethodsWithGOTO.Clear();
                _warningReturnExpressions.Clear();
                return;
            }

            // Both filters only set IsWarning to false, so their order does not change which
            // candidates survive.
            ExcludeGOTOPattern(model, _warningExpressions, _allMethodsWithGOTO);
            var allExpressionsByKind = CreateDictionaryByAreaKind(_allPostfixPrefixExpression);
            ExcludeCopyPastePattern(model, allExpressionsByKind, _warningExpressions);

            foreach (var expr in _warningExpressions.Where(e => e.IsWarning))
            {
                AppendError(results, expr);
            }

            // Emptying every list here keeps candidates, repeat counts and goto areas from
            // carrying over into the next declaration.
            _allPostfixPrefixExpression.Clear();
            _warningExpressions.Clear();
            _allMethodsWithGOTO.Clear();
            _warningReturnExpressions.Clear();
        }

        private static bool CheckDiagnosticExceptions(SemanticModelAdapter model, ExpressionSyntax unaryExpr, ExpressionSyntax operand)
        {
            // An overloaded ++ or -- may do more than change the variable, so user-defined
            // operators are exempt.
            if (model.GetSymbol(unaryExpr) is IMethodSymbol method &&
                method.MethodKind == MethodKind.UserDefinedOperator)
            {
                return true;
            }

            var captured = model.GetSymbol(operand);

            // Exempts an operand whose symbol is captured in the data-flow region, and also any
            // case where AnalyzeDataFlow returns null, because null != false evaluates to true. An
            // operand with no symbol skips this check.
            if (captured != null && model.AnalyzeDataFlow(unaryExpr)?.Captured.Contains(captured, SymbolEqualityComparer.Default) != false)
            {
                return true;
            }

            // Code marked as a unit test is exempt.
            if (unaryExpr.IsInsideUnitTestMarked(model))
            {
                return true;
            }

            return false;
        }

        private void AppendError(AnalysisResults results, ExpressionSyntaxV3159 warningExpr)
        {
            results.AppendError(
                this, 
                warningExpr.Node, 
                warningExpr.WarningMessages.Message,
                warningExpr.WarningMessages.VerboseMessage, 
                warningExpr.WarningLevel);
        }

        private static void ExcludeGOTOPattern(
            SemanticModelAdapter model, 
            List<ExpressionSyntaxV3159> warningExpressions,
            List<SyntaxNode> allMethodsWithGOTO)
        {
            foreach (var expr in warningExpressions)
            {
                foreach (var method in allMethodsWithGOTO)
                {
                    // Each candidate's area is compared with every goto area using
                    // CompareByValueAlways. Any match clears the warning, and later matches leave
                    // it cleared.
                    if (SyntaxNodeUtils.AreNodesTheSameVariable(
                        model, 
                        expr.MethodInWhichIsLocated, 
                        method, 
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    {
                        expr.IsWarning = false;
                    }
                }
            }
        }

        private static WarningMessage CreateMessages(SyntaxNode expr, string typeExpression)
        {
            // The verbose text gets the operand's normalized text and the kind wording; the short
            // text gets only the kind wording.
            var verboseMessage = string.Format(AnalyzerResources.V3159MessageVerbose, expr.GetNormalizedText(), typeExpression);
            var message = string.Format(AnalyzerResources.V3159Message , typeExpression);
            return new WarningMessage(message, verboseMessage);
        }
        
        /// <summary>
        /// Groups by the kind of the enclosing area, not by the area node itself, so two argument
        /// lists in one declaration share a bucket. Expressions with no enclosing area are left
        /// out.
        /// </summary>
        private static Dictionary<SyntaxKind, List<ExpressionSyntax>> CreateDictionaryByAreaKind(List<ExpressionSyntax> list)
        {
            var expressionsByKindDict = new Dictionary<SyntaxKind, List<ExpressionSyntax>>();

            foreach (var expr in list)
            {
                SyntaxKind? kindForExpr = GetAreaInWhichNodeIsLocated(expr)?.Kind();

                if (kindForExpr != null)
                {
                    if (expressionsByKindDict.TryGetValue(kindForExpr.Value, out var expressionsWithArea))
                    {
                        expressionsWithArea.Add(expr);
                    }
                    else
                    {
                        expressionsByKindDict.Add(kindForExpr.Value, new List<ExpressionSyntax> {expr});
                    }
                }
            }

            return expressionsByKindDict;
        }

        private static void ExcludeCopyPastePattern(
            SemanticModelAdapter model, 
            Dictionary<SyntaxKind, List<ExpressionSyntax>> allExpressionsByKind,
            List<ExpressionSyntaxV3159> warningExpressions)
        {
            foreach (var exprWithWarning in warningExpressions)
            {
                // The candidate's own area kind picks its bucket. The count includes the candidate
                // itself, because every increment was also added to _allPostfixPrefixExpression.
                SyntaxKind? areaKind = GetAreaInWhichNodeIsLocated(exprWithWarning.Node)?.Kind();

                if (areaKind != null && allExpressionsByKind.TryGetValue(areaKind.Value, out var allExprByKind))
                {
                    uint counter = 0;
                    foreach (var allExpr in allExprByKind)
                    {
                        // Counts the bucket entries that AreNodesTheSameVariable matches with the
                        // candidate when called with the IgnorePrefix and IgnorePostfix options.
                        if (SyntaxNodeUtils.AreNodesTheSameVariable(
                            model, 
                            exprWithWarning.Node, 
                            allExpr, 
                            SyntaxNodeUtils.NodesComparrisonOptions.IgnorePrefix | 
                            SyntaxNodeUtils.NodesComparrisonOptions.IgnorePostfix))
                        {
                            counter++;
                        }

                        // Example: three matching entries in an ArgumentList bucket reach counter
                        // 3 > 2 and drop the candidate. In a MethodDeclaration bucket the
                        // candidate survives until the counter reaches 11.
                        if (counter > LimitCopyPasteExcludeMethod)
                        {
                            if(areaKind == SyntaxKind.ElementAccessExpression || 
                               areaKind == SyntaxKind.ArgumentList)
                            {
                                exprWithWarning.IsWarning = false;
                                break;
                            }
                        }

                        if (counter > LimitCopyPasteExcludeVariable)
                        {
                            exprWithWarning.IsWarning = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Argument lists and indexers also count as areas, so for Foo(i++) the area is the
        /// argument list rather than the method around it.
        /// </summary>
        private static SyntaxNode GetAreaInWhichNodeIsLocated(SyntaxNode node)
        {
            return node.UpToKind(
                SyntaxKind.MethodDeclaration, 
                SyntaxKind.PropertyDeclaration,
                SyntaxKind.ConstructorDeclaration,
                SyntaxKind.AnonymousMethodExpression, 
                SyntaxKind.LocalFunctionStatement, 
                SyntaxKind.SimpleLambdaExpression, 
                SyntaxKind.ParenthesizedLambdaExpression, 
                SyntaxKind.StructDeclaration, 
                SyntaxKind.ClassDeclaration, 
                SyntaxKind.ArgumentList,
                SyntaxKind.ElementAccessExpression);
        }

        /// <summary>
        /// Holds one candidate: the flagged node, its area (null for return-case candidates), its
        /// messages and its level. IsWarning is mutable so that the filters can withdraw the
        /// candidate.
        /// </summary>
        private class ExpressionSyntaxV3159
        {
            public readonly SyntaxNode Node;
            public readonly SyntaxNode MethodInWhichIsLocated;
            public readonly WarningMessage WarningMessages;
            public bool IsWarning;
            public uint WarningLevel;

            public ExpressionSyntaxV3159(
                SyntaxNode expression, 
                bool isWarning, 
                WarningMessage warningMessages, 
                uint warningLevel, 
                SyntaxNode methodInWhichIsLocated)
            {
                Node = expression;
                IsWarning = isWarning;
                WarningMessages = warningMessages;
                WarningLevel = warningLevel;
                MethodInWhichIsLocated = methodInWhichIsLocated;
            }
        }

        /// <summary>
        /// Carries the short and verbose texts together to AnalysisResults.AppendError.
        /// </summary>
        private struct WarningMessage
        {
            public string Message;
            public string VerboseMessage;

            public WarningMessage(string message, string verboseMessage)
            {
                Message = message;
                VerboseMessage = verboseMessage;
            }
        }
    }
}
