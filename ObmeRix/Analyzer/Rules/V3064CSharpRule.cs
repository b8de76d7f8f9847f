/*
 * Reports integer division or modulo whose divisor can be zero, using the integer virtual-value
 * ranges the analyzer computes. Direct `/` and `%` operators and their compound assignments pass
 * the right operand to ApplyRuleV3064, which reads the divisor's range at that point. Method and
 * constructor arguments, and values assigned to properties, take the interprocedural path instead.
 * That path looks for a Division annotation recorded for the argument and checks the value at that
 * site. Both paths end in AppendError, which picks the message and sets probability 2, or 3 if the
 * nested walker finds the divisor changed inside an enclosing loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// The analyzer's walker calls the Visit methods through the implemented interfaces; apart from
    /// Level, the rule holds no state between calls.
    /// </summary>
    public class V3064CSharpRule :
        ISingleErrorCodeRule, IRule, IRuleInfo,
        IVisitBinaryExpressionRule, IVisitAssignmentExpressionRule,
        IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule
    {
        public const string errorCode = "V3064";
        public const uint DefaultLevel = 1;
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        /// <summary>
        /// 369 is the CWE entry for divide by zero.
        /// </summary>
        public uint CWEId => 369;

        public uint Level { get ; private set; } = DefaultLevel;

        public void VisitBinaryExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            BinaryExpressionSyntax node,
            AnalysisResults results
        )
        {
            // Only `/` and `%` are checked, and only the right operand is taken as the divisor;
            // for `a % b`, b is passed with ModuloExpression.
            if (node.Kind() is SyntaxKind.DivideExpression or SyntaxKind.ModuloExpression)
            {
                ApplyRuleV3064(model, visitInfo.ParentContainer, node.Right, node.Kind(), results);
            }
        }

        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results
        )
        {
            // The symbol is only used in the else branch, so a `/=` or `%=` on a property takes
            // the local check and never the property path.
            var symbol = model.GetSymbol(node.Left);

            if (node.Kind() is SyntaxKind.DivideAssignmentExpression or SyntaxKind.ModuloAssignmentExpression)
            {
                ApplyRuleV3064(model, visitInfo.ParentContainer, node.Right, node.Kind(), results);
            }
            else if (
                symbol is {Kind: SymbolKind.Property}
            )
            {
                // Any other assignment to a property, plain or compound, treats the right side
                // like a setter argument, with the property access standing in for the invocation.
                ApplyRuleV3064Interprocedural(model, visitInfo, node.Left, results, node.Right, MessageType.interProcProperty);
            }

        }

        public void VisitInvocationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results
        )
        {
            // Every argument is checked separately; calls with no arguments return at once.
            ApplyRuleV3064Interprocedural(
                model, visitInfo, node, results, node.ArgumentList
            );
        }

        public void VisitObjectCreationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node,
            AnalysisResults results
        )
        {
            ApplyRuleV3064Interprocedural(
                model, visitInfo, node, results, node.ArgumentList
            );
        }

        /// <summary>
        /// Selects which resource string family AppendError formats: local operator, numbered call
        /// argument, or property value.
        /// </summary>
        enum MessageType
        {
            oldLogic,
            interProcMethod,
            interProcProperty
        }

        private void ApplyRuleV3064(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer, ExpressionSyntax expression, SyntaxKind kind, AnalysisResults results)
        {
            // The range is read at this expression within the current container, not across calls.
            var integerVirtualValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfoContainer, expression);

            // Nothing is reported when no value is known or zero lies outside the range; a divisor
            // in [1..10] returns here, while [0..5] goes on.
            if (integerVirtualValue.Empty() || integerVirtualValue.Undefined() || !integerVirtualValue.IsInPreciseRange(BigInteger.Zero))
            {
                return;
            }

            // Both the plain and the compound kinds map here, so `/=` also yields "Division" and
            // `%` or `%=` yields "Mod division".
            var operation = kind is SyntaxKind.DivideExpression or SyntaxKind.DivideAssignmentExpression
                ? "Division"
                : "Mod division";
            // The local-operator messages ignore the argument name and position, so an empty name
            // and the default order of -1 are passed.
            AppendError(model, expression, results, integerVirtualValue, operation, MessageType.oldLogic, string.Empty);
        }

        private void ApplyRuleV3064Interprocedural(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax invocation, AnalysisResults results, ArgumentListSyntax arguments)
        {
            // ArgumentList is null for an object creation written without parentheses, such as
            // `new T { X = 1 }`.
            if (arguments == null || !arguments.Arguments.Any())
            {
                return;
            }

            // Positions are one-based, so the first argument gets 1, which becomes the ordinal in
            // the message.
            var argumentNumber = 0;
            foreach (var argument in arguments.Arguments)
            {
                argumentNumber++;
                ApplyRuleV3064Interprocedural(model, visitInfo, invocation, results, argument.Expression, MessageType.interProcMethod, argumentNumber);
            }
        }

        private void ApplyRuleV3064Interprocedural(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax invocation, AnalysisResults results, ExpressionSyntax argument, MessageType messageType, int argumentNumber = 0)
        {
            // A new finder is built for every argument; the walker's timeout and cancellation
            // token bounds its work.
            var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocation, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
            // Only the first integer value among the values found for the argument is considered;
            // other kinds of value are dropped.
            var integerVirtualValue = VirtualValuesUtils
                .GetAnnotatedValuesFromArgument(model, virtualValuesFinder.GetVirtualValuesContainer(invocation), invocation, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .OfType<IntegerVirtualValue>()
                .FirstOrDefault();

            // Returns when there is no integer value or no Division use recorded for this
            // argument.
            var annotation = integerVirtualValue?.FindAnnotation(UtilizationEventType.Division, argument);
            if (annotation == null) return;

            // The check uses the value recorded at the annotation, but AppendError gets the
            // argument's own value, so its bounds choose between the exact and the possible
            // message.
            var location = annotation.ValueAtSite as IntegerVirtualValue;
            if (location != null && location.IsInPreciseRange(BigInteger.Zero))
            {
                // The report marks positions taken from both the argument and the annotation, not
                // just the call.
                AppendError(model, invocation, AnalysisResults.GetPositionsOfNodes(argument, annotation), results,
                    integerVirtualValue, "Division", messageType, argument.GetNormalizedText(), argumentNumber);
            }
        }

        /// <summary>
        /// Wraps the expression's single position for callers with no annotation positions.
        /// </summary>
        private void AppendError(SemanticModelAdapter model, ExpressionSyntax expression, AnalysisResults results, IntegerVirtualValue value, string operation, MessageType message, string argName, int argOrder = -1)
        {
            var positions = new List<SourceFilePosition>
                {expression.GetPosition()};
            AppendError(model, expression, positions, results, value, operation, message, argName, argOrder);
        }

        private void AppendError(SemanticModelAdapter model, ExpressionSyntax expression, IEnumerable<SourceFilePosition> positions, AnalysisResults results, IntegerVirtualValue value, string operation, MessageType message, string argName, int argOrder = -1)
        {
            // An exact zero needs both bounds to be zero, as in [0..0]; a range such as [-3..4]
            // falls to the next branch instead.
            if (value.GetMinBound() == BigInteger.Zero && value.GetMaxBound() == BigInteger.Zero)
            {
                string messageString;
                string verboseMessage = string.Empty;
                switch (message)
                {
                    case MessageType.oldLogic:
                    {
                        // Division by zero. Denominator 'blah' == 0.
                        messageString = string.Format(AnalyzerResources.V3064PreciseMessage, operation);
                        verboseMessage = string.Format(AnalyzerResources.V3064PreciseVerboseMessage, operation, expression.GetNormalizedText());
                        break;
                    }
                    case MessageType.interProcMethod:
                    {
                        // argOrder here always comes from the one-based loop, so the cast to ulong
                        // gets a positive number.
                        messageString = string.Format(AnalyzerResources.V3064PreciseInterprocMessage, operation, EnvironmentUtils.GetOrdinal((ulong)argOrder), argName);
                        break;
                    }
                    case MessageType.interProcProperty:
                    {
                        messageString = string.Format(AnalyzerResources.V3064PrecisePropertyInterprocMessage, operation, argName);
                        break;
                    }
                    default:
                    {
                        throw new ArgumentException("unknown type");
                    }
                }

                // Exact-zero reports are added without an explicit probability, unlike the branch
                // below.
                results.AppendError(this, positions, messageString, verboseMessage);
            }
            else if (value.IsInPreciseRange(BigInteger.Zero))
            {
                // Possible-zero reports start at 2 and become 3 when the divisor is reassigned
                // inside a loop around it.
                uint probability = 2U;

                var helper = new LoopChangedVariableHelper(model, expression);
                if (helper.IsChangedInsideLoop())
                {
                    probability = 3U;
                }

                string messageString;
                string verboseMessage = string.Empty;

                switch (message)
                {
                    case MessageType.oldLogic:
                    {
                        // Possible division by zero. Denominator 'blah' = [0..5].
                        messageString = string.Format(AnalyzerResources.V3064NotPreciseMessage, operation.ToLower());
                        verboseMessage = string.Format(AnalyzerResources.V3064NotPreciseVerboseMessage, operation.ToLower(), expression.GetNormalizedText());
                        break;
                    }

                    case MessageType.interProcMethod:
                    {
                        // Possible division by zero. 3rd argument 'someObject.Count' = [0..5].
                        messageString = string.Format(AnalyzerResources.V3064NotPreciseInterprocMessage, operation, EnvironmentUtils.GetOrdinal((ulong)argOrder), argName);
                        break;
                    }
                    case MessageType.interProcProperty:
                    {
                        messageString = string.Format(AnalyzerResources.V3064NotPrecisePropertyInterprocMessage, operation, argName);
                        break;
                    }
                    default:
                    {
                        throw new ArgumentException("unknown type");
                    }
                }


                results.AppendError(this, positions, messageString, verboseMessage,
                    probability
                    );
            }

        }

        /// <summary>
        /// Walks up to the nearest enclosing loop, lambda, switch or local function. It then walks
        /// down through that node, counting loop nesting, and flags any assignment, `++` or `--`
        /// inside a loop body whose target matches the divisor by value.
        /// </summary>
        private class LoopChangedVariableHelper: CSharpSyntaxWalker
        {
            private SemanticModelAdapter Model { get; set; }

            private ExpressionSyntax Expression { get; set; }

            private int LoopCounter { get; set; }

            /// <summary>
            /// Once set, it stays true; AppendError creates a fresh helper for each report.
            /// </summary>
            private bool Changed { get; set; }

            public LoopChangedVariableHelper(SemanticModelAdapter model, ExpressionSyntax expression)
            {
                this.Model = model;
                this.Expression = expression;
            }

            public bool IsChangedInsideLoop()
            {
                // The search stops at the first matching ancestor, so for a divisor inside a
                // switch within a for loop only the switch is walked, and the counter rises only
                // for loops inside it.
                var currentNode = Expression.Parent;
                while (currentNode != null)
                {
                    if (currentNode.IsKind(SyntaxKind.ForEachStatement) ||
                        currentNode.IsKind(SyntaxKind.ForStatement) ||
                        currentNode.IsKind(SyntaxKind.ForEachVariableStatement) ||
                        currentNode.IsKind(SyntaxKind.WhileStatement) ||
                        currentNode.IsKind(SyntaxKind.DoStatement) ||
                        currentNode.IsKind(SyntaxKind.SimpleLambdaExpression) ||
                        currentNode.IsKind(SyntaxKind.ParenthesizedLambdaExpression) ||
                        currentNode.IsKind(SyntaxKind.SwitchStatement) ||
                        currentNode.IsKind(SyntaxKind.LocalFunctionStatement))
                    {
                        break;
                    }

                    currentNode = currentNode.Parent;
                }

                // With no such ancestor, the divisor cannot be in a loop body and is treated as
                // unchanged.
                if (currentNode == null)
                {
                    return false;
                }

                // If the ancestor is itself a loop, its Visit override raises the counter, so
                // changes in its body count.
                Visit(currentNode);

                return Changed;
            }

            /// <summary>
            /// Only the body is visited, not the initializer, condition or incrementors; so in `for
            /// (...; ...; d--)` the `d--` is not seen.
            /// </summary>
            public override void VisitForStatement(ForStatementSyntax node)
            {
                LoopCounter += 1;
                node.Statement.Accept(this);
                LoopCounter -= 1;
            }

            /// <summary>
            /// The collection expression is skipped; only the body is walked at a higher nesting
            /// level.
            /// </summary>
            public override void VisitForEachStatement(ForEachStatementSyntax node)
            {
                LoopCounter += 1;
                node.Statement.Accept(this);
                LoopCounter -= 1;
            }

            public override void VisitForEachVariableStatement(ForEachVariableStatementSyntax node)
            {
                LoopCounter += 1;
                node.Statement.Accept(this);
                LoopCounter -= 1;
            }

            public override void VisitWhileStatement(WhileStatementSyntax node)
            {
                LoopCounter += 1;
                node.Statement.Accept(this);
                LoopCounter -= 1;
            }

            public override void VisitDoStatement(DoStatementSyntax node)
            {
                LoopCounter += 1;
                node.Statement.Accept(this);
                LoopCounter -= 1;
            }

            public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
            {
                // The base call runs first so that assignments nested in the right side are also
                // checked; this matches every assignment kind, including `+=`.
                base.VisitAssignmentExpression(node);
                if (LoopCounter > 0)
                {
                    if (SyntaxNodeUtils.CompareExpressions(Model, node.Left, Expression,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    {
                        Changed = true;
                    }
                }
            }

            public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
            {
                base.VisitPrefixUnaryExpression(node);

                // Only `++` and `--` change the operand; other prefix operators such as `-` are
                // ignored.
                if (node.Kind() is SyntaxKind.PreDecrementExpression or SyntaxKind.PreIncrementExpression)
                {
                    if (LoopCounter > 0)
                    {
                        if (SyntaxNodeUtils.CompareExpressions(Model, node.Operand, Expression,
                            SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        {
                            Changed = true;
                        }
                    }
                }
            }

            public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
            {
                base.VisitPostfixUnaryExpression(node);

                // The postfix case follows the same rule as the prefix one: `d++` or `d--` inside
                // a loop body marks the divisor as changed.
                if (node.Kind() is SyntaxKind.PostDecrementExpression or SyntaxKind.PostIncrementExpression)
                {
                    if (LoopCounter > 0)
                    {
                        if (SyntaxNodeUtils.CompareExpressions(Model, node.Operand, Expression,
                            SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        {
                            Changed = true;
                        }
                    }
                }
            }
        }
    }
}
