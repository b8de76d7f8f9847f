/*
 * Flags integer operations where value analysis shows an operand is exactly 0 or 1 in a way that
 * makes the operation have no effect: adding, subtracting, shifting or OR-ing with 0, and
 * multiplying or dividing by 1. It also flags & and | when both operands hold the same single
 * value. Each visited assignment and binary expression is recorded in _allExpressions, and a check
 * that fires marks the last recorded entry as a candidate. Class, method and property visits
 * register an after-visit callback that drops candidates looking like one instance of a repeated
 * pattern, reports the rest and clears the shared lists.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Diagnostic rule V3155 (CWE-682):
    /// Certain operations with numbers (0 or 1) are suspicious and may lead to incorrect processing results
    /// </summary>
    public class V3155CSharpRule : ISingleErrorCodeRule,
        IVisitAssignmentExpressionRule,
        IVisitBinaryExpressionRule,
        IVisitClassDeclarationRule,
        IVisitMethodDeclarationRule,
        IVisitPropertyDeclarationRule
    {
        public const string errorCode = "V3155";
        public string ErrorCode { get => errorCode; }
        public uint Level { get => 3; }
        public uint CWEId { get => 682; }
        public AnalyzerType AnalyzerType { get => AnalyzerType.General; }

        /// <summary>
        /// Candidates found by the checks. Each entry is the same object as an element of
        /// _allExpressions, so IsWarning changes made while excluding patterns are seen through
        /// both lists.
        /// </summary>
        private List<ExpressionSyntaxV3155> _warningExpressions = new List<ExpressionSyntaxV3155>();
        /// <summary>
        /// Assignment and binary expressions recorded since the last flush, in visit order.
        /// AddInWarningExpressions takes the last element as the expression currently being
        /// checked.
        /// </summary>
        private List<ExpressionSyntaxV3155> _allExpressions = new List<ExpressionSyntaxV3155>();
        /// <summary>
        /// Rebuilt from _allExpressions at flush time. It holds fresh wrappers, so its entries
        /// never carry warning data.
        /// </summary>
        private Dictionary<SyntaxKind, List<ExpressionSyntaxV3155>> _allExpressionsByKind = new Dictionary<SyntaxKind, List<ExpressionSyntaxV3155>>();

        public void VisitAssignmentExpression(
           SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // Recorded before the check runs so that AddInWarningExpressions finds this node as
            // the last entry. Expressions with operators the rule ignores are still recorded and
            // can serve as patterns in ExcludePatternCopyPaste.
            _allExpressions.Add(new ExpressionSyntaxV3155(node, false));
            ApplyRule3155(model, visitInfo, node.Left, node.Right, node.OperatorToken.Kind(), node);
        }

        public void VisitBinaryExpression(
            SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            _allExpressions.Add(new ExpressionSyntaxV3155(node, false));
            ApplyRule3155(model, visitInfo, node.Left, node.Right, node.OperatorToken.Kind(), node);
        }

        public void VisitMethodDeclaration(
         SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            // Defers reporting until the walker has finished this node, so pattern exclusion can
            // compare the candidates with every expression collected up to then.
            visitInfo.AfterNodeVisit += delegate { VisitInfo_AftertDeclaration(results); };
        }

        public void VisitClassDeclaration(
            SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += delegate { VisitInfo_AftertDeclaration(results); };
        }

        public void VisitPropertyDeclaration(
           SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += delegate { VisitInfo_AftertDeclaration(results); };
        }

        private void VisitInfo_AftertDeclaration(AnalysisResults results)
        {
            // With no candidates nothing is reported, but the collected expressions are still
            // discarded so they cannot act as patterns for later declarations.
            if (_warningExpressions.Count == 0)
            {
                _allExpressions.Clear();
                return;
            }

            _allExpressionsByKind = ListToDictionary(_allExpressions);
            // Must run after the index is rebuilt, because pattern lookup reads
            // _allExpressionsByKind.
            ExcludePatternCopyPaste();

            // Only candidates that survived pattern exclusion are reported.
            foreach (var warningExpr in _warningExpressions.Where(e => e.IsWarning))
            {
                // Index 0 holds the short message and index 1 the verbose one. Every message array
                // built by this rule has exactly two elements.
                results.AppendError(this, warningExpr.WarningNode, warningExpr.WarningMessages[0], warningExpr.WarningMessages[1]);
            }

            _allExpressions.Clear();
            _allExpressionsByKind.Clear();
            _warningExpressions.Clear();
        }

        private void ApplyRule3155(
            SemanticModelAdapter model, VisitInfo visitInfo,
            ExpressionSyntax left, ExpressionSyntax right, SyntaxKind exprOperator, ExpressionSyntax originalNode)
        {
            if (!IsInterestedOperation(exprOperator))
                return;

            // Strips parentheses, casts and 'as' so that an operand like ((long)x) is evaluated
            // and compared as x.
            left = left.SkipParenthesizeCastAndAs();
            right = right.SkipParenthesizeCastAndAs();

            // Exempt expressions return before any value analysis runs.
            if (DiagnosticExceptions(model, originalNode, left, right))
            {
                return;
            }

            // A single range whose Low equals High means the analysis knows the operand's exact
            // value. For example, after x = 0 the ranges of x are [0..0].
            var leftRangesValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, left, default(CancellationToken), true).GetRanges();
            var rightRangesValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, right, default(CancellationToken), true).GetRanges();

            // & is checked only for equal operands. x & 0 and x & 1 are not flagged by this rule.
            if (exprOperator == SyntaxKind.AmpersandEqualsToken || exprOperator == SyntaxKind.AmpersandToken)
            {
                ApplyRuleEqual(left, originalNode, leftRangesValue, rightRangesValue);
                return;
            }

            // | gets both checks: equal single values (x | x where both are 5), and OR with 0.
            if (exprOperator == SyntaxKind.BarToken || exprOperator == SyntaxKind.BarEqualsToken)
            {
                ApplyRuleEqual(left, originalNode, leftRangesValue, rightRangesValue);
                ApplyRuleZeroOrOne(model, left, right, exprOperator, originalNode, leftRangesValue, rightRangesValue, 0);
                return;
            }

            // +, -, << and >> have no effect when the operand is 0.
            if (IsSenselessOperatorWithZero(exprOperator))
            {
                ApplyRuleZeroOrOne(model, left, right, exprOperator, originalNode, leftRangesValue, rightRangesValue, 0);
                return;
            }

            // * and / have no effect when the operand is 1. Because / is not commutative, x / 1 is
            // flagged but 1 / x is not.
            if (exprOperator == SyntaxKind.AsteriskToken || exprOperator == SyntaxKind.AsteriskEqualsToken ||
                exprOperator == SyntaxKind.SlashToken || exprOperator == SyntaxKind.SlashEqualsToken)
            {
                ApplyRuleZeroOrOne(model, left, right, exprOperator, originalNode, leftRangesValue, rightRangesValue, 1);
                return;
            }
        }

        private void ApplyRuleEqual(
            ExpressionSyntax node, ExpressionSyntax expr, List<IntegerRange> leftRangesValue, List<IntegerRange> rightRangesValue)
        {
            // Both sides must collapse to the same single value. For example, [7..7] and [7..7]
            // match, while [7..7] and [0..7] do not. Unlike the 0/1 check, named constants are not
            // exempt here.
            if (leftRangesValue.Count == 1 && rightRangesValue.Count == 1
                && leftRangesValue[0].Low == rightRangesValue[0].Low && leftRangesValue[0].High == rightRangesValue[0].High
                && leftRangesValue[0].Low == leftRangesValue[0].High && rightRangesValue[0].Low == rightRangesValue[0].High)
            {
                string message1 = AnalyzerResources.V3155MessageEqual;
                string message2 = string.Format(AnalyzerResources.V3155MessageEqualVerbose, expr.GetNormalizedText());
                AddInWarningExpressions(expr, node, new[] { message1, message2 });
            }
        }

        private void ApplyRuleZeroOrOne(SemanticModelAdapter model,
            ExpressionSyntax left, ExpressionSyntax right, SyntaxKind exprOperator, ExpressionSyntax originalNode,
            List<IntegerRange> leftRangesValue, List<IntegerRange> rightRangesValue, int checkValue)
        {
            // The left result is computed eagerly but is used only for commutative operators.
            var leftCheck = CheckOperationForSpecificValue(model, left, leftRangesValue, checkValue);
            var rightCheck = CheckOperationForSpecificValue(model, right, rightRangesValue, checkValue);

            // The right operand is tried first. When it fires, the left is not examined, so one
            // call adds at most one candidate.
            if (rightCheck && !IsAssignmentPattern(model, right))
            {
                AddInWarningExpressions(originalNode, right,
                                        GetMessage(originalNode, checkValue, right));
                return;
            }

            // A value on the left is flagged only for plain +, *, & and |. For example, 0 + x is
            // flagged, but 0 - x is not, since that is a negation. Compound forms such as x += y
            // never test the left.
            if (leftCheck && IsCommutativeOperation(exprOperator) && !IsAssignmentPattern(model, left))
            {
                AddInWarningExpressions(originalNode, left,
                                        GetMessage(originalNode, checkValue, left));
            }
        }

        private static bool CheckOperationForSpecificValue(SemanticModelAdapter model,
            ExpressionSyntax node, List<IntegerRange> rangesValue, int checkValue)
        {
            // A literal counts, because IsConstValue exempts only named constants. x + 0 is
            // flagged, while x + Offset with const Offset = 0 is not.
            return rangesValue.Count == 1 && rangesValue[0].Low == checkValue
                                          && rangesValue[0].High == checkValue && !IsConstValue(model, node);
        }

        private static bool IsAssignmentPattern(SemanticModelAdapter model, ExpressionSyntax node)
        {
            // Finds the nearest enclosing assignment. Without one, there is no accumulation
            // pattern to exempt.
            var upAssignmExpr = SyntaxNodeUtils.UpTo<AssignmentExpressionSyntax>(node);
            if (upAssignmExpr == null)
                return false;

            // Skips operands that are the assignment target itself. In sum = value + sum, sum may
            // be exactly 0 on a first pass, and that is intended.
            return SyntaxNodeUtils.AreNodesTheSameVariable(model, upAssignmExpr.Left, node,
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true);
        }

        private static string[] GetMessage(ExpressionSyntax expr, int valueVariable, ExpressionSyntax node)
        {
            // A literal operand gets the same literal-specific text as both the short and the
            // verbose message.
            if (node.IsLiteral())
            {
                var message = string.Format(AnalyzerResources.V3155MessageLiteral, node.GetNormalizedText());
                return new[] { message, message };
            }

            // Named operands produce messages built from the operand text and the checked value (0
            // or 1). Only the verbose message also includes the whole expression.
            var message1 = string.Format(AnalyzerResources.V3155Message,
                node.GetNormalizedText(), valueVariable);
            var message2 = string.Format(AnalyzerResources.V3155MessageVerbose,
                expr.GetNormalizedText(), node.GetNormalizedText(), valueVariable);
            return new[] { message1, message2 };
        }

        private bool DiagnosticExceptions(
            SemanticModelAdapter model, ExpressionSyntax originalNode, ExpressionSyntax left, ExpressionSyntax right)
        {
            var leftType = model.GetTypeSymbol(left)?.SpecialType;
            var rightType = model.GetTypeSymbol(right)?.SpecialType;

            // The rule covers only integer arithmetic. For example, double or decimal operands
            // leave the expression unchecked.
            if (!TypeUtils.IsIntegerType(leftType) || !TypeUtils.IsIntegerType(rightType))
            {
                return true;
            }

            // Enum flag arithmetic such as Flags | 0 is exempt, as is any expression inside an
            // enum declaration.
            if (IsEnum(model, left) || IsEnum(model, right))
            {
                return true;
            }

            // Code inside test-marked members often uses 0 and 1 on purpose.
            if (originalNode.IsInsideUnitTestMarked(model))
            {
                return true;
            }

            // An overloaded operator on a user type may give 0 or 1 a meaning other than identity,
            // so the integer reasoning does not apply.
            if (model.GetSymbol(originalNode) is IMethodSymbol methodSymbol)
            {
                if (methodSymbol.MethodKind == MethodKind.UserDefinedOperator)
                {
                    return true;
                }
            }

            // Expressions passed into System.Diagnostics.Contracts calls are exempt.
            if (IsContract(model, originalNode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Operators the rule examines at all; everything else returns early in ApplyRule3155.
        /// </summary>
        private static bool IsInterestedOperation(SyntaxKind exprOperator)
        {
            switch (exprOperator)
            {
                case SyntaxKind.PlusToken:
                case SyntaxKind.PlusEqualsToken:
                case SyntaxKind.MinusToken:
                case SyntaxKind.MinusEqualsToken:
                case SyntaxKind.BarToken:
                case SyntaxKind.BarEqualsToken:
                case SyntaxKind.GreaterThanGreaterThanToken:
                case SyntaxKind.GreaterThanGreaterThanEqualsToken:
                case SyntaxKind.LessThanLessThanToken:
                case SyntaxKind.LessThanLessThanEqualsToken:
                case SyntaxKind.SlashToken:
                case SyntaxKind.SlashEqualsToken:
                case SyntaxKind.AsteriskToken:
                case SyntaxKind.AsteriskEqualsToken:
                case SyntaxKind.AmpersandToken:
                case SyntaxKind.AmpersandEqualsToken:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsSenselessOperatorWithZero(SyntaxKind exprOperator)
        {
            switch (exprOperator)
            {
                case SyntaxKind.PlusToken:
                case SyntaxKind.PlusEqualsToken:
                case SyntaxKind.MinusToken:
                case SyntaxKind.MinusEqualsToken:
                case SyntaxKind.GreaterThanGreaterThanToken:
                case SyntaxKind.GreaterThanGreaterThanEqualsToken:
                case SyntaxKind.LessThanLessThanToken:
                case SyntaxKind.LessThanLessThanEqualsToken:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Only plain operators are listed. For a compound assignment, swapping the operands would
        /// change which side is the target.
        /// </summary>
        private static bool IsCommutativeOperation(SyntaxKind exprOperator)
        {
            switch (exprOperator)
            {
                case SyntaxKind.PlusToken:
                case SyntaxKind.AsteriskToken:
                case SyntaxKind.AmpersandToken:
                case SyntaxKind.BarToken:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsConstValue(SemanticModelAdapter model, ExpressionSyntax node)
        {
            // For a member access, either the member name or its qualifier resolving to a constant
            // is enough. For example, Limits.Zero counts as a named constant.
            if (node is MemberAccessExpressionSyntax memberNode)
            {
                return model.GetConstantValue(memberNode.Name).HasValue || model.GetConstantValue(memberNode.Expression).HasValue;
            }

            // Literals are excluded so that a written 0 or 1 is still flagged.
            return model.GetConstantValue(node).HasValue && !node.IsLiteral();
        }

        private static bool IsEnum(SemanticModelAdapter model, ExpressionSyntax node)
        {
            if (SuspiciousMethodUtils.IsEnum(node, model))
            {
                return true;
            }

            // Covers expressions that appear anywhere inside an enum declaration, such as member
            // initializers.
            if (SyntaxNodeUtils.UpTo<EnumDeclarationSyntax>(node) != null)
            {
                return true;
            }

            return false;
        }

        private static bool IsContract(SemanticModelAdapter model, ExpressionSyntax node)
        {
            // Looks at the nearest enclosing invocation and compares the full name of the called
            // symbol's original definition.
            if (node.UpToKind(SyntaxKind.InvocationExpression) is InvocationExpressionSyntax invocation )
            {
                return model.GetSymbol(invocation) is { } symbol
                       && SymbolNameCache.GetCachedSymbolString(symbol.OriginalDefinition) is { } symbolName
                       && symbolName.StartsWith("System.Diagnostics.Contracts");
            }

            return false;
        }

        /// <summary>
        /// Treats a candidate as one line of a repeated pattern and suppresses it. For example,
        /// with p = x + 0 and q = x + 4 both collected, the first is not reported because the left
        /// text x matches an expression of the same kind. Patterns can be any recorded expression,
        /// including exempt ones or other candidates.
        /// </summary>
        private void ExcludePatternCopyPaste()
        {
            foreach (var warningExpr in _warningExpressions)
            {
                // Only expressions of the same syntax kind are compared, so an addition is never
                // matched against a subtraction.
                if (_allExpressionsByKind.TryGetValue(warningExpr.Expression.Kind(), out var patternExprs))
                {
                    if (warningExpr.Expression is BinaryExpressionSyntax)
                    {
                        foreach (var patternExpr in patternExprs.Select(e => e.Expression).Where(e => e is BinaryExpressionSyntax).Select(e => e as BinaryExpressionSyntax))
                        {
                            if (PatternCompare(warningExpr.Expression as BinaryExpressionSyntax, patternExpr))
                            {
                                warningExpr.IsWarning = false;
                                break;
                            }
                        }
                    }
                    else if (warningExpr.Expression is AssignmentExpressionSyntax)
                    {
                        foreach (var patternExpr in patternExprs.Select(e => e.Expression).Where(e => e is AssignmentExpressionSyntax).Select(e => e as AssignmentExpressionSyntax))
                        {
                            if (PatternCompare(warningExpr.Expression as AssignmentExpressionSyntax, patternExpr))
                            {
                                warningExpr.IsWarning = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private bool PatternCompare(BinaryExpressionSyntax warningBinExpr, BinaryExpressionSyntax patternExpr)
        {
            // The index holds new wrappers around the same syntax nodes, so reference equality
            // identifies the candidate itself and keeps it from matching itself.
            if (warningBinExpr == patternExpr)
            {
                return false;
            }

            // One matching side is enough. For example, a + 0 is suppressed by a + b, and also by
            // c + 0.
            return warningBinExpr.Left.GetNormalizedText() == patternExpr.Left.GetNormalizedText() ||
                   warningBinExpr.Right.GetNormalizedText() == patternExpr.Right.GetNormalizedText();
        }

        private bool PatternCompare(AssignmentExpressionSyntax warningAsgExpr, AssignmentExpressionSyntax patternExpr)
        {
            if (warningAsgExpr == patternExpr)
            {
                return false;
            }

            // For assignments, only the target text is compared. For example, x += 0 is suppressed
            // by x += 2 or by x = 5.
            return warningAsgExpr.Left.GetNormalizedText() == patternExpr.Left.GetNormalizedText();
        }

        /// <summary>
        /// Groups the recorded expressions by syntax kind, wrapping each in a new entry with no
        /// warning data.
        /// </summary>
        private Dictionary<SyntaxKind, List<ExpressionSyntaxV3155>> ListToDictionary(List<ExpressionSyntaxV3155> list)
        {
            var dictionary = new Dictionary<SyntaxKind, List<ExpressionSyntaxV3155>>();

            foreach (var expr in list)
            {
                if (dictionary.TryGetValue(expr.Expression.Kind(), out var values))
                {
                    values.Add(new ExpressionSyntaxV3155(expr.Expression, false));
                }
                else
                {
                    dictionary.Add(expr.Expression.Kind(), new List<ExpressionSyntaxV3155>() { new ExpressionSyntaxV3155(expr.Expression, false) });
                }
            }

            return dictionary;
        }

        private void AddInWarningExpressions(ExpressionSyntax expr, ExpressionSyntax warningNode, string[] messages)
        {
            // Marks the most recently recorded expression, which is the one whose visit triggered
            // the check.
            var exprWarning = _allExpressions.Last();
            exprWarning.IsWarning = true;
            exprWarning.WarningNode = warningNode;
            exprWarning.WarningMessages = messages;
            _warningExpressions.Add(exprWarning);
        }

        /// <summary>
        /// Wraps a recorded expression together with its warning state. WarningNode and
        /// WarningMessages are set only for candidates.
        /// </summary>
        private class ExpressionSyntaxV3155
        {
            public ExpressionSyntax Expression;

            /// <summary>
            /// Set by AddInWarningExpressions, and cleared again by ExcludePatternCopyPaste when a
            /// similar expression exists.
            /// </summary>
            public bool IsWarning;

            /// <summary>
            /// Operand that the diagnostic is attached to. This is the offending 0/1 operand, or
            /// the left operand for the equal-values case.
            /// </summary>
            public ExpressionSyntax WarningNode;
            public string[] WarningMessages;

            public ExpressionSyntaxV3155(ExpressionSyntax expression, bool warning)
            {
                Expression = expression;
                IsWarning = warning;
                WarningNode = null;
                WarningMessages = null;
            }
        }
    }
}
