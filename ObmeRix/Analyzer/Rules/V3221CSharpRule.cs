/*
 * Reports collections that are changed while being iterated, both in foreach statements and in
 * List<T>.ForEach calls. For a foreach with no break, return or goto in its subtree, invocations,
 * object creations and assignments inside it each go through their own pass. A modifying call made
 * directly on the iterated variable is reported at once. Other calls, constructors and assignments
 * that receive the collection go to ProcessInterprocedural, which looks for a
 * ModifyingCollectionDuringIteration annotation on the argument's reference virtual value. Code
 * inside a lambda or local function nested in the loop is skipped throughout.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Collections.Generic;
using System.Linq;
using static Microsoft.CodeAnalysis.CSharp.SyntaxKind;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3221CSharpRule : ISingleErrorCodeRule, IVisitForEachStatementRule, IVisitInvocationExpressionRule
    {
        public string ErrorCode => "V3221";
        public uint Level => 1;
        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        /// <summary>
        /// Entry point for every foreach statement. Each pass below may append its own errors, so
        /// one loop can collect several reports.
        /// </summary>
        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            // Try to get all the nodes.
            var descendantNodes = node.DescendantNodes();

            // Check, if we can "break" from loop.
            if (descendantNodes.OfType<BreakStatementSyntax>().Any() ||
                descendantNodes.OfType<ReturnStatementSyntax>().Any() ||
                descendantNodes.OfType<GotoStatementSyntax>().Any()
               )
            {
                // The search covers the whole subtree, including nested loops and lambdas. A break
                // of an inner loop or a return inside a nested lambda therefore also ends the
                // check for this loop.
                return;
            }

            // Select all types of nodes, that can cause problems.
            var invocationExpressions = descendantNodes.OfType<InvocationExpressionSyntax>();
            // BaseObjectCreationExpressionSyntax covers both "new T(...)" and target-typed
            // "new(...)".
            var creationExpressions = descendantNodes.OfType<BaseObjectCreationExpressionSyntax>();
            var assignmentExpressions = descendantNodes.OfType<AssignmentExpressionSyntax>();

            ProcessInvocationExpressions(model, invocationExpressions, visitInfo, node, results);
            ProcessCreationExpressions(model, creationExpressions, visitInfo, node, results);
            ProcessAssignmentExpressions(model, assignmentExpressions, visitInfo, node, results);
        }

        // Check "List<T>.ForEach" invocations.
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var symbol = model.GetSymbol(node);

            // If the symbol is null, the ?. chains yield null and the condition is false. The
            // namespace test compares only the simple name, so the method's namespace must end in
            // a segment named Generic, as System.Collections.Generic does.
            if (node.GetMethodName() == "ForEach"
                && symbol?.ContainingNamespace.OriginalDefinition.Name == "Generic"
                && symbol?.ContainingType.Name == "List")
            {
                ProcessForEachMethod(model, visitInfo, node, results);
            }
        }

        // Check every method invocation and add error, if it modifies collection, 
        //  that is used in the "foreach" statement.
        public void ProcessInvocationExpressions(
            SemanticModelAdapter model,
            IEnumerable<InvocationExpressionSyntax> invocationExpressions,
            VisitInfo visitInfo,
            ForEachStatementSyntax node,
            AnalysisResults results)
        {
            // The descendants of a foreach include its collection expression, so invocations
            // written there are visited as well as those in the body.
            foreach (var expr in invocationExpressions)
            {
                // Ignore, if expression in lambda/local function.
                if (CheckIfExpressionInLambda(expr, node))
                {
                    continue;
                }

                // Get the caller.
                var caller = SyntaxNodeUtils.GetCaller(expr);

                // Add message, if trying to modify directly, like collection.Add()
                //  or indexer.Dispose() etc.
                if (caller != null
                    && SyntaxNodeUtils.IsMethodModifyingCollection(model, expr)
                    && SyntaxNodeUtils.AreNodesTheSameVariable(model, node.Expression, caller, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                {
                    // This direct report passes null for level and CWE, whereas the
                    // interprocedural report passes Level and CWEId.
                    results.AppendError(
                        this, 
                        new SyntaxNode[] { expr, node }, 
                        string.Format(AnalyzerResources.V3221Message),
                        string.Format(AnalyzerResources.V3221MessageVerbose, node.Expression),
                        null,
                        null,
                        AnalyzerResources.V3221MessageVerbose);
                }
                else
                {
                    // This branch is reached when there is no caller, the call is not a modifying
                    // one, or the caller is a different variable. Only arguments that denote the
                    // foreach collection are passed on; for example, Helper(list) inside "foreach
                    // (var x in list)" passes just "list". A null argument list becomes a null
                    // sequence, which ProcessInterprocedural ignores.
                    ProcessInterprocedural(model, expr, expr.ArgumentList
                        ?.Arguments                                                                       // Arguments.
                        .Select(arg => arg.Expression)                                                    // Get expressions.
                        .Where(arg => SyntaxNodeUtils.AreNodesTheSameVariable(model, node.Expression, arg, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)),  // Get expressions that is the same as foreach-collection.
                        node,
                        visitInfo,
                        results);
                }
            }
        }

        public void ProcessCreationExpressions(
            SemanticModelAdapter model,
            IEnumerable<BaseObjectCreationExpressionSyntax> creationExpressions,
            VisitInfo visitInfo,
            ForEachStatementSyntax node,
            AnalysisResults results)
        {
            foreach (var expr in creationExpressions)
            {
                // An initializer-only creation such as "new T { ... }" has no argument list, so
                // nothing it could receive is checked.
                if (expr.ArgumentList == null)
                {
                    // Ignore if don't have arguments.
                    continue;
                }

                // Ignore, if expression in lambda/local function.
                if (CheckIfExpressionInLambda(expr, node))
                {
                    continue;
                }

                ProcessInterprocedural(model, expr, expr.ArgumentList
                    ?.Arguments                                                                       // Arguments.
                    .Select(arg => arg.Expression)                                                    // Get expressions.
                    .Where(arg => SyntaxNodeUtils.AreNodesTheSameVariable(model, node.Expression, arg, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)),  // Get expressions that is the same as foreach-collection.
                    node,
                    visitInfo,
                    results);
            }
        }

        public void ProcessAssignmentExpressions(
            SemanticModelAdapter model,
            IEnumerable<AssignmentExpressionSyntax> assignmentExpressions,
            VisitInfo visitInfo,
            ForEachStatementSyntax node,
            AnalysisResults results)
        {
            foreach (var expr in assignmentExpressions)
            {
                // Ignore, if expression in lambda/local function.
                if (CheckIfExpressionInLambda(expr, node))
                {
                    continue;
                }

                // Only the right-hand side is checked; for "obj.Items = list" that is "list".
                // Unlike the other two passes, it is not matched against the foreach collection
                // first, so the annotation lookup alone decides.
                ProcessInterprocedural(model, expr, new List<ExpressionSyntax>() { expr.Right }, node, visitInfo, results);
            }
        }

        /// <summary>
        /// Shared by all three passes. The report's wording depends on the kind of expressionNode,
        /// and the flagged call site comes from the annotation.
        /// </summary>
        private void ProcessInterprocedural(
            SemanticModelAdapter model, 
            ExpressionSyntax expressionNode,
            IEnumerable<ExpressionSyntax> arguments,
            ForEachStatementSyntax forEachStatement,
            VisitInfo visitInfo, 
            AnalysisResults results)
        {
            if (arguments == null)
            {
                // Ignore, if don't have arguments.
                return;
            }

            // Check, if argument/argument with ref modifies Utilization status of collection.
            if (CheckArgumentsModifyingStatus(model, visitInfo.ParentContainer, arguments, expressionNode, visitInfo, expressionNode, out InvocationExpressionSyntax site))
            {
                // Get type of node to describe it in message.
                string type = "";
                // The checks are exclusive in practice, so the label is "method", "property" or
                // "constructor"; any other kind keeps the empty string.
                if (expressionNode is InvocationExpressionSyntax)
                {
                    type = "method";
                }
                if (expressionNode is AssignmentExpressionSyntax)
                {
                    type = "property";
                }
                if (expressionNode is BaseObjectCreationExpressionSyntax)
                {
                    type = "constructor";
                }

                results.AppendError(
                    this,
                    new SyntaxNode[] { expressionNode, forEachStatement, site },
                    string.Format(AnalyzerResources.V3221MessageInterprocedural, type), 
                    string.Format(AnalyzerResources.V3221MessageInterproceduralVerbose, 
                        forEachStatement.Expression,
                        (expressionNode is AssignmentExpressionSyntax expr) ? (object)expr.Left : expressionNode.GetTokenName(),
                        type),
                    Level,
                    CWEId,
                    AnalyzerResources.V3221MessageInterproceduralVerbose);
            }
        }

        // Check, if expression is located inside the lambda. We shouldn't show error in that case.
        private bool CheckIfExpressionInLambda(ExpressionSyntax expressionNode, SyntaxNode forEachStatement)
        {
            // The result is whatever UpToKind returns for these three kinds; if it is null, the
            // expression is not treated as nested.
            var nodeOfKind = expressionNode.UpToKind(
                                    ParenthesizedLambdaExpression,
                                    SimpleLambdaExpression,
                                    LocalFunctionStatement);

            if (nodeOfKind != null)
            {
                // An expression is skipped only when the node found lies inside the scope being
                // checked, so a lambda that encloses the whole loop does not count. When the scope
                // is a ForEach argument whose own expression is that lambda, it is not treated as
                // nested. For list.ForEach(x => list.Add(x)) the Add call is therefore still
                // checked, while a lambda nested inside it is skipped.
                if (!(forEachStatement is ArgumentSyntax arg && arg.Expression == nodeOfKind) && forEachStatement.Contains(nodeOfKind))
                {
                    // Good case, don't show error.
                    return true;
                }
            }
            return false;
        }

        private bool CheckArgumentsModifyingStatus(
            SemanticModelAdapter model, 
            VisitInfoContainer viContainer, 
            IEnumerable<ExpressionSyntax> arguments, 
            ExpressionSyntax node,
            VisitInfo visitInfo,
            SyntaxNode forEachStatement,
            out InvocationExpressionSyntax site)
        {
            site = null;

            // Empty input returns early, so no virtual values finder is built.
            if (!arguments.Any())
            {
                return false;
            }

            // Search reference virtual values inside method/constructor/property.
            var virtualValuesFinder = VirtualValuesFinder.Create(model, viContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
            var valueContainer = virtualValuesFinder.GetVirtualValuesContainer(node);

            foreach (var firstArgument in arguments)
            {
                // Only the first reference virtual value of each argument is examined; an argument
                // without one is skipped.
                var value = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, valueContainer, node, firstArgument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                        .OfType<ReferenceVirtualValue>()
                        .FirstOrDefault();

                if (value == null)
                {
                    continue;
                }

                var annotation = value.FindAnnotation<UtilizationEventType>(UtilizationEventType.ModifyingCollectionDuringIteration,
                    firstArgument);

                // Only an annotation whose site is an invocation counts. The first matching
                // argument sets site and ends the search.
                if (annotation?.Site is InvocationExpressionSyntax expression)
                {
                    site = expression;

                    return true;
                }
            }

            return false;
        }

        // Check, if "foreach...in..."-collection-method invokes some method, that can modify this collection.
        private void ProcessForEachMethod(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var collection = SyntaxNodeUtils.GetCaller(node);
            // The first argument is taken as the delegate; a call with no arguments yields null
            // and returns below.
            var method = node.ArgumentList.Arguments.FirstOrDefault();
            if (method == null || collection == null)
            {
                return;
            }

            // Only invocations written inside the argument are examined, so a method group such as
            // list.ForEach(Handler) contains none and produces no report.
            foreach(var expr in method.DescendantNodes().OfType<InvocationExpressionSyntax>())
            {
                // Ignore, if expression in lambda/local function.
                if (CheckIfExpressionInLambda(expr, method))
                {
                    continue;
                }

                // Get the caller.
                var caller = SyntaxNodeUtils.GetCaller(expr);

                // Don't try to analyze, if don't have caller.
                if (caller == null)
                {
                    continue;
                }

                // Add message, if trying to modify directly, like collection.Add()
                //  or indexer.Dispose() etc.
                if (SyntaxNodeUtils.IsMethodModifyingCollection(model, expr)
                    && SyntaxNodeUtils.AreNodesTheSameVariable(model, caller, collection, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                {
                    results.AppendError(this, 
                        new SyntaxNode[] { node , expr }, 
                        AnalyzerResources.V3221Message,
                        string.Format(AnalyzerResources.V3221MessageVerbose, expr.GetMethodName(), SyntaxNodeUtils.GetCaller(node)),
                        null,
                        null,
                        AnalyzerResources.V3221MessageVerbose);
                }
            }
        }
    }
}
