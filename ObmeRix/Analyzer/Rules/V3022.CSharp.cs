/*
 * Reports V3022 findings: boolean expressions whose value virtual-value analysis proves is fixed,
 * and operands of '?.', '?[' and '??' whose nullness is already known. Each visitor callback picks
 * the sub-expression worth testing for its syntax kind and drops trivial shapes, such as bare
 * names or calls. It then hands that sub-expression to CheckBooleanExpression or
 * CheckNullableExpression. Those two ask the virtual-value engine for a definite outcome, use the
 * numbered CheckException helpers to skip the finding or change its level, and append at most one
 * error per expression. No state is carried from one visit to the next.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// One rule object implements many visitor interfaces, so the walker calls it once for each
    /// matching node; every callback reports only through the results object it is passed.
    /// </summary>
    public class V3022CSharpRule
        : ISingleErrorCodeRule,
        IVisitLocalDeclarationStatementRule,
        IVisitAssignmentExpressionRule,
        IVisitConditionalExpressionRule,
        IVisitIfStatementRule,
        IVisitForStatementRule,
        IVisitWhileStatementRule,
        IVisitDoStatementRule,
        IVisitInvocationExpressionRule,
        IVisitReturnStatementRule,
        IVisitSimpleLambdaExpressionRule,
        IVisitParenthesizedLambdaExpressionRule,
        IVisitWhereClauseRule,
        IVisitConditionalAccessExpressionRule,
        IVisitBinaryExpressionRule
    {
        /// <summary>
        /// Diagnostic code returned by ErrorCode; the message formats used below come from
        /// AnalyzerResources entries with the same prefix.
        /// </summary>
        public const string errorCode = "V3022";
        public const uint DefaultLevel = 1;
        public AnalyzerType AnalyzerType
        {
            get
            {
                return AnalyzerType.General;
            }
        }
        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }
        public uint CWEId
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Starts at DefaultLevel; this is separate from the per-finding level that
        /// CheckBooleanExpression computes and passes to AppendError.
        /// </summary>
        public uint Level { get; private set; } = DefaultLevel;
        /// <summary>
        /// Passed to AppendError for "always true" findings, while CWEId itself returns 0; the
        /// matching "always false" value is on the next line.
        /// </summary>
        private const uint CWEAlwaysTrue = 571;
        private const uint CWEAlwaysFalse = 570;

        /// <summary>
        /// Only initialized declarators are tested, and the initializer is skipped when it is a
        /// bare name, a member access, their negation, or a method call.
        /// </summary>
        public void VisitLocalDeclarationStatement(SemanticModelAdapter model, VisitInfo visitInfo, LocalDeclarationStatementSyntax node, AnalysisResults results)
        {
            foreach (var variable in node.Declaration.Variables)
            {
                var initializer = variable.Initializer;
                if (initializer != null && !CheckException3(initializer.Value) && !(initializer.Value is InvocationExpressionSyntax))
                {
                    CheckBooleanExpression(model, visitInfo.ParentContainer, initializer.Value, results);
                }
            }
        }

        /// <summary>
        /// Only the right-hand side is tested, with the same skips as an initializer, so 'flag =
        /// other;' or 'ok = Compute();' never reach the boolean check.
        /// </summary>
        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (!CheckException3(node.Right) && !(node.Right is InvocationExpressionSyntax))
            {
                CheckBooleanExpression(model, visitInfo.ParentContainer, node.Right, results);
            }
        }

        /// <summary>
        /// The condition is always tested; each branch is tested only when it is not a bare name,
        /// member access or negation of one.
        /// </summary>
        public void VisitConditionalExpression(SemanticModelAdapter model, VisitInfo visitInfo, ConditionalExpressionSyntax node, AnalysisResults results)
        {
            CheckBooleanExpression(model, visitInfo.ParentContainer, node.Condition, results);
            if (!CheckException3(node.WhenTrue))
            {
                CheckBooleanExpression(model, visitInfo.ParentContainer, node.WhenTrue, results);
            }
            if (!CheckException3(node.WhenFalse))
            {
                CheckBooleanExpression(model, visitInfo.ParentContainer, node.WhenFalse, results);
            }
        }

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            CheckBooleanExpression(model, visitInfo.ParentContainer, node.Condition, results);
        }

        /// <summary>
        /// A 'for (;;)' loop has a null Condition, which CheckBooleanExpression returns on at once.
        /// </summary>
        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            CheckBooleanExpression(model, visitInfo.ParentContainer, node.Condition, results);
        }

        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
        {
            CheckBooleanExpression(model, visitInfo.ParentContainer, node.Condition, results);
        }

        public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node, AnalysisResults results)
        {
            CheckBooleanExpression(model, visitInfo.ParentContainer, node.Condition, results);
        }

        /// <summary>
        /// Each argument is tested on its own, so 'Foo(a &gt; 0 &amp;&amp; a &lt; 0)' can be
        /// reported for its first argument.
        /// </summary>
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // Calls that look like Debug/Trace/Contract assertions are skipped entirely, because
            // their arguments are expected to be true.
            if (CheckException2(node))
            {
                return;
            }

            foreach (var argument in node.ArgumentList.Arguments)
            {
                if (!CheckException3(argument.Expression))
                {
                    CheckBooleanExpression(model, visitInfo.ParentContainer, argument.Expression, results);
                }
            }
        }

        /// <summary>
        /// 'return;' gives a null Expression; CheckException3 returns false on null, so the null
        /// goes on to CheckBooleanExpression, which returns at once.
        /// </summary>
        public void VisitReturnStatement(SemanticModelAdapter model, VisitInfo visitInfo, ReturnStatementSyntax node, AnalysisResults results)
        {
            if (CheckException3(node.Expression) || node.Expression is InvocationExpressionSyntax)
            {
                return;
            }

            CheckBooleanExpression(model, visitInfo.ParentContainer, node.Expression, results);
        }

        /// <summary>
        /// Block-bodied lambdas give a null cast result and are ignored; their return statements
        /// reach VisitReturnStatement instead.
        /// </summary>
        public void VisitSimpleLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, SimpleLambdaExpressionSyntax node, AnalysisResults results)
        {
            var expressionSyntax = node.Body as ExpressionSyntax;
            if (expressionSyntax != null)
            {
                CheckBooleanExpression(model, visitInfo.ParentContainer, expressionSyntax, results);
            }
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            var expressionSyntax = node.Body as ExpressionSyntax;
            if (expressionSyntax != null)
            {
                CheckBooleanExpression(model, visitInfo.ParentContainer, expressionSyntax, results);
            }
        }

        public void VisitWhereClause(SemanticModelAdapter model, VisitInfo visitInfo, WhereClauseSyntax node, AnalysisResults results)
        {
            CheckBooleanExpression(model, visitInfo.ParentContainer, node.Condition, results);
        }

        /// <summary>
        /// Builds the operator text shown in the message from the '?' token and the token after it.
        /// </summary>
        public void VisitConditionalAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, ConditionalAccessExpressionSyntax node, AnalysisResults results)
        {
            // SpanStart + 1 is the position just past the one-character '?', so FindToken yields
            // the following '.' or '['.
            var openingBracket = node.FindToken(node.OperatorToken.SpanStart + 1);
            var operatorToken = node.OperatorToken.Text + openingBracket.Text;
            // For 'a?[0]' this turns "?[" into "?[]", while 'a?.b' stays "?.", which is the only
            // spelling that gets the dedicated null-conditional message.
            if (openingBracket.IsKind(SyntaxKind.OpenBracketToken))
            {
                operatorToken += "]";
            }
            CheckNullableExpression(model, visitInfo.ParentContainer, node.Expression, operatorToken, results);
        }

        /// <summary>
        /// Only '??' is handled here, and only its left operand is tested, since that is the value
        /// whose nullness decides which side is used.
        /// </summary>
        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            if (node.Kind() == SyntaxKind.CoalesceExpression)
            {
                CheckNullableExpression(model, visitInfo.ParentContainer, node.Left, node.OperatorToken.Text, results);
            }
        }

        /// <summary>
        /// Reports an expression whose boolean value analysis proves fixed. The filters run before
        /// the evaluator, which is the costly step. The level starts at DefaultLevel, may be raised
        /// to 2 or 3 by the checks below, and the finding may still be dropped by CheckException6
        /// at the end.
        /// </summary>
        private void CheckBooleanExpression(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer, ExpressionSyntax node, AnalysisResults results)
        {
            if (node == null)
            {
                return;
            }

            // Expressions inside assertion arguments are meant to be true, so proving them
            // constant says nothing useful.
            if (SyntaxNodeUtils.IsInsideAssertArguments(node, model))
            {
                return;
            }

            // Skips a 'false &&' or '|| true' form written on purpose, such as 'false && Debug()'.
            if (CheckException1(node))
            {
                return;
            }

            // Skips literals and constant-folded values such as '(bool)true' or a const bool
            // field, which are plainly constant to any reader.
            if (CheckException4(model, node))
            {
                return;
            }

            // Non-boolean expressions reached from argument, return or assignment visitors stop
            // here; for example an int argument is never evaluated.
            var type = model.GetTypeSymbol(node);
            if (type == null || type.SpecialType != SpecialType.System_Boolean)
            {
                return;
            }

            // The finder gathers the known values of variables at this node within the walker's
            // timeout and cancellation token; the evaluator then folds them into a single boolean
            // or null.
            var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfoContainer, node, visitInfoContainer.Walker.TimeoutAndGlobalCancellationToken);
            var evaluator = new BooleanVirtualValuesEvaluator(model, node, virtualValuesFinder.GetVirtualValuesContainer(node));
            var booleanVV = evaluator.Evaluate();
            // A null result means the value is not fixed on every path, so nothing is reported.
            if (booleanVV != null)
            {
                // Formatting the bool with ToLower gives "true" or "false" as in C# source rather
                // than "True"/"False".
                var equalityMessage = string.Format(AnalyzerResources.V3022BooleanMessage, booleanVV.Value.ToString().ToLower());
                var equalityVerboseMessage = string.Format(AnalyzerResources.V3022BooleanVerboseMessage, node.GetNormalizedText(), booleanVV.Value.ToString().ToLower());

                var level = DefaultLevel;

                // Splits the operands into variables and constants; the counts choose the level
                // and the extra hints that follow.
                var nodesCollector = new VariablesAndConstantsCollector(model, node);
                nodesCollector.Visit(node);
                // With no variables at all, for example '1 > 2' written through constants the
                // folding step missed, the finding is lowered to level 2.
                if (nodesCollector.Variables.Count == 0)
                {
                    level = 2;
                }

                if (nodesCollector.Variables.Count == 1)
                {
                    var type1 = nodesCollector.Variables.First().Type;
                    // An unsigned variable compared with a literal zero, such as 'u >= 0' with a
                    // uint u, gets the extra unsigned note and level 2.
                    if (type1 == SpecialType.System_Byte || type1 == SpecialType.System_UInt16 || type1 == SpecialType.System_UInt32 || type1 == SpecialType.System_UInt64)
                    {
                        // The relational check looks at the whole subtree, so 'u >= 0 && flag'
                        // also qualifies when u is the only collected variable.
                        if (node.DescendantNodesAndSelf().Where(item => item.Kind() == SyntaxKind.GreaterThanExpression ||
                                                                        item.Kind() == SyntaxKind.GreaterThanOrEqualExpression ||
                                                                        item.Kind() == SyntaxKind.LessThanExpression ||
                                                                        item.Kind() == SyntaxKind.LessThanOrEqualExpression).Count() > 0)
                        {
                            foreach (var constant in nodesCollector.Constants)
                            {
                                if (TypeUtils.HasIntegerType(constant))
                                {
                                    var num = TypeUtils.ConvertToInteger(constant);
                                    // The first zero constant is enough, so the note is appended
                                    // once even if several zero constants appear.
                                    if (num != null && num == 0)
                                    {
                                        var unsignedTypeMsg = " Unsigned type value is always >= 0.";
                                        equalityMessage += unsignedTypeMsg;
                                        equalityVerboseMessage += unsignedTypeMsg;

                                        level = 2;

                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // These counts scan the whole subtree; for one variable, 'x == 1 && x == 2'
                    // (has '&&', no '||' or '!=') gets the '||' hint.
                    var logicalAndCount = node.DescendantNodesAndSelf().Where(item => item.Kind() == SyntaxKind.LogicalAndExpression).Count();
                    var logicalOrCount = node.DescendantNodesAndSelf().Where(item => item.Kind() == SyntaxKind.LogicalOrExpression).Count();
                    var equalsCount = node.DescendantNodesAndSelf().Where(item => item.Kind() == SyntaxKind.EqualsExpression).Count();
                    var notEqualsCount = node.DescendantNodesAndSelf().Where(item => item.Kind() == SyntaxKind.NotEqualsExpression).Count();

                    if (logicalAndCount > 0 && logicalOrCount == 0 && notEqualsCount == 0)
                    {
                        var orMsg = " Probably the '||' operator should be used here.";
                        equalityMessage += orMsg;
                        equalityVerboseMessage += orMsg;
                    }

                    // The mirror case: 'x != 1 || x != 2' (has '||', no '&&' or '==') gets the
                    // '&&' hint, because all conditions use the same variable.
                    if (logicalOrCount > 0 && logicalAndCount == 0 && equalsCount == 0)
                    {
                        var andMsg = " Probably the '&&' operator should be used here.";
                        equalityMessage += andMsg;
                        equalityVerboseMessage += andMsg;
                    }
                }

                // A binary expression whose two sides are both constant is lowered to level 2 even
                // when the evaluator needed flow data to decide it.
                if (node is BinaryExpressionSyntax binaryExpression)
                {
                    var leftCV = model.GetConstantValue(binaryExpression.Left);
                    // For a member or element access, the receiver counts as the constant; for
                    // example '"abc".Length > 5' gives a constant on each side.
                    if (!leftCV.HasValue && binaryExpression.Left is MemberAccessExpressionSyntax memberAccessExpression)
                    {
                        leftCV = model.GetConstantValue(memberAccessExpression.Expression);
                    }
                    if (!leftCV.HasValue && binaryExpression.Left is ElementAccessExpressionSyntax elementAccessExpression)
                    {
                        leftCV = model.GetConstantValue(elementAccessExpression.Expression);
                    }
                    var rightCV = model.GetConstantValue(binaryExpression.Right);
                    if (!rightCV.HasValue && binaryExpression.Right is MemberAccessExpressionSyntax memberAccessExpression2)
                    {
                        rightCV = model.GetConstantValue(memberAccessExpression2.Expression);
                    }
                    if (!rightCV.HasValue && binaryExpression.Right is ElementAccessExpressionSyntax elementAccessExpression2)
                    {
                        rightCV = model.GetConstantValue(elementAccessExpression2.Expression);
                    }

                    if (leftCV.HasValue && rightCV.HasValue)
                    {
                        level = 2;
                    }
                }

                // Level 3 marks a result that comes from a local seen as never assigned before
                // this point, which CheckException5 detects.
                if (CheckException5(model, node, visitInfoContainer))
                {
                    level = 3;
                }

                // Checked last, so it overrides every level decision above and drops the finding
                // entirely.
                if (CheckException6(model, node))
                {
                    return;
                }

                // CWE 571 goes with "always true" and 570 with "always false", chosen by the
                // evaluated value.
                results.AppendError(this, node, equalityMessage, equalityVerboseMessage, (uint?)level, booleanVV.Value ? CWEAlwaysTrue : CWEAlwaysFalse);
            }
        }

        /// <summary>
        /// Reports when the tested operand is already known to be null or known to be not null;
        /// these findings always use level 1.
        /// </summary>
        private void CheckNullableExpression(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer, ExpressionSyntax node, string operatorToken, AnalysisResults results)
        {
            if (SyntaxNodeUtils.IsInsideAssertArguments(node, model))
            {
                return;
            }

            // Only a Set state is trusted; any other state means the engine could not settle the
            // reference here.
            var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfoContainer, node);
            if (virtualValue.State != VirtualState.Set)
            {
                return;
            }

            // IsNull is a nullable bool: true for known null, false for known not-null, no value
            // when unknown, in which case nothing is reported.
            var isNull = virtualValue.IsNull;

            if (isNull.HasValue)
            {
                uint cwe;
                string currentState;
                string equalityMessage;
                string equalityVerboseMessage;
                // A known-null operand means the non-null branch of '?.' or '??' can never run,
                // hence the "always false" CWE.
                if (isNull == true)
                {
                    cwe = CWEAlwaysFalse;
                    currentState = "null";
                    // Only the exact "?." text gets the dedicated message; "?[]" and "??" use the
                    // general nullable format.
                    if (operatorToken == "?.")
                    {
                        equalityMessage = string.Format(AnalyzerResources.V3022NullableNullConditionalNullMessage, currentState, operatorToken);
                        equalityVerboseMessage = string.Format(AnalyzerResources.V3022NullableNullConditionalNullVerboseMessage, node.GetNormalizedText(), currentState, operatorToken);
                    }
                    else
                    {
                        equalityMessage = string.Format(AnalyzerResources.V3022NullableMessage, currentState, operatorToken);
                        equalityVerboseMessage = string.Format(AnalyzerResources.V3022NullableVerboseMessage, node.GetNormalizedText(), currentState, operatorToken);
                    }
                }
                else
                {
                    cwe = CWEAlwaysTrue;
                    currentState = "not null";
                    equalityMessage = string.Format(AnalyzerResources.V3022NullableMessage, currentState, operatorToken);
                    equalityVerboseMessage = string.Format(AnalyzerResources.V3022NullableVerboseMessage, node.GetNormalizedText(), currentState, operatorToken);
                }

                // Level 1 is fixed here; none of the level adjustments from the boolean path
                // apply.
                results.AppendError(this, node, equalityMessage, equalityVerboseMessage, 1, cwe);
            }
        }

        /// <summary>
        /// True for a top-level '&amp;&amp;' with a literal false operand or '||' with a literal
        /// true operand on either side; a parenthesized literal is not a LiteralExpressionSyntax,
        /// so '(false) &amp;&amp; x' is not matched.
        /// </summary>
        private bool CheckException1(ExpressionSyntax node)
        {
            if (node is BinaryExpressionSyntax expression)
            {
                var left = expression.Left as LiteralExpressionSyntax;
                var right = expression.Right as LiteralExpressionSyntax;

                if (left != null && left.Kind() == SyntaxKind.FalseLiteralExpression && node.Kind() == SyntaxKind.LogicalAndExpression)
                {
                    return true;
                }

                if (right != null && right.Kind() == SyntaxKind.FalseLiteralExpression && node.Kind() == SyntaxKind.LogicalAndExpression)
                {
                    return true;
                }

                if (left != null && left.Kind() == SyntaxKind.TrueLiteralExpression && node.Kind() == SyntaxKind.LogicalOrExpression)
                {
                    return true;
                }

                if (right != null && right.Kind() == SyntaxKind.TrueLiteralExpression && node.Kind() == SyntaxKind.LogicalOrExpression)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches on the last two identifier names in the invoked expression, so
        /// 'System.Diagnostics.Debug.Assert(x)' gives "Debug" and "Assert", and so does
        /// 'Debug.Assert(x)'.
        /// </summary>
        private bool CheckException2(InvocationExpressionSyntax node)
        {
            // A bare 'Assert(x)' call has no descendant names, so the count check below returns
            // false for it.
            var names = node.Expression.DescendantNodes().OfType<IdentifierNameSyntax>().ToList();
            if (names.Count < 2)
            {
                return false;
            }

            var firstName = names[names.Count - 2].Identifier.Text;
            var secondName = names[names.Count - 1].Identifier.Text;

            if (firstName == "Debug" && secondName == "Assert")
            {
                return true;
            }

            if (firstName == "Trace" && secondName == "Assert")
            {
                return true;
            }

            if (firstName == "Contract" && secondName == "Assert")
            {
                return true;
            }

            if (firstName == "Contract" && secondName == "Invariant")
            {
                return true;
            }

            if (firstName == "Contract" && secondName == "Requires")
            {
                return true;
            }

            if (firstName == "Contract" && secondName == "Ensures")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for shapes too simple to be worth reporting as assignment or argument values: a
        /// name or 'a.b' in any parentheses, or its logical negation such as '!flag'. Null input
        /// returns false.
        /// </summary>
        private bool CheckException3(ExpressionSyntax expression)
        {
            if (expression is null)
            {
                return false;
            }

            if (expression.SkipParenthesize().Kind() == SyntaxKind.IdentifierName ||
                expression.SkipParenthesize().Kind() == SyntaxKind.SimpleMemberAccessExpression)
            {
                return true;
            }

            // The negation test uses the expression itself, so '(!flag)' is not matched here,
            // while '!(flag)' is matched through its operand.
            if (expression is PrefixUnaryExpressionSyntax unaryExpression && unaryExpression.Kind() == SyntaxKind.LogicalNotExpression)
            {
                if (unaryExpression.Operand.SkipParenthesize().Kind() == SyntaxKind.IdentifierName ||
                    unaryExpression.Operand.SkipParenthesize().Kind() == SyntaxKind.SimpleMemberAccessExpression)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Binary expressions always return false here, so 'true &amp;&amp; x' is still handled by
        /// CheckException1 and the evaluator.
        /// </summary>
        private bool CheckException4(SemanticModelAdapter model, ExpressionSyntax expression)
        {
            if (expression is BinaryExpressionSyntax)
            {
                return false;
            }

            ExpressionSyntax innerExpression = expression;
            // Each pass strips one parenthesis layer and then at most one cast, so '((bool)(x))'
            // unwraps fully across several passes.
            while (innerExpression is ParenthesizedExpressionSyntax or CastExpressionSyntax)
            {
                if (innerExpression is ParenthesizedExpressionSyntax parenthesizedExpression)
                {
                    innerExpression = parenthesizedExpression.Expression;
                }
                if (innerExpression is CastExpressionSyntax castExpression)
                {
                    innerExpression = castExpression.Expression;
                }
            }

            // Only a compile-time bool constant counts; a constant of another type leaves the
            // expression to the type check that follows.
            var constantValue = model.GetConstantValue(innerExpression);
            if (constantValue.HasValue && constantValue.Value is bool)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the expression hinges on a local whose value analysis reports it as
        /// not assigned, for example an identifier, its prefix-unary form, or a comparison of it
        /// with a constant; the caller then sets level 3.
        /// </summary>
        private bool CheckException5(SemanticModelAdapter model, ExpressionSyntax node, VisitInfoContainer visitInfoContainer)
        {
            // Returns true when any virtual-value kind reports Assigned == false, but returns
            // false before that if an earlier if condition in the same member mentions the
            // identifier.
            Func<IdentifierNameSyntax, bool> IsAssigned = (IdentifierNameSyntax identifier) =>
            {
                // Climbs to the first enclosing member and then stops there, so only the if
                // statements of that member are scanned.
                for (var parent = node.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent is MemberDeclarationSyntax memberDeclaration)
                    {
                        var ifStatements = memberDeclaration.DescendantNodes().OfType<IfStatementSyntax>();

                        // DescendantNodes yields nodes in source order, so scanning halts at the
                        // if whose condition is this node; for a non-if condition every if in the
                        // member is scanned.
                        foreach (var ifStatement in ifStatements)
                        {
                            if (ifStatement.Condition == node)
                            {
                                break;
                            }

                            var conditionNodes = ifStatement.Condition.DescendantNodesAndSelf();
                            foreach (var conditionNode in conditionNodes)
                            {
                                // A match means the local was already tested earlier, so the
                                // expression is not treated as reading an unassigned local.
                                if (SyntaxNodeUtils.CheckNodesSimilarity(model, conditionNode, identifier, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    }
                }

                // Fields, parameters and properties are excluded; only locals have the
                // flow-tracked values used below.
                var symbol = model.GetSymbol(identifier) as ILocalSymbol;
                if (symbol == null)
                {
                    return false;
                }

                var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfoContainer, identifier, visitInfoContainer.Walker.TimeoutAndGlobalCancellationToken);
                var virtualValuesContainer = virtualValuesFinder.GetVirtualValuesContainer(identifier);

                var type = TypeUtils.GetTypeSymbol(symbol);

                var typeKind = TypeUtils.GetSpecialType(type);
                // Each type family asks its own virtual-value kind; a string may also reach the
                // reference check further down.
                if (typeKind == SpecialType.System_Boolean)
                {
                    var booleanVV = VirtualValuesUtils.GetBooleanVirtualValue(model, virtualValuesContainer, identifier, analyzeFullExpression: false);
                    if (booleanVV.Assigned == false)
                    {
                        return true;
                    }
                }

                if (TypeUtils.IsIntegerType(typeKind))
                {
                    var integerVV = VirtualValuesUtils.GetIntegerVirtualValue(model, virtualValuesContainer, identifier, analyzeFullExpression: false);
                    if (integerVV.Assigned == false)
                    {
                        return true;
                    }
                }

                if (typeKind == SpecialType.System_String)
                {
                    var stringVV = VirtualValuesUtils.GetStringVirtualValue(model, virtualValuesContainer, identifier, analyzeFullExpression: false);
                    if (stringVV.Assigned == false)
                    {
                        return true;
                    }
                }

                if (type is not null && type.IsReferenceType)
                {
                    var referenceVV = VirtualValuesUtils.GetReferenceVirtualValue(model, virtualValuesContainer, identifier, false, visitInfoContainer.Walker.TimeoutAndGlobalCancellationToken);
                    if (referenceVV.Assigned == false)
                    {
                        return true;
                    }
                }

                return false;
            };

            // A prefix unary operand is accepted for any operator, not only '!', so '-x' and '++x'
            // also qualify.
            if (node is IdentifierNameSyntax identifierName && IsAssigned(identifierName))
            {
                return true;
            }

            if (node is PrefixUnaryExpressionSyntax unaryExpression && unaryExpression.Operand is IdentifierNameSyntax unaryIdentifier &&
                IsAssigned(unaryIdentifier))
            {
                return true;
            }

            // Only a constant on the opposite side qualifies, as in 'count == 0' or '0 == count'.
            if (node is BinaryExpressionSyntax binaryExpression)
            {
                var leftCV = model.GetConstantValue(binaryExpression.Left);
                var rightCV = model.GetConstantValue(binaryExpression.Right);

                if (rightCV.HasValue && binaryExpression.Left is IdentifierNameSyntax leftIdentifier)
                {
                    if (IsAssigned(leftIdentifier))
                    {
                        return true;
                    }
                }

                if (leftCV.HasValue && binaryExpression.Right is IdentifierNameSyntax rightIdentifier)
                {
                    if (IsAssigned(rightIdentifier))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true to drop the finding when the condition belongs to the third or a deeper
        /// 'else if' in a chain whose three nearest conditions all use the same non-constant
        /// expression.
        /// </summary>
        private bool CheckException6(SemanticModelAdapter model, SyntaxNode node)
        {
            // The first non-constant name or access found becomes the reference, and it is kept
            // across every if in the chain.
            ExpressionSyntax reference = null;
            int parents = 0;

            while (true)
            {
                // On the first pass the node must be the condition of an if; later passes start
                // from an else clause, whose parent is the outer if.
                if (!(node.Parent is IfStatementSyntax ifStatement))
                {
                    return false;
                }

                // Names, member accesses and element accesses are collected from the condition;
                // constants among them are ignored by the check below.
                var expressions = ifStatement.Condition.DescendantNodesAndSelf()
                    .Where(item => item.Kind() == SyntaxKind.IdentifierName ||
                                   item.Kind() == SyntaxKind.SimpleMemberAccessExpression ||
                                   item.Kind() == SyntaxKind.ElementAccessExpression)
                    .OfType<ExpressionSyntax>();

                // Trace for 'if (x == 1) .. else if (x == 2) .. else if (x == 3)' starting at 'x
                // == 3': each condition yields x, it matches the reference, and the third level is
                // reached.
                foreach (var expression in expressions)
                {
                    var exprCV = model.GetConstantValue(expression);
                    if (!exprCV.HasValue)
                    {
                        if (reference == null)
                        {
                            reference = expression;
                        }
                        else if (!SyntaxNodeUtils.CompareExpressions(model, reference, expression, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        {
                            return false;
                        }
                    }
                }

                // Three if statements are compared (parents 0, 1 and 2); reaching the third ends
                // the loop with true.
                if (parents == 2)
                {
                    break;
                }

                node = ifStatement.Parent;

                // Any parent other than an else clause means the chain is shorter than three, so
                // the finding is kept.
                if (node.Kind() != SyntaxKind.ElseClause)
                {
                    return false;
                }

                parents++;
            }

            return true;
        }
    }
}
