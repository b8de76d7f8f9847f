/*
 * Flags an if statement nested inside a lock that is itself nested inside an outer if, and reports
 * both if lines under one message. VisitIfStatement hands each if to ApplyRule. ApplyRule walks
 * the syntax tree up to find the enclosing lock and then the enclosing outer if. It then rejects
 * the match through a series of exclusions: memory-barrier calls, volatile or non-trivial
 * condition members, and purely local conditions. The match is reported when the two conditions
 * are equal by value. Otherwise it is reported only when the captured condition variables are
 * shown to be modified inside the inner if's body.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3054CSharpRule : IAliasedRule, IVisitIfStatementRule
    {
        /// <summary>
        /// The same finding is emitted under two aliases; the second also carries OWASP identifiers
        /// built by AnalysisResults.GetOWASPId.
        /// </summary>
        public IEnumerable<RuleAlias> RuleAliases { get; } = new[]
        {
            new RuleAlias("V3054", AnalyzerType.General, 2, 609),
            new RuleAlias("V5604", AnalyzerType.OWASP, 2, 609, AnalysisResults.GetOWASPId(AnalysisResults.OWASP.Version.Web2017_RC1, AnalysisResults.OWASP.Group.DesignRecomendation, 6), AnalysisResults.GetOWASPId(AnalysisResults.OWASP.Version.Web2021, AnalysisResults.OWASP.Group.SecurityMisconfiguration, 3))
        };

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax ifStatement, AnalysisResults results)
        {
            int thisIfLine = ifStatement.GetLineNumber();

            // Both lines are reported, inner first. outerIfLine is always assigned before
            // ApplyRule can return true, so -1 never reaches the results.
            if (ApplyRule(ifStatement, model, out int outerIfLine))
                results.AppendError(RuleAliases, new List<int> { thisIfLine, outerIfLine }, AnalyzerResources.V3054Message);
        }

        private bool ApplyRule(IfStatementSyntax ifStatement, SemanticModelAdapter model, out int outerIfLine)
        {
            // The out value must be set on every early return; it stays -1 until an outer if is
            // found.
            outerIfLine = -1;

            bool isOldIfStatement(SyntaxNode st) => st is IfStatementSyntax;

            // An inner if whose body is only a throw, either bare or as a single-statement block,
            // is treated as a guard and never reported.
            if (ifStatement.Statement is ThrowStatementSyntax)
                return false;

            if (ifStatement.Statement is BlockSyntax block && block.Statements.Count == 1 && block.Statements[0] is ThrowStatementSyntax)
                return false;

            var parent = ifStatement.Parent;

            // Climbs to the nearest lock. The climb stops at a method, lambda, anonymous method or
            // accessor, so an if inside a lambda that sits within a lock does not count as guarded
            // by that lock.
            while (!(parent is LockStatementSyntax) &&
                   !(parent is MethodDeclarationSyntax) &&
                   !(parent is ParenthesizedLambdaExpressionSyntax) &&
                   !(parent is AnonymousMethodExpressionSyntax) &&
                   !(parent is AccessorDeclarationSyntax) &&
                   parent != null)
            {
                parent = parent.Parent;
            }

            var lockNode = parent as LockStatementSyntax;
            if (lockNode == null)
                return false;
            // The search for the outer if starts above the lock, so an if located between the
            // inner if and the lock is not taken as the outer one.
            parent = lockNode.Parent;

            // Stops at the first if, or at a nested lock or function boundary. Reaching a lock or
            // a boundary first leaves previousIf null and cancels the report.
            while (!isOldIfStatement(parent) &&
                   !(parent is LockStatementSyntax) &&
                   !(parent is MethodDeclarationSyntax) &&
                   !(parent is ParenthesizedLambdaExpressionSyntax) &&
                   !(parent is AnonymousMethodExpressionSyntax) &&
                   !(parent is AccessorDeclarationSyntax) &&
                   parent != null)
            {
                parent = parent.Parent;
            }

            var previousIf = parent as IfStatementSyntax;
            if (previousIf == null)
                return false;
            outerIfLine = previousIf.GetLineNumber();

            // Builds a lazy query over every invocation inside the lock, including those in the
            // inner if. Methods are matched by the containing type's simple name "Thread" plus one
            // of three method names.
            var memoryBarriers = lockNode
                .DescendantNodes()
                .Where(node => node is InvocationExpressionSyntax)
                .Select(node => new
                {
                    node,
                    symbol = model.GetSymbol(node)
                })
                .Where(a =>
                          a.symbol != null &&
                          a.symbol.Kind != SymbolKind.ErrorType &&
                          a.symbol.ContainingType.Name == "Thread" &&
                          (a.symbol.Name == "VolatileWrite" || a.symbol.Name == "VolatileRead" || a.symbol.Name == "MemoryBarrier"))
                .Select(a => a.node);

            // Any evaluates the query only until the first match is found.
            if (memoryBarriers.Any())
                return false;

            // A volatile field, a property not known to be trivial, or a method not known to be
            // reentrant in either condition suppresses the report.
            if (ContainsVolatileOrNonTrivialVars(ifStatement.Condition, model) ||
                ContainsVolatileOrNonTrivialVars(previousIf.Condition, model))
                return false;

            // Both conditions must touch a field, property or method. For example, if (x == null)
            // on a local x makes this check return false and stops the rule.
            if (!ContainsNonLocalVars(ifStatement.Condition, model) ||
                !ContainsNonLocalVars(previousIf.Condition, model))
                return false;

            // Identical conditions, compared by value, are the strongest signal and are reported
            // without inspecting the body.
            if (SyntaxNodeUtils.CompareExpressions(model, ifStatement.Condition, previousIf.Condition, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                return true;

            // Collects the identifier, member-access and element-access nodes of the inner if's
            // body. Nodes are sorted by ending line with the latest first, then deduplicated by
            // semantic equality. Because GroupBy keeps the first element of each group as its key,
            // every distinct variable is represented by its last occurrence in the body.
            var betweenLockAndCapture = ifStatement
                .Statement
                .DescendantNodesAndSelf()
                .Where(node => node is IdentifierNameSyntax || node is MemberAccessExpressionSyntax || node is ElementAccessExpressionSyntax)
                .OrderByDescending(node => node.GetEndingLineNumber())
                .GroupBy(
                    node => node,
                    node => node,
                    new SyntaxNodeUtils.EqualityNodeComparer(model))
                .Select(group => group.Key);

            // True when any call in the body is not positively known to leave state unchanged; a
            // result of false or unknown counts as prohibited.
            var usingProhibitedInvocations =
                ifStatement
                .Statement
                .DescendantNodesAndSelf()
                .OfType<InvocationExpressionSyntax>()
                .Distinct()
                .Any(invocation =>
                       model.IsImmutableStateMethod(invocation) != true);

            // Takes whole member-access, identifier and element-access nodes from the outer
            // condition. The query is lazy and is enumerated again by each helper that consumes
            // it.
            var ifStatementModifiedVars = GetStatementVars(previousIf.Condition);
            // With a prohibited call in the body, any field or property in the outer condition is
            // enough. Otherwise the condition variables must be written within the body;
            // ModifiedAny runs only when the first operand is false.
            var capturedValuesModifiyingIf = (usingProhibitedInvocations && ContainsGlobals(ifStatementModifiedVars, model)) 
                || ModifiedAny(ifStatementModifiedVars, betweenLockAndCapture, model);

            if (!capturedValuesModifiyingIf)
                return false;

            // The same test is repeated for the inner condition, and both tests must pass before a
            // report is made.
            var captureValuesCapturingInnerIfCondition = GetStatementVars(ifStatement.Condition);

            var innerIfModifyingCapturedValues = (usingProhibitedInvocations && ContainsGlobals(captureValuesCapturingInnerIfCondition, model))
                || ModifiedAny(captureValuesCapturingInnerIfCondition, betweenLockAndCapture, model);

            if (!innerIfModifyingCapturedValues)
                return false;

            return true;
        }

        /// <summary>
        /// Descent stops at member-access and invocation nodes, so a.b.c is judged as one unit by
        /// its final symbol, and invocation arguments are not inspected. Properties and methods
        /// count as non-trivial unless the helpers return exactly true.
        /// </summary>
        private bool ContainsVolatileOrNonTrivialVars(ExpressionSyntax expression, SemanticModelAdapter model)
        {
            return expression
                    .DescendantNodesAndSelf(
                        node => !(node is MemberAccessExpressionSyntax) && !(node is InvocationExpressionSyntax),
                        descendIntoTrivia: false)
                    .Where(
                        descendant =>
                                   descendant is MemberAccessExpressionSyntax ||
                                   descendant is IdentifierNameSyntax ||
                                   descendant is InvocationExpressionSyntax)
                    .Select(
                        descendant => new
                        {
                            descendant,
                            symbol = model.GetSymbol(descendant)
                        })
                    .Where(
                        a =>
                        a.symbol is IFieldSymbol fieldType && fieldType.IsVolatile
                        || a.symbol is IPropertySymbol prop && TypeUtils.IsTrivialProperty(model, prop, false) != true
                        || a.symbol is IMethodSymbol && SyntaxNodeUtils.IsReentrantMethod(model, a.descendant as InvocationExpressionSyntax) != true)
                    .Select(a => a.descendant)
                    .Any();
        }

        /// <summary>
        /// Nodes are collected with the same descent limits as above. Each node's symbol is then
        /// resolved from the node returned by GetLowestDescendantByAccess rather than from the node
        /// itself. Locals and parameters resolve to other symbol kinds and are ignored.
        /// </summary>
        private bool ContainsNonLocalVars(ExpressionSyntax expression, SemanticModelAdapter model)
        {
            return expression
                   .DescendantNodesAndSelf(
                       node => !(node is MemberAccessExpressionSyntax) &&
                               !(node is InvocationExpressionSyntax),
                       descendIntoTrivia: false)
                   .Where(
                       descendant =>
                                  descendant is MemberAccessExpressionSyntax ||
                                  descendant is IdentifierNameSyntax ||
                                  descendant is InvocationExpressionSyntax)
                   .Select(
                       descendant => new
                       {
                           descendant,
                           actualVar = descendant.GetLowestDescendantByAccess(processInvocations: false)
                       })
                   .Select(
                       a => new
                       {
                           a,
                           symbol = model.GetSymbol(a.actualVar)
                       })
                   .Where(
                       a =>
                       a.symbol is IPropertySymbol ||
                       a.symbol is IFieldSymbol ||
                       a.symbol is IMethodSymbol)
                   .Select(a => a.a.descendant)
                   .Any();
        }

        /// <summary>
        /// Element-access nodes are also kept whole here, so arr[i] is yielded as a single node and
        /// neither arr nor i is yielded separately.
        /// </summary>
        private IEnumerable<SyntaxNode> GetStatementVars(SyntaxNode statement)
        {
            return statement
                   .DescendantNodesAndSelf(
                          node => !(node is MemberAccessExpressionSyntax) &&
                                  !(node is InvocationExpressionSyntax) &&
                                  !(node is ElementAccessExpressionSyntax),
                          descendIntoTrivia: false)
                   .Where(
                          node => node is MemberAccessExpressionSyntax ||
                                  node is IdentifierNameSyntax ||
                                  node is ElementAccessExpressionSyntax);
        }

        /// <summary>
        /// Returns true when any node resolves to a field or property symbol; an empty sequence
        /// yields false.
        /// </summary>
        private bool ContainsGlobals(IEnumerable<SyntaxNode> vars, SemanticModelAdapter model)
        {
            return vars
                .Select(
                    var => new
                    {
                        var,
                        symbol = model.GetSymbol(var)
                    })
                .Where(
                    a => a.symbol is IFieldSymbol ||
                         a.symbol is IPropertySymbol)
                .Select(a => a.var)
                .Any();
        }

        /// <summary>
        /// Compares every captured variable with every body variable. The search stops at the first
        /// pair that passes both checks below.
        /// </summary>
        private bool ModifiedAny(IEnumerable<SyntaxNode> vars, IEnumerable<SyntaxNode> allVars, SemanticModelAdapter model)
        {
            foreach (var capturedVar in vars)
            {
                foreach (var actualVar in allVars)
                {
                    // A pair qualifies when the two nodes name the same value and
                    // AnalyzeUsageBetween, run with write tracking that includes the last line,
                    // does not return true.
                    if (SyntaxNodeUtils.CheckNodesSimilarity(model, capturedVar, actualVar, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) &&
                        SyntaxNodeUtils.AnalyzeUsageBetween(
                            model,
                            capturedVar,
                            actualVar,
                            SyntaxNodeUtils.UsageAnalysisOptions.WriteValue | SyntaxNodeUtils.UsageAnalysisOptions.IncludingLastLine, 
                            SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) != true)
                    {
                        return true;
                    }
                }
            }

            // Also reached when either sequence is empty.
            return false;
        }
    }
}
