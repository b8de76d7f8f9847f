/*
 * Flags for, while and do loops whose exit conditions look unable to change while the loop runs.
 * Each loop visit pushes a frame onto a shared stack and schedules a callback that analyzes and
 * then pops that frame. Break, return, yield and throw visits schedule callbacks that record the
 * statement in the frames of the loops it leaves. The analysis gathers the loop condition and the
 * if and switch expressions guarding the recorded exits, and drops literals. It then checks every
 * identifier and element access in them through symbol kinds and variable value data. When nothing
 * can change and the checks pass, an error is appended on the loop.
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
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3150CSharpRule :
        ISingleErrorCodeRule,
        IVisitForStatementRule,
        IVisitWhileStatementRule,
        IVisitDoStatementRule,
        IVisitBreakStatementRule,
        IVisitReturnStatementRule,
        IVisitYieldStatementRule,
        IVisitThrowStatementRule
    {
        public string ErrorCode => "V3150";
        public uint Level => 2;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        /// <summary>
        /// One frame per loop still being analyzed, with the innermost loop on top; each frame
        /// pairs the loop node with the exit statements recorded for it. The stack is instance
        /// state shared by all visit methods, so one rule instance must see a whole traversal in
        /// order, and each push must be matched by the pop in FinishLoopAnalyze.
        /// </summary>
        private Stack<(SyntaxNode Cycle, List<SyntaxNode> InterruptNodes)> InterruptNodesInCycle =
            new Stack<(SyntaxNode Cycle, List<SyntaxNode> InterruptNodes)>();

        #region IVisitForStatementRule implementation.

        public void VisitForStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ForStatementSyntax node,
            AnalysisResults results)
        {
            // Skips a for loop whose incrementor contains an assignment, e.g. i += 2 or i =
            // Next(i). A plain i++ is a postfix unary expression, not an assignment, so it does
            // not cause a skip here.
            if (node.Incrementors.Any(increment => increment.DescendantNodesAndSelf().Any(x => x is AssignmentExpressionSyntax)))
                return;

            // The finishing callback is registered only when a frame was pushed, which keeps
            // pushes and pops paired.
            if (this.StartLoopAnalyze(node))
                visitInfo.AfterNodeVisit +=
                    (e, obj) => this.FinishLoopAnalyze(model, node, node.Condition, results);
        }

        #endregion

        #region IVisitWhileStatementRule implementation.

        public void VisitWhileStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            WhileStatementSyntax node,
            AnalysisResults results)
        {
            // A condition such as (line = reader.ReadLine()) != null changes a value by itself, so
            // the loop is not analyzed.
            if (node.Condition.DescendantNodesAndSelf().Any(x => x is AssignmentExpressionSyntax))
                return;

            if (this.StartLoopAnalyze(node))
                visitInfo.AfterNodeVisit +=
                    (e, obj) => this.FinishLoopAnalyze(model, node, node.Condition, results);
        }

        #endregion

        #region IVisitDoStatementRule implementation.

        public void VisitDoStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            DoStatementSyntax node,
            AnalysisResults results)
        {
            if (node.Condition.DescendantNodesAndSelf().Any(x => x is AssignmentExpressionSyntax))
                return;

            if (this.StartLoopAnalyze(node))
                visitInfo.AfterNodeVisit +=
                    (e, obj) => this.FinishLoopAnalyze(model, node, node.Condition, results);
        }

        #endregion

        #region IVisitBreakStatementRule implementation.

        public void VisitBreakStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            BreakStatementSyntax node,
            AnalysisResults results)
        {
            // Recording happens in a callback after the break's own visit, by which time the
            // enclosing loop's frame is expected on the stack; the sender is cast back to
            // VisitInfo to reach its tag.
            visitInfo.AfterNodeVisit += (e, obj) => this.AddInterruptNodes((VisitInfo)e, node);
        }

        #endregion

        #region IVisitReturnStatementRule implementation.

        public void VisitReturnStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ReturnStatementSyntax node,
            AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += (e, obj) => this.AddInterruptNodes((VisitInfo)e, node);
        }

        #endregion

        #region IVisitYieldStatementRule implementation.

        public void VisitYieldStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            YieldStatementSyntax node,
            AnalysisResults results)
        {
            // Both yield return and yield break reach this method, and AddInterruptNodes records
            // them in every open loop frame.
            visitInfo.AfterNodeVisit += (e, obj) => this.AddInterruptNodes((VisitInfo)e, node);
        }

        #endregion

        #region IVisitThrowStatementRule implementation.

        public void VisitThrowStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ThrowStatementSyntax node,
            AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += (e, obj) => this.AddInterruptNodes((VisitInfo)e, node);
        }

        #endregion

        /// <summary>
        /// A goto or unsafe statement anywhere inside, including nested loops, stops the loop from
        /// being analyzed and gives it no frame; exit statements inside it are then recorded in
        /// whatever frame is on top, if any.
        /// </summary>
        private bool StartLoopAnalyze(SyntaxNode node)
        {
            if (node.DescendantNodes().Any(x => x.Kind() == SyntaxKind.GotoStatement || x.Kind() == SyntaxKind.UnsafeStatement))
                return false;

            this.InterruptNodesInCycle.Push((node, new List<SyntaxNode>()));

            return true;
        }

        private void AddInterruptNodes(VisitInfo visitInfo, SyntaxNode interruptNode)
        {
            // Exit statements outside any analyzed loop are ignored.
            if (!this.InterruptNodesInCycle.Any())
                return;

            // When the walker's reachability tagger has stored a node in this visit's tag, the
            // statement is not recorded.
            if (visitInfo.Tag.Get<SyntaxNode>(visitInfo.ParentContainer.Walker.ReachabilityTagger) != null)
                return;

            switch (interruptNode)
            {
                case BreakStatementSyntax breakStatement:
                    {
                        // The search for an enclosing switch stops at the innermost loop. A break
                        // is never a switch, so the result can equal the break only through the
                        // search's fallback, which the code takes to mean the break exits the
                        // current loop and not a switch.
                        var node = interruptNode.FirstAncestorOrSelf(
                            x => x is SwitchStatementSyntax,
                            x => x != this.InterruptNodesInCycle.Peek().Cycle);

                        // A break leaves only the innermost loop, so only the top frame records
                        // it.
                        if (node == interruptNode)
                            this.InterruptNodesInCycle.Peek().InterruptNodes.Add(interruptNode);
                        break;
                    }
                case ThrowStatementSyntax _:
                case ThrowExpressionSyntax _:
                    {
                        // Each open loop is checked separately, because a try can sit between the
                        // throw and one loop but not another.
                        foreach (var item in this.InterruptNodesInCycle)
                        {
                            // If throw statement is inside a try statement then it isn't exit from cycle.
                            var node = interruptNode.FirstAncestorOrSelf(
                                x => x is TryStatementSyntax,
                                x => x != item.Cycle && !(x is CatchClauseSyntax));

                            if (node == interruptNode)
                                item.InterruptNodes.Add(interruptNode);
                        }

                        break;
                    }
                default:
                    {
                        // Return and yield statements leave every enclosing loop, so each frame
                        // records them.
                        foreach (var item in this.InterruptNodesInCycle)
                            item.InterruptNodes.Add(interruptNode);
                        break;
                    }
            }
        }

        private void FinishLoopAnalyze(SemanticModelAdapter model, SyntaxNode cycle, ExpressionSyntax cycleCondition, AnalysisResults results)
        {
            this.AnalyzeCycleBody(model, cycle, cycleCondition, results);
            // Popping after the analysis keeps the frame on top while AnalyzeCycleBody reads it.
            this.InterruptNodesInCycle.Pop();
        }

        private void AnalyzeCycleBody(SemanticModelAdapter model, SyntaxNode cycle, ExpressionSyntax cycleCondition, AnalysisResults results)
        {
            var loopExits = new List<ExpressionSyntax>();
            // A for loop with no condition, as in for (;;), contributes nothing here.
            if (cycleCondition != null)
                loopExits.Add(cycleCondition);

            var currentCycleInterruptNodes = this.InterruptNodesInCycle.Peek().InterruptNodes;

            foreach (var item in currentCycleInterruptNodes)
            {
                // A break leaves only its own loop. For other exits, passing through an inner
                // foreach, while or do ends the whole analysis without a report.
                var checkWhilesFor = !(item is BreakStatementSyntax);

                var parent = item.Parent;
                // Every if condition and switch expression between the exit statement and the loop
                // counts as one more exit condition.
                while (parent != cycle)
                {
                    if (checkWhilesFor && (parent is ForEachStatementSyntax || parent is WhileStatementSyntax || parent is DoStatementSyntax))
                        return; // exit any other cycles

                    if (parent is IfStatementSyntax ifParent)
                        loopExits.Add(ifParent.Condition);
                    else if (parent is SwitchStatementSyntax switchParent)
                        loopExits.Add(switchParent.Expression);

                    parent = parent.Parent;
                }
            }

            // Literals cannot change, so while (true) { if (x > 0) break; } leaves only x > 0 to
            // check.
            loopExits.RemoveAll(x => x is LiteralExpressionSyntax);

            foreach (var exitExpr in loopExits)
            {
                // Any name or element access that might change inside the loop ends the analysis
                // without a report.
                if (exitExpr.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().Any(x => CheckExcludes(model, x, cycle)))
                    return;

                if (exitExpr.DescendantNodesAndSelf().OfType<ElementAccessExpressionSyntax>().Any(x => CheckExcludes(model, x, cycle)))
                    return;
            }

            // No report when no condition is left, or when there are more exit statements than
            // conditions. With two breaks under a single if, count 2 exceeds 1, so it returns.
            if (!loopExits.Any() || currentCycleInterruptNodes.Any() && currentCycleInterruptNodes.Count() > loopExits.Count())
                return;

            // A recorded throw with a catch clause above it suppresses the report; the search
            // result is a CatchClauseSyntax only when such a clause was found.
            if (currentCycleInterruptNodes.Any(x =>
            {
                if (!(x is ThrowStatementSyntax))
                    return false;

                var nearCateck = x.FirstAncestorOrSelf(a => a is CatchClauseSyntax, d => d != cycleCondition);
                return nearCateck is CatchClauseSyntax;
            }))
            {
                // Exit from cycle by throw statement using in catch clause.
                return;
            }

            results.AppendError(this, cycle, AnalyzerResources.V3150Message);
        }

        /// <summary>
        /// Returns true when the name may change during the loop, which suppresses the report. It
        /// errs toward true: past depth 10, for names used by a local function or lambda, or when
        /// no containing member body is found.
        /// </summary>
        private bool CheckExcludes(SemanticModelAdapter model, SyntaxNode iden, SyntaxNode cycleBody, int depth = 0)
        {
            if (depth > 10)
                return true;

            // Checks if the symbol is updating in the loop body.
            if (IsSymbolUpdating(model, iden, cycleBody))
                return true;

            if (IsIdenPassedToLocalFunc(model, iden))
                return true;

            var outerMethod = iden.GetContainingMemberBodyOrNull();
            if (outerMethod is null)
                return true;

            // For members longer than 250 lines, any use of the same variable inside the loop
            // counts as a change, without the data-flow checks below.
            if (outerMethod.GetEndingLineNumber() - outerMethod.GetLineNumber() > 250)
            {
                // A hack for Roslyn performance
                if (cycleBody.DescendantNodes().OfType<IdentifierNameSyntax>().Any(x => SyntaxNodeUtils.AreNodesTheSameVariable(model, x, iden)))
                    return true;
            }

            // Only value data whose environment node lies inside the loop is examined.
            foreach (var item in model.GetAllVariableValueInfos(iden, true)
                .Where(x => cycleBody.Contains(x.EnvironmentNode)))
            {
                // Exit the cycle with using the ref or out arguments inside.
                if (item.LastAssignments.Any(x => x.EnvironmentNode.FirstAncestorOrSelf(
                    y => y is ArgumentSyntax, y => !(y is MethodDeclarationSyntax)) != x.EnvironmentNode))
                    return true;

                // Exit the cycle with using the ref or out variables.
                if (item.LastTargets.Any(x => cycleBody.Contains(x.EnvironmentNode) && IsSymbolUpdating(model, x.EnvironmentNode, cycleBody)))
                    return true;

                if (item.EnvironmentNode is VariableDeclaratorSyntax variableDeclarator)
                    if (IsSymbolUpdating(model, variableDeclarator.Initializer?.Value, cycleBody))
                        return true;

                // A compound assignment or an increment or decrement above the node, up to the
                // loop, counts as a change.
                if (IsAssignee(item.EnvironmentNode.FirstAncestorOrSelf(x => IsAssignee(x), x => x != cycleBody)))
                    return true;

                foreach (var variable in item.LastAssignments.Where(x => cycleBody.Contains(x.EnvironmentNode)))
                {
                    if (IsSymbolUpdating(model, variable.EnvironmentNode, cycleBody))
                        return true;

                    if (variable.EnvironmentNode is LiteralExpressionSyntax)
                        continue;

                    var iders = variable.EnvironmentNode.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>();

                    // A non-literal assigned value with no names in it, such as 2 + 3, counts as a
                    // change.
                    if (!iders.Any())
                        return true;

                    // A value built from the variable itself, as in x = x + 1, counts as a change.
                    if (iders.Any(y => SyntaxNodeUtils.AreNodesTheSameVariable(model, iden, y)))
                        return true;

                    var assignments = variable.EnvironmentNode
                        .DescendantNodesAndSelf()
                        .OfType<AssignmentExpressionSyntax>()
                        .ToList()
                        .Where(a => SyntaxNodeUtils.AreNodesTheSameVariable(model, a.Left, iden))
                        ;

                    foreach (var node2 in assignments)
                    {
                        // If the variable L in expression ( L = R ) is updating.
                        // Example:
                        //      z = 3;
                        //      while (i < 10)
                        //          z = x;
                        // then analysis after this variable (z) will be interrupted.
                        if (node2.Right.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()
                            .Any(y => CheckExcludes(model, y, cycleBody, ++depth)))
                            return true;
                    }
                }
            }

            return false;
        }

        #region Helper methods.

        /// <summary>
        /// A simple = assignment is not included, so only compound assignments and ++/-- count.
        /// </summary>
        private bool IsAssignee(SyntaxNode node)
        {
            var kind = node.Kind();

            return kind == SyntaxKind.PreIncrementExpression
                 || kind == SyntaxKind.PreDecrementExpression
                 || kind == SyntaxKind.PostDecrementExpression
                 || kind == SyntaxKind.PostIncrementExpression
                 || node is AssignmentExpressionSyntax && (kind != SyntaxKind.SimpleAssignmentExpression);
        }

        /// <summary>
        /// Returns true when the symbol may be changed from outside the current method body. This
        /// covers unresolved symbols, methods, parameters not known to be value types, and any
        /// symbol other than a local or a named type.
        /// </summary>
        private bool IsSymbolUpdating(SemanticModelAdapter model, SyntaxNode iden, SyntaxNode cycleBody)
        {
            // A literal inside a variable declarator, up to the loop, is treated as fixed.
            if (iden is LiteralExpressionSyntax &&
                iden.FirstAncestorOrSelf(x => x is VariableDeclaratorSyntax, x => x != cycleBody) != iden)
                return false;

            var idenSymbol = model.GetSymbol(iden);

            if (idenSymbol == null)
                return true;

            if (idenSymbol.Kind == SymbolKind.Method)
                return true;

            if (idenSymbol.Kind == SymbolKind.Parameter)
            {
                // A parameter of value type counts as fixed. If the type is unknown or a reference
                // type, the parameter counts as changeable.
                if (model.GetTypeSymbol(iden)?.IsValueType != true)
                    return true;
            }
            else
            {
                if (idenSymbol.Kind == SymbolKind.NamedType)
                    return false;

                if (idenSymbol.Kind != SymbolKind.Local)
                    return true;
            }

            return false;
        }

        private bool IsIdenPassedToLocalFunc(SemanticModelAdapter model, SyntaxNode node)
        {
            if (!(node is IdentifierNameSyntax identifier))
                return false;

            // Every local function or lambda in the declaration returned for the identifier is
            // scanned.
            var classOrStructNode = SyntaxNodeUtils.UpToDeclaration(identifier);
            if (classOrStructNode == null)
            {
                return false;
            }

            // For simple analysis 'local function' and 'lambda' are the same but implementation is more difficult.
            foreach (var localFunc in classOrStructNode.DescendantNodes().Where(x => x.Kind().IsLocalMethod()))
            {
                // The text comparison filters cheaply before the semantic check confirms the same
                // variable.
                if (localFunc
                    .DescendantNodes()
                    .Where(x => (x is IdentifierNameSyntax y) && (y).Identifier.Text == identifier.Identifier.Text)
                    .Any(x => SyntaxNodeUtils.AreNodesTheSameVariable(model, identifier, x)))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
