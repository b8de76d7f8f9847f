/*
 * Detects integer overflow and underflow in C# code as the syntax walker visits nodes, and reports
 * each case under one error code with CWE 190 or 191. Binary arithmetic, prefix and postfix
 * increments, compound assignments and casts are judged from the integer virtual values computed
 * for them. Call, constructor and declared-property arguments are checked for overflow annotations
 * raised inside the callee. Instance fields carry walker state between visits: a checked-context
 * depth, a GetHashCode flag, the binary expression already reported and a queue of postfix
 * expressions. Each is set in a Visit method and undone or drained by a handler attached to
 * visitInfo.AfterNodeVisit for the same node.
 */
using System.Linq;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Rule object subscribed to many visit hooks; because its suppression state lives in instance
    /// fields, one instance must see the nodes of a walk in order, and its flags are only
    /// consistent if every AfterNodeVisit handler it attaches is raised.
    /// </summary>
    public class V3217CSharpRule : ISingleErrorCodeRule, IRule, IRuleInfo,
        IVisitBinaryExpressionRule, IVisitCheckedStatementRule, IVisitCheckedExpressionRule,
        IVisitPrefixUnaryExpressionRule, IVisitPostfixUnaryExpressionRule, IVisitVariableDeclaratorRule,
        IVisitAssignmentExpressionRule, IVisitExpressionStatementRule, IVisitMethodDeclarationRule,
        IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule,
        IVisitImplicitObjectCreationExpressionRule, IVisitCastExpressionRule
    {
        public readonly static string errorCode = "V3217";
        public string ErrorCode => errorCode;
        /// <summary>
        /// Default level of the rule; several reports below override it with level 3, and
        /// interprocedural reports pass this value explicitly.
        /// </summary>
        public uint Level => 1;

        /// <summary>
        /// Level given to reports where a tainted operand is blamed, set apart from the level-1
        /// default.
        /// </summary>
        private const uint _taintErrorLevel = 3;

        /// <summary>
        /// The rule-level CWE is always the overflow one; individual reports choose 190 or 191
        /// through GetCWE.
        /// </summary>
        public uint CWEId => _CWEIdOverflow;
        private uint _CWEIdOverflow => 190;
        private uint _CWEIdUnderflow => 191;

        /// <summary>
        /// Words inserted into the message templates; comparing against these constants selects the
        /// report wording.
        /// </summary>
        private const string _overflow = "overflow";
        private const string _underflow = "underflow";

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        // We assign a binary expression to this variable in order to avoids generation of
        // duplicate warnings on the nested expressions which might overflow.
        private BinaryExpressionSyntax _parentBinaryExpressionSyntax;

        /// <summary>
        /// Postfix expressions queued by VisitPostfixUnaryExpression and evaluated later by the
        /// handler of the enclosing declarator, assignment or expression statement, so that they
        /// are judged with the full statement in view.
        /// </summary>
        private readonly List<PostfixUnaryExpressionSyntax> _postfixUnaryExpressionsForProcessing = 
            new List<PostfixUnaryExpressionSyntax>();

        /// <summary>
        /// Set by ProcessCastExpression when it reports a cast; ProcessAssignmentExpression returns
        /// early while it is non-null.
        /// </summary>
        private CastExpressionSyntax _parentCastExpressionSyntax;

        /// <summary>
        /// Nesting depth of checked statements and expressions; any value above zero silences all
        /// checks, since in a checked context overflow throws instead of wrapping. A counter rather
        /// than a flag keeps nested checked blocks correct.
        /// </summary>
        private int _checkedDeep;
        /// <summary>
        /// True while inside a method named GetHashCode, where wrapping arithmetic is not reported.
        /// </summary>
        private bool _insideGetHashCode;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            BinaryExpressionSyntax node, AnalysisResults results)
        {
            // A non-null parent means an enclosing binary expression has already been reported, so
            // nested parts of it would only duplicate that warning.
            if (_parentBinaryExpressionSyntax != null || _checkedDeep > 0 || _insideGetHashCode)
                return;

            // Only +, -, * and / are checked; shifts, modulo and bitwise operators pass through.
            var kind = node.Kind();
            if (!(kind == SyntaxKind.AddExpression || kind == SyntaxKind.SubtractExpression ||
                  kind == SyntaxKind.MultiplyExpression || kind == SyntaxKind.DivideExpression) )
                return;

            // Overloaded operators run user code, so their result cannot be judged by integer
            // range rules.
            if (model.TryGetSymbol(node, out IMethodSymbol methodSymbol))
            {
                if (methodSymbol.MethodKind == MethodKind.UserDefinedOperator)
                    return;
            }

            if (SyntaxNodeUtils.IsExcludedMethodInIfConditionV3217Case(model, node))
                return;

            // Both operands must be of an integer special type; a mixed or floating-point operand
            // ends the check.
            if (!TypeUtils.IsIntegerType(model.GetTypeSymbol(node.Left)?.SpecialType) || 
                !TypeUtils.IsIntegerType(model.GetTypeSymbol(node.Right)?.SpecialType))
                    return;

            // The values of the whole expression and of each operand are computed separately: the
            // whole value decides definite or possible overflow, the operands decide taint blame.
            var binaryValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                needToCheckBigInteger: true);

            var leftValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node.Left,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                needToCheckBigInteger: true);

            var rightValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node.Right,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                needToCheckBigInteger: true);

            // Taint reports take priority; when one is made, the parent binary expression is
            // already set, so no second report follows for this node.
            if (TryProcessTaintCase(visitInfo, node, results, binaryValue, leftValue, rightValue))
                return;

            // No definite verdict: the expression can only possibly overflow, so it is reported
            // only if no enclosing condition seems to guard it.
            if (!binaryValue.OverflowForAllValues.HasValue)
            {
                // Example: in `a + b < a ? 0 : a + b` the operands a and b of the arm are all
                // found in the condition, so the arm counts as guarded and nothing is reported.
                var conditionalExpressionSyntax = node.UpTo<ConditionalExpressionSyntax>();
                if (conditionalExpressionSyntax != null && conditionalExpressionSyntax.Condition is BinaryExpressionSyntax binaryCondition)
                {
                    if (PossibleCheckedByConditon(model, node, binaryCondition))
                        return;
                }

                var ifStatement = node.UpTo<IfStatementSyntax>();
                if (ifStatement != null && ifStatement.Condition is BinaryExpressionSyntax ifCondition)
                {
                    if (PossibleCheckedByConditon(model, node, ifCondition))
                        return;
                }

                // overflowType stays null for any other overflow state, which means no report for
                // this node.
                string overflowType = null;
                if (binaryValue.PossiblyOverflowed == IntegerVirtualValue.OverflowState.Overflow)
                    overflowType = _overflow;
                else if (binaryValue.PossiblyOverflowed == IntegerVirtualValue.OverflowState.Underflow)
                    overflowType = _underflow;

                // Possible overflow inside for, while and do loops is not reported, since
                // loop-carried values make the estimate unreliable here.
                if (overflowType != null && node.UpToKind(SyntaxKind.ForStatement, SyntaxKind.WhileStatement, SyntaxKind.DoStatement) == null)
                {
                    results.AppendError(
                        ruleInfo: this,
                        node: node,
                        message: string.Format(AnalyzerResources.V3217Message, overflowType),
                        verboseMessage: string.Format(AnalyzerResources.V3217MessageVerbose, overflowType, node.GetNormalizedText()),
                                        level: 3,
                                        verboseMessageTemplate: AnalyzerResources.V3217MessageVerbose,
                                        cwe: GetCWE(overflowType == _overflow),
                                        sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });
                }
                // This path does not set the parent field, so nested binary expressions of an
                // unreported or possibly-overflowing expression are still checked on their own.
                return;
            }

            // From here overflow is certain; marking the node suppresses nested binary, cast and
            // assignment reports until its AfterNodeVisit handler clears the field.
            _parentBinaryExpressionSyntax = node;
            visitInfo.AfterNodeVisit += (sender, e) => _parentBinaryExpressionSyntax = null;

            // GetCWE maps true to 190 and false to 191, so the message word follows the same
            // verdict.
            var cwe = GetCWE(binaryValue.OverflowForAllValues.Value);
            var overflowTypeForMessage = _overflow;
            if (cwe == _CWEIdUnderflow)
                overflowTypeForMessage = _underflow;

            results.AppendError(
                ruleInfo: this,
                node: node,
                message: string.Format(AnalyzerResources.V3217Message, overflowTypeForMessage),
                verboseMessage: string.Format(AnalyzerResources.V3217MessageVerbose, overflowTypeForMessage, node.GetNormalizedText()),
                            verboseMessageTemplate: AnalyzerResources.V3217MessageVerbose,
                            cwe: GetCWE(binaryValue.OverflowForAllValues.Value),
                            sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });
        }

        public void VisitCheckedStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            CheckedStatementSyntax node, AnalysisResults results)
        {
            // Incremented on entry and decremented in the handler, so the depth returns to its
            // earlier value once the checked statement's handler runs.
            _checkedDeep++;
            visitInfo.AfterNodeVisit += (sender, e) => _checkedDeep--;
        }

        public void VisitCheckedExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            CheckedExpressionSyntax node, AnalysisResults results)
        {
            _checkedDeep++;
            visitInfo.AfterNodeVisit += (sender, e) => _checkedDeep--;
        }

        public void VisitPrefixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            PrefixUnaryExpressionSyntax node, AnalysisResults results)
        {
            // Prefix increments and decrements are judged right away, unlike postfix ones, which
            // are queued.
            if (_checkedDeep > 0 || _insideGetHashCode)
                return;

            var virtualValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                needToCheckBigInteger: true);

            // Only a definite verdict is reported; a possible overflow of ++x or --x is ignored.
            if (virtualValue.OverflowForAllValues.HasValue)
            {
                var cwe = GetCWE(virtualValue.OverflowForAllValues.Value);
                var overflowType = _overflow;
                if (cwe == _CWEIdUnderflow)
                    overflowType = _underflow;

                results.AppendError(
                    ruleInfo: this,
                    node: node,
                    message: string.Format(AnalyzerResources.V3217Message, overflowType),
                    verboseMessage: string.Format(AnalyzerResources.V3217MessageVerbose, overflowType, node.GetNormalizedText()),
                                verboseMessageTemplate: AnalyzerResources.V3217MessageVerbose,
                                cwe: cwe,
                                sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });
            }
        }

        public void VisitPostfixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            PostfixUnaryExpressionSyntax node, AnalysisResults results)
        {
            if (_checkedDeep > 0 || _insideGetHashCode)
                return;

            // Queued rather than evaluated, because the enclosing statement's handler processes
            // the queue.
            _postfixUnaryExpressionsForProcessing.Add(node);
        }

        public void VisitVariableDeclarator(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            VariableDeclaratorSyntax node,
            AnalysisResults results)
        {
            if (_checkedDeep > 0 || _insideGetHashCode)
                return;

            // The handler reads the shared list when it fires, not a copy, so it processes the
            // postfix expressions added between the Clear below and the event.
            visitInfo.AfterNodeVisit += (sender, e) =>
            {
                foreach (var postfixUnaryExpressionSyntax in _postfixUnaryExpressionsForProcessing)
                {
                    ProcessPostfixUnaryExpression(postfixUnaryExpressionSyntax, model, visitInfo, results);
                }
            };
            // Clearing after subscribing drops entries queued before this declarator; only those
            // of its own subtree reach the handler.
            _postfixUnaryExpressionsForProcessing.Clear();
        }

        public void VisitCastExpression(SemanticModelAdapter model, VisitInfo visitInfo, CastExpressionSyntax node, AnalysisResults results)
        {
            // Casting to object only boxes the value and never changes it numerically, so it is
            // skipped before any other test.
            var castType = model.GetTypeSymbol(node);
            if (castType?.SpecialType == SpecialType.System_Object)
                return;

            if (_parentBinaryExpressionSyntax != null || _checkedDeep > 0 || _insideGetHashCode)
                return;

            if (SyntaxNodeUtils.IsExcludedMethodInIfConditionV3217Case(model, node))
                return;

            // The cast is evaluated in the handler; the same handler clears
            // _parentCastExpressionSyntax right after ProcessCastExpression may have set it.
            visitInfo.AfterNodeVisit += (sender, e) =>
                                        {
                                            ProcessCastExpression(node, model, visitInfo, results);
                                            _parentCastExpressionSyntax = null;
                                        };
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (_parentBinaryExpressionSyntax != null || _checkedDeep > 0 || _insideGetHashCode)
                return;

            if (SyntaxNodeUtils.IsExcludedMethodInIfConditionV3217Case(model, node))
                return;

            // Assigning to a property with source in the compilation calls a setter the analysis
            // can inspect, so the right-hand side is checked like a single call argument.
            var symbol = model.GetSymbol(node.Left);
            if (symbol != null && symbol.Kind == SymbolKind.Property && symbol.DeclaringSyntaxReferences.Any())
            {
                ProcessInterprocedural(model, visitInfo.ParentContainer, new List<ExpressionSyntax> { node.Right },
                    node, visitInfo, results);
            }

            // Handlers run in subscription order: the compound assignment is checked before the
            // postfix expressions queued inside the assignment.
            visitInfo.AfterNodeVisit += (sender, e) => ProcessAssignmentExpression(node, model, visitInfo, results);
            visitInfo.AfterNodeVisit += (sender, e) =>
            {
                foreach (var postfixUnaryExpressionSyntax in _postfixUnaryExpressionsForProcessing)
                {
                    ProcessPostfixUnaryExpression(postfixUnaryExpressionSyntax, model, visitInfo, results);
                }
            };
            // Same capture-then-clear pattern as in VisitVariableDeclarator: only postfix
            // expressions queued after this point are processed by the handler above.
            _postfixUnaryExpressionsForProcessing.Clear();
        }

        public void VisitExpressionStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            ExpressionStatementSyntax node, AnalysisResults results)
        {
            if (_checkedDeep > 0 || _insideGetHashCode)
                return;

            visitInfo.AfterNodeVisit += (sender, e) =>
            {
                foreach (var postfixUnaryExpressionSyntax in _postfixUnaryExpressionsForProcessing)
                {
                    ProcessPostfixUnaryExpression(postfixUnaryExpressionSyntax, model, visitInfo, results);
                }
            };
            _postfixUnaryExpressionsForProcessing.Clear();
        }

        public void VisitMethodDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            MethodDeclarationSyntax node,
            AnalysisResults results)
        {
            // Matched by name only, so any method named GetHashCode, whatever its parameters,
            // silences the rule until its handler resets the flag.
            if (model.TryGetSymbol(node, out IMethodSymbol methodSymbol) && methodSymbol.Name == "GetHashCode")
            {
                _insideGetHashCode = true;
                visitInfo.AfterNodeVisit += (sender, e) => _insideGetHashCode = false;
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            // Each argument expression is passed in order; ProcessInterprocedural numbers them
            // from 1 for the message.
            if (node.ArgumentList != null)
            {
                ProcessInterprocedural(model, visitInfo.ParentContainer, 
                    node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(), node, visitInfo, results);
            }
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            // ArgumentList is null when an object creation has an initializer but no parentheses;
            // such nodes have no arguments to check.
            if (node.ArgumentList != null)
            {
                ProcessInterprocedural(model, visitInfo.ParentContainer, 
                    node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(), node, visitInfo, results);
            }
        }

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            if (node.ArgumentList != null)
            {
                ProcessInterprocedural(model, visitInfo.ParentContainer, 
                    node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(), node, visitInfo, results);
            }
        }

        /// <summary>
        /// Reports a binary expression whose overflow is blamed on a tainted operand and returns
        /// true; on false the caller continues with the range-based checks.
        /// </summary>
        private bool TryProcessTaintCase(
            VisitInfo visitInfo, 
            BinaryExpressionSyntax node,
            AnalysisResults results,
            IntegerVirtualValue binaryValue, 
            IntegerVirtualValue leftValue, 
            IntegerVirtualValue rightValue)
        {
            if (TryGetTaintedNode(node, binaryValue, leftValue, rightValue, out SyntaxNode taintedNode))
            {
                // The CWE is always 190 here, even though the message says overflow or underflow.
                var cwe = _CWEIdOverflow;
                const string overflowTypeForMessage = "overflow or underflow";

                results.AppendError(
                    ruleInfo: this,
                    node: node,
                    message: string.Format(AnalyzerResources.V3217MessageTaint, overflowTypeForMessage),
                    verboseMessage: string.Format(AnalyzerResources.V3217MessageTaintVerbose, overflowTypeForMessage, node.GetNormalizedText(), taintedNode.GetNormalizedText()),
                                level: _taintErrorLevel,
                                verboseMessageTemplate: AnalyzerResources.V3217MessageTaintVerbose,
                                cwe: cwe,
                                sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });

                // Setting the parent stops nested binary expressions from being reported a second
                // time, as in the definite-overflow path.
                _parentBinaryExpressionSyntax = node;
                visitInfo.AfterNodeVisit += (sender, e) => _parentBinaryExpressionSyntax = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Evaluates a queued postfix expression and reports only a definite verdict, with the CWE
        /// and wording chosen by GetCWE.
        /// </summary>
        private void ProcessPostfixUnaryExpression(
            PostfixUnaryExpressionSyntax node,
            SemanticModelAdapter model, 
            VisitInfo visitInfo, 
            AnalysisResults results)
        {
            var virtualValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                true, true);

            if (virtualValue.OverflowForAllValues.HasValue)
            {
                var cwe = GetCWE(virtualValue.OverflowForAllValues.Value);
                var overflowType = _overflow;
                if (cwe == _CWEIdUnderflow)
                    overflowType = _underflow;

                results.AppendError(
                    ruleInfo: this,
                    node: node,
                    message: string.Format(AnalyzerResources.V3217Message, overflowType),
                    verboseMessage: string.Format(AnalyzerResources.V3217MessageVerbose, overflowType, node.GetNormalizedText()),
                                verboseMessageTemplate: AnalyzerResources.V3217MessageVerbose,
                                cwe: cwe,
                                sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });
            }
        }

        private void ProcessCastExpression(CastExpressionSyntax node, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            // This call passes no cancellation token, unlike the other evaluations in this class.
            var castedValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node, needToCheckBigInteger: true);

            if (castedValue.OverflowForAllValues.HasValue)
            {
                _parentCastExpressionSyntax = node;
                var cwe = GetCWE(castedValue.OverflowForAllValues.Value);
                var overflowType = _overflow;
                if (cwe == _CWEIdUnderflow)
                    overflowType = _underflow;

                results.AppendError(
                    ruleInfo: this,
                    node: node,
                    message: string.Format(AnalyzerResources.V3217Message, overflowType),
                    verboseMessage: string.Format(AnalyzerResources.V3217MessageVerbose, overflowType, node.GetNormalizedText()),
                                level: 3,
                                verboseMessageTemplate: AnalyzerResources.V3217MessageVerbose,
                                cwe: cwe,
                                sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });
            }
        }

        /// <summary>
        /// Checks compound assignments by the value of the left side after the operation; plain `=`
        /// and other compound operators return early.
        /// </summary>
        private void ProcessAssignmentExpression(
            AssignmentExpressionSyntax node,
            SemanticModelAdapter model, 
            VisitInfo visitInfo, 
            AnalysisResults results)
        {
            // While a reported cast still holds this field, the assignment is not reported as
            // well.
            if (_parentCastExpressionSyntax != null)
                return;

            var kind = node.Kind();
            if (kind != SyntaxKind.AddAssignmentExpression && kind != SyntaxKind.SubtractAssignmentExpression &&
                kind != SyntaxKind.MultiplyAssignmentExpression && kind != SyntaxKind.DivideAssignmentExpression)
                return;

            // The left side is evaluated, not the right, so for `x += y` the result stored in x
            // decides the verdict.
            var value = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node.Left,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                needToCheckBigInteger: true);

            if (value.OverflowForAllValues.HasValue)
            {
                var cwe = GetCWE(value.OverflowForAllValues.Value);
                var overflowType = _overflow;
                if (cwe == _CWEIdUnderflow)
                    overflowType = _underflow;

                results.AppendError(
                    ruleInfo: this,
                    node: node,
                    message: string.Format(AnalyzerResources.V3217Message, overflowType),
                    verboseMessage: string.Format(AnalyzerResources.V3217MessageVerbose, overflowType, node.GetNormalizedText()),
                                verboseMessageTemplate: AnalyzerResources.V3217MessageVerbose,
                                        cwe: cwe,
                                        sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });
            }
        }

        /// <summary>
        /// Checks each argument passed to a call, constructor or property setter for overflow or
        /// underflow annotations raised inside the callee, and reports both the call and the site
        /// inside the callee where the arithmetic happens.
        /// </summary>
        private void ProcessInterprocedural(
            SemanticModelAdapter model,
            VisitInfoContainer parentContainer,
            List<ExpressionSyntax> arguments,
            ExpressionSyntax node,
            VisitInfo visitInfo,
            AnalysisResults results)
        {
            // An empty argument list needs no virtual values, so the container is not built.
            if (!arguments.Any())
                return;

            // One container is built for the call node and shared by all its arguments.
            var virtualValuesContainer = VirtualValuesFinder.Create(
                model, 
                parentContainer, 
                node, 
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                 .GetVirtualValuesContainer(node);

            uint position = 0;
            UtilizationEventType annotation = UtilizationEventType.Dereference;
            uint cwe;
            string overflowType;
            foreach (var argument in arguments)
            {
                // Positions start at 1 and count every argument, so in `Foo(a, b)` the second
                // argument gets position 2 even when the first produced no report.
                position++;
                // Only the first integer value is used; arguments with no integer value are
                // skipped.
                var arithmeticValue = VirtualValuesUtils.GetAnnotatedValuesFromArgument(
                    model, 
                    virtualValuesContainer,
                    node, 
                    argument,
                    visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .OfType<IntegerVirtualValue>()
                    .FirstOrDefault();

                if (arithmeticValue != null)
                {
                    var variableAnnotations = arithmeticValue.Annotations
                                                             .OfType<VariableAnnotation<UtilizationEventType>>()
                                                             .Where(annotation =>
                                                                        annotation.Type == UtilizationEventType.ArithmeticOverflow ||
                                                                        annotation.Type == UtilizationEventType.ArithmeticUnderflow);

                    if (variableAnnotations.Any())
                    {
                        foreach (var variableAnnotation in variableAnnotations)
                        {
                            // Only annotations raised by this very argument node count, so an
                            // annotation produced by another argument is not blamed on this one.
                            if (variableAnnotation.OriginatingNode == argument) // Finding a variable that affects the arithmetics
                            {
                                annotation = variableAnnotation.Type;
                                if (annotation == UtilizationEventType.ArithmeticOverflow)
                                {
                                    overflowType = _overflow;
                                    cwe = _CWEIdOverflow;
                                }
                                else if (annotation == UtilizationEventType.ArithmeticUnderflow)
                                {
                                    overflowType = _underflow;
                                    cwe = _CWEIdUnderflow;
                                }
                                else continue;

                                // Each matching annotation gives its own report, so one argument
                                // can yield several warnings when the callee overflows at several
                                // sites.
                                CreateMessageInterproc(
                                    model,
                                    node,
                                    variableAnnotation.Site,
                                    overflowType,
                                    position,
                                    argument,
                                    out string defaultMessage,
                                    out string verboseMessage);

                                results.AppendError(
                                    ruleInfo: this,
                                    nodes: new List<SyntaxNode> { node, variableAnnotation.Site },
                                    message: defaultMessage,
                                    verboseMessage: verboseMessage,
                                    level: Level,
                                    cwe: cwe,
                                    verboseMessageTemplate: AnalyzerResources.V3217MessageInterproceduralVerbose,
                                    sastMetrics: new[] { "SEC-OVERFLOW-OR-INT-UINT" });
                            }
                        }
                    }
                }
            }
        }

        // This method checks if some binary expression was already checked by the binary expression from the condition. For example:
        // if (a + b < a) {};
        // return a + b;
        private bool PossibleCheckedByConditon(SemanticModelAdapter model, BinaryExpressionSyntax node, BinaryExpressionSyntax binaryExpression)
        {
            // Every operand of node must match some operand of the condition by value. With
            // condition `a + b < a` the condition operands are a, b, a; node `a + b` passes, node
            // `a + c` fails on c. When node yields no operands the method returns true.
            var (binaryNodes, _) = SyntaxNodeUtils.ExpandBinaryExpression(binaryExpression);
            var (nodes, _) = SyntaxNodeUtils.ExpandBinaryExpression(node);
            var result = true;

            foreach (var processedNode in nodes)
            {
                var equalToConditionNode = false;

                foreach (var currentNode in binaryNodes)
                {
                    if (SyntaxNodeUtils.AreNodesTheSameVariable(model, processedNode, currentNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
                    {
                        equalToConditionNode = true;
                        break;
                    }
                }

                if (!equalToConditionNode)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The caller's boolean verdict picks the CWE: true gives 190 (overflow), false gives 191
        /// (underflow).
        /// </summary>
        private uint GetCWE(bool OverflowForAllValues)
        {
            return OverflowForAllValues ? _CWEIdOverflow : _CWEIdUnderflow;
        }

        /// <summary>
        /// Builds the short and verbose interprocedural messages, naming the kind of callee and
        /// pointing to the argument or assigned value to inspect.
        /// </summary>
        private void CreateMessageInterproc(
            SemanticModelAdapter model,
            SyntaxNode node,
            SyntaxNode overflowNode,
            string overflowType,
            uint position,
            SyntaxNode argument,
            out string defaultMessage,
            out string verboseMessage)
        {
            defaultMessage = string.Empty;
            verboseMessage = string.Empty;

            var blamedEntity = string.Empty;
            var blamedName = string.Empty;

            if (node is InvocationExpressionSyntax invocation)
            {
                blamedEntity = "method";
                // For invocations the name comes from the token of the called expression, such as
                // the method name of a member access.
                blamedName = invocation.Expression.GetTokenName().ToString();
            }
            else if (node is ImplicitObjectCreationExpressionSyntax)
            {
                blamedEntity = "constructor";
                // An implicit `new(...)` names no type in its syntax, so the name is taken from
                // the containing type of the bound symbol; if binding fails the name stays empty.
                if (model.TryGetSymbol(node, out ISymbol symbol))
                    blamedName = symbol.ContainingType?.Name;
            }
            else if (node is ObjectCreationExpressionSyntax objCreation)
            {
                blamedEntity = "constructor";
                blamedName = objCreation.GetTokenName().ToString();
            }
            else if (node is AssignmentExpressionSyntax assignment)
            {
                blamedEntity = "property";
                blamedName = assignment.Left.GetNormalizedText();
            }

            // EnvironmentUtils.GetOrdinal turns the 1-based position into the ordinal word used in
            // the text.
            var verbosePlaceOfArgument = $"Inspect {EnvironmentUtils.GetOrdinal(position)} argument";
            var verboseArgument = $"Inspect the '{argument.GetNormalizedText()}' argument";
            // Property assignments have no argument position, so both phrases refer to the
            // assigned value instead.
            if (blamedEntity == "property")
            {
                verbosePlaceOfArgument = $"Inspect assigned value";
                verboseArgument = $"Inspect the '{argument.GetNormalizedText()}' assigned value";
            }

            // Quotes are added only around a non-empty name, so an unknown callee leaves that slot
            // blank instead of showing ''.
            if (blamedName != string.Empty)
                blamedName = $"'{blamedName}'";

            defaultMessage = string.Format(AnalyzerResources.V3217MessageInterprocedural, overflowType, blamedEntity, verbosePlaceOfArgument);
            verboseMessage = string.Format(AnalyzerResources.V3217MessageInterproceduralVerbose, overflowType, overflowNode.GetNormalizedText(), blamedName, blamedEntity, verboseArgument);
        }

        /// <summary>
        /// Decides whether a binary expression overflows because of a tainted operand, and returns
        /// that operand in taintedNode; the left operand is tested before the right in each case.
        /// </summary>
        internal static bool TryGetTaintedNode(BinaryExpressionSyntax node, IntegerVirtualValue binaryValue, IntegerVirtualValue leftValue,
            IntegerVirtualValue rightValue, out SyntaxNode taintedNode)
        {
            taintedNode = null;
            // When the value comes from a contract other than an invocation and that contract
            // expression is connected to this node, taint is not blamed.
            if (binaryValue.ContractType != ContractType.Invocation && SyntaxNodeUtils.AreConnectedNodes(node, binaryValue.ContractExpression))
                return false;

            // First case, only for multiplication: a tainted operand spanning its type's full
            // range times an operand that is never exactly 0 or exactly 1. Example: tainted int in
            // [int.MinValue, int.MaxValue] times y in [2, 10] blames the left operand.
            if (leftValue.ContainsAnnotation(OriginType.TaintedObject) && IsUnrestrictedRange(node, leftValue) && IsNonTrivialMultiplier(node, rightValue))
            {
                taintedNode = node.Left;
                return true;
            }

            if (rightValue.ContainsAnnotation(OriginType.TaintedObject) && IsUnrestrictedRange(node, rightValue) && IsNonTrivialMultiplier(node, leftValue))
            {
                taintedNode = node.Right;
                return true;
            }

            // Second case, for any operator whose result overflows without restriction: blame a
            // tainted operand whose ranges are all large.
            if (binaryValue.PossiblyOverflowed == IntegerVirtualValue.OverflowState.OverflowWithoutRestriction ||
                binaryValue.PossiblyOverflowed == IntegerVirtualValue.OverflowState.UnderflowWithoutRestriction)
            {
                if (leftValue.ContainsAnnotation(OriginType.TaintedObject) && HasLargeRanges(leftValue))
                {
                    taintedNode = node.Left;
                    return true;
                }

                if (rightValue.ContainsAnnotation(OriginType.TaintedObject) && HasLargeRanges(rightValue))
                {
                    taintedNode = node.Right;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when each range reaches beyond a quarter of the type's limits. For int, max / 4 is
        /// 536870911 after BigInteger truncation, so a range of [0, 1000000000] is large and [0,
        /// 100] is not. With no ranges All returns true.
        /// </summary>
        internal static bool HasLargeRanges(IntegerVirtualValue value)
        {
            return value.GetRanges().All(range =>
                range.High > value.GetMaxValue() / (BigInteger)4 ||
                range.Low < value.GetMinValue() / (BigInteger)4);
        }

        /// <summary>
        /// For non-multiplication it returns false, which turns off the first taint case in
        /// TryGetTaintedNode. A range of [0, 1] still counts as non-trivial; only exact [0, 0] or
        /// [1, 1] ranges do not.
        /// </summary>
        internal static bool IsNonTrivialMultiplier(BinaryExpressionSyntax node, IntegerVirtualValue value)
        {
            if(!node.IsKind(SyntaxKind.MultiplyExpression))
                return false;

            return value.GetRanges().All(range =>
                (range.Low != BigInteger.Zero || range.High != BigInteger.Zero) &&
                (range.Low != BigInteger.One || range.High != BigInteger.One));
        }
        
        /// <summary>
        /// True only for a single range covering the type's whole span; split ranges such as [min,
        /// -1] and [1, max] do not count as unrestricted.
        /// </summary>
        internal static bool IsUnrestrictedRange(BinaryExpressionSyntax node, IntegerVirtualValue value)
        {
            var ranges = value.GetRanges();
            if (ranges.Count != 1)
                return false;

            var range = ranges[0];
            return range.Low == value.GetMinValue() && range.High == value.GetMaxValue();
        }
    }
}
