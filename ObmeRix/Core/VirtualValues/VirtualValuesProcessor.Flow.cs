using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// How the values flow through branches, loops, switches and try statements: before a
    /// statement the processor gives the container its body is walked in; after it, the values
    /// of its paths are joined back into the container around it.
    /// </summary>
    public partial class VirtualValuesProcessor
    {
        /// <summary>
        /// The values at the head of each loop being walked (the entry joined with the end of one
        /// pass of the body), from which the values after the loop are computed.
        /// </summary>
        internal Dictionary<SyntaxNode, VirtualValuesContainer> LoopHeadContainers { get; } = new Dictionary<SyntaxNode, VirtualValuesContainer>();

        private CancellationToken CancellationToken => Walker.TimeoutAndGlobalCancellationToken;

        private VirtualValuesContainer GetOuterContainer(SyntaxNode statement) =>
            VirtualValuesFinder.GetVirtualValuesContainer(statement);

        private (VirtualValuesContainer WhenTrue, VirtualValuesContainer WhenFalse) SplitByCondition(ExpressionSyntax condition, VirtualValuesContainer container)
        {
            if (condition == null)
                return (container.Clone(true), new VirtualValuesContainer());
            var (whenTrue, whenFalse) = new VirtualValuesEvaluator(Model, condition, container, CancellationToken).GetTrueAndFalseContainers(true);
            return (whenTrue, whenFalse);
        }

        /// <summary>
        /// Whether no path goes on after the statement (it ends with return, throw, break, continue or goto).
        /// </summary>
        private static bool EndsWithJump(StatementSyntax statement)
        {
            switch (statement)
            {
                case null:
                    return false;
                case BlockSyntax block:
                    return EndsWithJump(block.Statements.LastOrDefault());
                case IfStatementSyntax ifStatement:
                    return ifStatement.Else != null && EndsWithJump(ifStatement.Statement) && EndsWithJump(ifStatement.Else.Statement);
                case ExpressionStatementSyntax { Expression: ThrowExpressionSyntax }:
                    return true;
                default:
                    return VirtualValuesUtils.IsJumpStatement(statement.Kind());
            }
        }

        /// <summary>
        /// Replaces the values of the container around a statement with the values after it.
        /// </summary>
        private void SetOuterValues(VirtualValuesContainer outer, VirtualValuesContainer after)
        {
            if (ReferenceEquals(outer, after))
                return;
            VirtualValuesUtils.CopyVirtualValuesContainers(Model, after, outer, copyAssignments: true);
        }

        private VirtualValuesContainer Join(IEnumerable<VirtualValuesContainer> containers) =>
            VirtualValuesUtils.MergeMultipleContainers(containers.Where(container => container != null), Model, mergeAssigned: true);

        public void BeforeProcessIf(IfStatementSyntax node, out VirtualValuesContainer ifContainer, out VirtualValuesContainer elseContainer)
        {
            (ifContainer, elseContainer) = SplitByCondition(node.Condition, GetOuterContainer(node));
        }

        public void AfterProcessIf(IfStatementSyntax node, VirtualValuesContainer ifContainer, VirtualValuesContainer elseContainer, VisitInfo visitInfo)
        {
            var outer = GetOuterContainer(node);
            var thenEnds = EndsWithJump(node.Statement);
            var elseEnds = node.Else != null && EndsWithJump(node.Else.Statement);

            if (thenEnds && elseEnds)
                return;
            if (thenEnds)
                SetOuterValues(outer, elseContainer);
            else if (elseEnds)
                SetOuterValues(outer, ifContainer);
            else
                SetOuterValues(outer, Join(new[] { ifContainer, elseContainer }));

            UpdateRelationsForIfStatement(node, outer, ifContainer, elseContainer);
        }

        /// <summary>
        /// Walks one pass of a loop body on a copy of the entry values and gives the values at the
        /// loop head: those of the entry joined with those at the end of the pass and at each
        /// continue, a number the pass moves widened to its type's limit.
        /// </summary>
        private VirtualValuesContainer EvaluateLoopHead(StatementSyntax loop, StatementSyntax body, VirtualValuesContainer entry,
            IEnumerable<ExpressionSyntax> incrementors = null)
        {
            if (ProcessedLoopStatements.Contains(loop))
                return entry.Clone(true);

            var processed = new List<StatementSyntax>(ProcessedLoopStatements) { loop };
            using (var evaluator = new LoopVirtualValuesEvaluator(Model, loop, body, entry, CancellationToken, processed))
            {
                evaluator.Evaluate(body);
                if (incrementors != null)
                {
                    using (var forEvaluator = new ForVirtualValuesEvaluator(Model, loop, evaluator.LoopContainer, CancellationToken))
                    {
                        foreach (var incrementor in incrementors)
                            forEvaluator.Evaluate(incrementor);
                    }
                }
                var passes = new List<VirtualValuesContainer> { entry };
                if (!EndsWithJump(body))
                    passes.Add(evaluator.LoopContainer);
                passes.AddRange(evaluator.ContinueContainers);
                var head = Join(passes);
                // A number the pass moves past its range before the loop moves on at each later
                // pass: at the head it reaches its type's limit that way.
                foreach (var variable in head.AllVariables.OfType<IntegerVariable>())
                {
                    if (!(VirtualValuesUtils.FindVirtualVariable(Model, entry, variable) is IntegerVariable before))
                        continue;
                    if (variable.Value.GetMinBound() < before.Value.GetMinBound())
                        variable.Value.ExpandToMinValue();
                    if (variable.Value.GetMaxBound() > before.Value.GetMaxBound())
                        variable.Value.ExpandToMaxValue();
                }
                VirtualValuesUtils.CopyAssignedContainersAfterLoop(Model, evaluator.LoopContainer, head);
                return head;
            }
        }

        private void BeforeLoop(StatementSyntax loop, VirtualValuesContainer head)
        {
            LoopHeadContainers[loop] = head;
            BreakContainers.Push(new List<VirtualValuesContainer>());
            ContinueContainers.Push(new List<VirtualValuesContainer>());
        }

        /// <summary>
        /// The values after a loop: those at its head when the condition fails, joined with those
        /// at each break.
        /// </summary>
        private void AfterLoop(StatementSyntax loop, ExpressionSyntax condition, VirtualValuesContainer exitValues)
        {
            var outer = GetOuterContainer(loop);
            var breaks = BreakContainers.Count > 0 ? BreakContainers.Pop() : new List<VirtualValuesContainer>();
            if (ContinueContainers.Count > 0)
                ContinueContainers.Pop();
            LoopHeadContainers.TryGetValue(loop, out var head);
            LoopHeadContainers.Remove(loop);

            var exits = new List<VirtualValuesContainer>(breaks);
            if (exitValues != null)
                exits.Add(exitValues);
            else if (head != null)
                exits.Add(condition == null ? head : SplitByCondition(condition, head).WhenFalse);
            SetOuterValues(outer, Join(exits));
        }

        public void BeforeProcessWhile(WhileStatementSyntax node, out VirtualValuesContainer whileContainer)
        {
            var head = EvaluateLoopHead(node, node.Statement, GetOuterContainer(node));
            BeforeLoop(node, head);
            whileContainer = SplitByCondition(node.Condition, head).WhenTrue;
        }

        public void AfterProcessWhile(WhileStatementSyntax node, VirtualValuesContainer whileContainer) =>
            AfterLoop(node, node.Condition, null);

        public void BeforeProcessDoWhile(DoStatementSyntax node, out VirtualValuesContainer doWhileContainer)
        {
            // The body runs at least once: it starts from the entry joined with later passes.
            var head = EvaluateLoopHead(node, node.Statement, GetOuterContainer(node));
            BeforeLoop(node, head);
            doWhileContainer = head.Clone(true);
        }

        public void AfterProcessDoWhile(DoStatementSyntax node, VirtualValuesContainer doWhileContainer) =>
            AfterLoop(node, node.Condition, SplitByCondition(node.Condition, doWhileContainer).WhenFalse);

        public void BeforeProcessFor(ForStatementSyntax node, out VirtualValuesContainer forContainer)
        {
            var entry = GetOuterContainer(node);
            using (var evaluator = new ForVirtualValuesEvaluator(Model, node, entry, CancellationToken))
            {
                if (node.Declaration != null)
                    evaluator.Evaluate(node.Declaration);
                foreach (var initializer in node.Initializers)
                    evaluator.Evaluate(initializer);
            }
            var head = EvaluateLoopHead(node, node.Statement, entry, node.Incrementors);
            BeforeLoop(node, head);
            forContainer = SplitByCondition(node.Condition, head).WhenTrue;
        }

        public void AfterProcessFor(ForStatementSyntax node, VirtualValuesContainer forContainer, CancellationToken cancellationToken) =>
            AfterLoop(node, node.Condition, null);

        public void BeforeProcessForEach(CommonForEachStatementSyntax node, out VirtualValuesContainer forEachContainer)
        {
            var head = EvaluateLoopHead(node, node.Statement, GetOuterContainer(node));
            BeforeLoop(node, head);
            forEachContainer = head.Clone(true);
            SetLazyLinqExecutedAnnotation(node.Expression, GetOuterContainer(node), node.Expression);
        }

        /// <summary>
        /// The collection may be empty: the values after the loop are those at its head (the entry
        /// joined with the end of each pass) and at each break.
        /// </summary>
        public void AfterProcessForEach(CommonForEachStatementSyntax node, VirtualValuesContainer forEachContainer) =>
            AfterLoop(node, null, null);

        public void ProcessBreakStatement(BreakStatementSyntax node)
        {
            // A break in a switch section leaves the switch, not the loop.
            var target = node.Ancestors().FirstOrDefault(ancestor => ancestor is SwitchSectionSyntax || ancestor is ForStatementSyntax
                || ancestor is CommonForEachStatementSyntax || ancestor is WhileStatementSyntax || ancestor is DoStatementSyntax);
            if (target is SwitchSectionSyntax || BreakContainers.Count == 0)
                return;
            BreakContainers.Peek().Add(VirtualValuesFinder.GetVirtualValuesContainer(node).Clone(true));
        }

        public void ProcessContinueStatement(ContinueStatementSyntax node)
        {
            if (ContinueContainers.Count == 0)
                return;
            ContinueContainers.Peek().Add(VirtualValuesFinder.GetVirtualValuesContainer(node).Clone(true));
        }

        /// <summary>
        /// A goto can reach a label from anywhere: nothing known before it holds there.
        /// </summary>
        public void ProcessLabel(LabeledStatementSyntax node) =>
            VirtualValuesFinder.GetVirtualValuesContainer(node).ResetToDefault();

        /// <summary>
        /// Unsafe code can write any variable through a pointer.
        /// </summary>
        public void ProcessUnsafe(UnsafeStatementSyntax node) =>
            VirtualValuesFinder.GetVirtualValuesContainer(node).ResetToDefault();

        public VirtualValuesContainer BeforeProcessSwitchStatement(SwitchStatementSyntax node) =>
            GetOuterContainer(node);

        /// <summary>
        /// Each section starts from the values before the switch (a case label that is a constant
        /// pattern of the switched value is not used to narrow them).
        /// </summary>
        public void BeforeProcessSwitchSection(SwitchSectionSyntax node, out VirtualValuesContainer container)
        {
            var switchStatement = (SwitchStatementSyntax)node.Parent;
            container = GetOuterContainer(switchStatement).Clone(true);
            if (VisitInfoContainer.FirstOrDefault(visitInfo => ReferenceEquals(visitInfo.Node, switchStatement)) is VisitInfo switchVisitInfo)
            {
                switchVisitInfo.CaseContainers ??= new Dictionary<SyntaxNode, VirtualValuesContainer>();
                switchVisitInfo.CaseContainers[node] = container;
            }
        }

        public void AfterProcessSwitchSection(SwitchSectionSyntax node, VirtualValuesContainer container)
        {
        }

        public void AfterProcessSwitchStatement(SwitchStatementSyntax node, VisitInfo visitInfo)
        {
            var outer = GetOuterContainer(node);
            var exits = visitInfo.CaseContainers?
                .Where(entry => !(entry.Key is SwitchSectionSyntax section)
                                || !EndsWithJump(section.Statements.LastOrDefault())
                                || section.Statements.LastOrDefault() is BreakStatementSyntax)
                .Select(entry => entry.Value).ToList() ?? new List<VirtualValuesContainer>();
            // Without a default section no section may run.
            if (!node.Sections.Any(section => section.Labels.Any(label => label is DefaultSwitchLabelSyntax)))
                exits.Add(outer.Clone(true));
            if (exits.Count > 0)
                SetOuterValues(outer, Join(exits));
        }

        public void BeforeProcessSwitchExpressionArm(SwitchExpressionArmSyntax node, out VirtualValuesContainer container) =>
            container = VirtualValuesFinder.GetVirtualValuesContainer(node.Parent).Clone(true);

        public void BeforeVisitWhenClause(WhenClauseSyntax node, out VirtualValuesContainer container) =>
            container = SplitByCondition(node.Condition, VirtualValuesFinder.GetVirtualValuesContainer(node.Parent)).WhenTrue;

        public void BeforeProcessConstructorDeclaration(ConstructorDeclarationSyntax node, out VirtualValuesContainer container) =>
            container = new VirtualValuesContainer();

        /// <summary>
        /// The try block works on the values before the try; each catch starts from them too
        /// (see VirtualValuesFinder.GetCatchClauseVirtualValuesContainer).
        /// </summary>
        public void BeforeProcessTry(TryStatementSyntax node, out VirtualValuesContainer tryContainer) =>
            tryContainer = GetOuterContainer(node).Clone(true);

        public void AfterProcessTryStatement(TryStatementSyntax node, VisitInfo visitInfo, CancellationToken cancellationToken)
        {
            var outer = GetOuterContainer(node);
            var tryVisitInfo = visitInfo as TryVisitInfo;
            var exits = new List<VirtualValuesContainer>();
            if (!EndsWithJump(node.Block) && visitInfo.VirtualValues != null)
                exits.Add(visitInfo.VirtualValues);
            foreach (var catchClause in node.Catches)
            {
                if (!EndsWithJump(catchClause.Block) && tryVisitInfo?.CatchContainers.TryGetValue(catchClause, out var catchContainer) == true)
                    exits.Add(catchContainer);
            }
            if (exits.Count > 0)
                SetOuterValues(outer, Join(exits));
            if (node.Finally != null)
            {
                using (var evaluator = new StandaloneBlockEvaluator(Model, node.Finally.Block, cancellationToken, outer))
                    evaluator.Evaluate(node.Finally.Block);
            }
        }

        /// <summary>
        /// A throw inside a try block is caught there: the catch clauses start from the values at the throw.
        /// </summary>
        private void ProcessThrow(SyntaxNode node)
        {
            var tryStatement = node.Ancestors().OfType<TryStatementSyntax>().FirstOrDefault(tryNode => tryNode.Block.Contains(node));
            if (tryStatement == null)
                return;
            var values = VirtualValuesFinder.GetVirtualValuesContainer(node);
            foreach (var catchClause in tryStatement.Catches)
            {
                var catchContainer = VirtualValuesFinder.GetCatchClauseVirtualValuesContainer(catchClause);
                VirtualValuesUtils.MergeVirtualValuesContainers(Model, values, catchContainer, initializeWithDefault: false);
            }
        }

        public void AfterProcessThrowStatement(ThrowStatementSyntax node) => ProcessThrow(node);

        public void AfterProcessThrowExpression(ThrowExpressionSyntax node) => ProcessThrow(node);

        /// <summary>
        /// While the iterator waits at a yield, the code that reads it may change the fields and properties.
        /// </summary>
        public void AfterProcessYieldStatement(YieldStatementSyntax node)
        {
            foreach (var variable in VirtualValuesFinder.GetVirtualValuesContainer(node).AllVariables.ToList())
            {
                if (VirtualValuesUtils.IsFieldOrProperty(Model.GetSymbol(variable.GetNode())))
                    variable.GetValue().ResetToDefault();
            }
        }

        /// <summary>
        /// The resource of a using statement is disposed at its end and is not null inside it
        /// when it is created there.
        /// </summary>
        public void BeforeProcessUsing(UsingStatementSyntax node)
        {
            if (node.Expression != null)
                VirtualValuesUtils.ResetChangedVariables(Model, node.Expression, GetOuterContainer(node));
        }

        public void AfterProcessInvocation(InvocationExpressionSyntax node, bool calculateHaltReachability)
        {
            var container = VirtualValuesFinder.GetVirtualValuesContainer(node);
            VirtualValuesUtils.ResetChangedVariables(Model, node, container, includeConditionalParts: true, resetAssignedVariables: false);
            VirtualValuesCountHelper.ProcessCountCase(Model, node, container);
            VirtualValuesCountHelper.ResetCount(Model, node.ArgumentList, container);
            ProcessDisposeState(node, container);
            // A lazy query handed to a call, or one a call runs at once, is no longer unrun.
            if (Model.IsLazyLinqCall(node))
                return;
            if (Model.IsMethodResetLazyLinqStatus(node) && node.GetCaller() is ExpressionSyntax caller)
                SetLazyLinqExecutedAnnotation(caller, container, node);
            foreach (var argument in node.ArgumentList?.Arguments ?? default)
                SetLazyLinqExecutedAnnotation(argument.Expression, container, node);
        }

        private void SetLazyLinqExecutedAnnotation(ExpressionSyntax query, VirtualValuesContainer container, ExpressionSyntax site)
        {
            if (!(Model.GetTypeSymbol(query)?.IsReferenceType ?? false))
                return;
            var value = VirtualValuesUtils.GetReferenceVirtualValue(Model, container, query, cancellationToken: CancellationToken);
            if (value?.ContainsAnnotation(UtilizationEventType.LazyLinqCallResult) == true)
                value.AppendUtilizationEvent(site, UtilizationEventType.LazyLinqExecuted, site, null);
        }

        public void AfterProcessExpressionStatement(ExpressionStatementSyntax node) =>
            ProcessIncrementAndDecrement(node.Expression);

        /// <summary>
        /// The collection is dereferenced here (its last access), and the index is used as one.
        /// </summary>
        public void AfterProcessElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            var container = VirtualValuesFinder.GetVirtualValuesContainer(node);
            VirtualValuesUtils.SetLastAccessNode(Model, node, container, true, CancellationToken);
            SetOutOfBoundsIndexAnnotation(node.Expression, container, node.ArgumentList);
        }

        /// <summary>
        /// The object a member is read through is dereferenced here: its last access.
        /// </summary>
        public void AfterProcessMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            var container = VirtualValuesFinder.GetVirtualValuesContainer(node);
            VirtualValuesUtils.SetLastAccessNode(Model, node, container, true, CancellationToken);
            if (!(node.Parent is InvocationExpressionSyntax invocation && invocation.Expression == node))
                ProcessDisposeState(node, container);
            ProcessUnityObjectDereference(node, container);
        }

        /// <summary>
        /// `i++`, `--i` and the like: the variable takes its value plus or minus one.
        /// </summary>
        private void ProcessIncrementAndDecrement(SyntaxNode node)
        {
            ExpressionSyntax operand;
            bool increment;
            switch (node)
            {
                case PostfixUnaryExpressionSyntax postfix when postfix.IsKind(SyntaxKind.PostIncrementExpression) || postfix.IsKind(SyntaxKind.PostDecrementExpression):
                    operand = postfix.Operand;
                    increment = postfix.IsKind(SyntaxKind.PostIncrementExpression);
                    break;
                case PrefixUnaryExpressionSyntax prefix when prefix.IsKind(SyntaxKind.PreIncrementExpression) || prefix.IsKind(SyntaxKind.PreDecrementExpression):
                    operand = prefix.Operand;
                    increment = prefix.IsKind(SyntaxKind.PreIncrementExpression);
                    break;
                default:
                    return;
            }
            var specialType = Model.GetTypeSymbol(operand).GetSpecialType();
            if (!specialType.IsIntegerType())
                return;
            var container = VirtualValuesFinder.GetVirtualValuesContainer(node);
            var value = VirtualValuesUtils.GetOrCreateIntegerVirtualValue(Model, container, operand);
            var one = new IntegerVirtualValue(specialType);
            one.SetConstant(System.Numerics.BigInteger.One);
            value.CopyFrom(increment ? value + one : value - one);
            value.Assigned = true;
            VirtualValuesUtils.ResetDependentProperties(Model, operand, container);
        }

        /// <summary>
        /// The divisor is used as one: a later check of it against zero comes too late.
        /// </summary>
        private void SetDivisionByZeroAnnotation(ExpressionSyntax divisor, VirtualValuesContainer container)
        {
            if (Model.GetTypeSymbol(divisor).GetSpecialType().IsIntegerType())
                VirtualValuesUtils.AppendUtilizationEventForValue<IntegerVirtualValue>(Model, container, divisor, CancellationToken, UtilizationEventType.Division, divisor);
        }

        /// <summary>
        /// An index is used as one into the collection.
        /// </summary>
        private void SetOutOfBoundsIndexAnnotation(ExpressionSyntax collection, VirtualValuesContainer container, BracketedArgumentListSyntax arguments)
        {
            foreach (var argument in arguments?.Arguments ?? default)
            {
                if (Model.GetTypeSymbol(argument.Expression).GetSpecialType().IsIntegerType())
                    VirtualValuesUtils.AppendUtilizationEventForValue<IntegerVirtualValue>(Model, container, argument.Expression, CancellationToken, UtilizationEventType.OutOfBoundsIndex, collection);
            }
        }

        private void SetXmlReaderState(AssignmentExpressionSyntax assignment, VirtualValuesContainer container)
        {
        }

        /// <summary>
        /// A property setter written in the sources may change the other fields and properties of
        /// its object: what was known of them no longer holds.
        /// </summary>
        private void MergeInvocationInderectResults(ExpressionSyntax expression, VirtualValuesContainer container, bool isSetter)
        {
            var changed = Model.GetSymbol(expression);
            var type = changed?.ContainingType;
            foreach (var variable in container.AllVariables.ToList())
            {
                var symbol = Model.GetSymbol(variable.GetNode());
                if (VirtualValuesUtils.IsFieldOrProperty(symbol)
                    && SymbolEqualityComparer.Default.Equals(symbol.ContainingType, type)
                    && !SymbolEqualityComparer.Default.Equals(symbol, changed))
                    variable.GetValue().ResetToDefault();
            }
        }

        /// <summary>
        /// The boolean variable a condition tests alone (`flag`, `!flag`, `flag == true`,
        /// `flag != false`, ...); isCheckedStatement tells whether the condition holds when the
        /// variable is false.
        /// </summary>
        private static ExpressionSyntax GetSingleVariableFromEqualsAndNotEqualsExpressions(ExpressionSyntax condition, out bool isCheckedStatement)
        {
            isCheckedStatement = false;
            condition = condition.SkipParenthesize();
            switch (condition)
            {
                case PrefixUnaryExpressionSyntax prefix when prefix.IsKind(SyntaxKind.LogicalNotExpression):
                    var inner = GetSingleVariableFromEqualsAndNotEqualsExpressions(prefix.Operand, out var innerChecked);
                    isCheckedStatement = !innerChecked;
                    return inner;
                case BinaryExpressionSyntax binary when binary.IsKind(SyntaxKind.EqualsExpression) || binary.IsKind(SyntaxKind.NotEqualsExpression):
                    var literal = binary.Right.SkipParenthesize() as LiteralExpressionSyntax ?? binary.Left.SkipParenthesize() as LiteralExpressionSyntax;
                    var variable = ReferenceEquals(literal, binary.Right.SkipParenthesize()) ? binary.Left : binary.Right;
                    if (literal == null || !(literal.IsKind(SyntaxKind.TrueLiteralExpression) || literal.IsKind(SyntaxKind.FalseLiteralExpression)))
                        return null;
                    var holdsWhenTrue = literal.IsKind(SyntaxKind.TrueLiteralExpression) == binary.IsKind(SyntaxKind.EqualsExpression);
                    isCheckedStatement = !holdsWhenTrue;
                    return variable.SkipParenthesize().IsNodeAVariable() ? variable.SkipParenthesize() : null;
                default:
                    return condition.IsNodeAVariable() ? condition : null;
            }
        }
    }
}
