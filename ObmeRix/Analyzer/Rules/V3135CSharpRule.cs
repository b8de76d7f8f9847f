/*
 * Reports a nested for loop whose control variable is initialized from, or assigned, an enclosing
 * for loop's control variable, when a container in the nested loop is indexed both through the
 * nested link and by the outer variable. Each visited for statement is first checked against every
 * loop still registered in _outerLoopControlVariables and then registered itself. The handler
 * subscribed to AfterNodeVisit removes the entry again, so only loops whose visit has not yet
 * ended are compared. FindSuspiciousVariables pairs inner and outer variables, and
 * Exceptions1and2, AddToUsedList and CheckTuple test the shared indexing. ApplyRuleV3135 emits one
 * error per pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.ExpressionSyntaxExtensions;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Keeps per-walk state in a dictionary, so one instance must see each for statement's visit
    /// and its after-visit event in nesting order.
    /// </summary>
    public class V3135CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule
    {
        public const string errorCode = "V3135";

        public uint Level { get; private set; } = V3135CSharpRule.DefaultLevel;
        public const uint DefaultLevel = 3u;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint CWEId => 691;

        /// <summary>
        /// Maps each registered for statement to its control variables; a loop is added only after
        /// its own check, so it is never compared with itself.
        /// </summary>
        private Dictionary<ForStatementSyntax, List<SyntaxNode>> _outerLoopControlVariables = new Dictionary<ForStatementSyntax, List<SyntaxNode>>();


        public void VisitForStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ForStatementSyntax node,
            AnalysisResults results
        )
        {

            // One handler subscription is added per visited for statement; each run of the handler
            // removes one subscription and drops the for statement carried by the event.
            visitInfo.AfterNodeVisit += V3135CSharpRule_AfterBlockVisit;

            var controlVariables = SyntaxNodeUtils.CollectControlVariables(model, node);
            // The check runs before this loop is registered, so only enclosing loops take part.
            ApplyRuleV3135(model, node, controlVariables, results);
            // Add throws if this for statement is still registered, so its entry must have been
            // removed by the after-visit handler before it is visited again.
            _outerLoopControlVariables.Add(node, controlVariables);
        }

        private void V3135CSharpRule_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            var visitInfo = (VisitInfo)sender;
            visitInfo.AfterNodeVisit -= V3135CSharpRule_AfterBlockVisit;
            // The event node is cast to ForStatementSyntax, so the handler relies on the event
            // being raised for a for statement.
            var forStatementSyntaxNode = (ForStatementSyntax)e.Node;
            _outerLoopControlVariables.Remove(forStatementSyntaxNode);
        }

        private void ApplyRuleV3135(
             SemanticModelAdapter model,
             ForStatementSyntax node,
             List<SyntaxNode> currentForControlVariables,
             AnalysisResults results
         )
        {
            // With no enclosing loop registered, an outermost for statement reports nothing.
            if (_outerLoopControlVariables.Count == 0 ) {
                return;
            }

            if (currentForControlVariables.Count == 0) {
                return;
            }
            var suspiciousVariables = new List<(SyntaxNode, SyntaxNode)>(currentForControlVariables.Count);
            if (currentForControlVariables.Count() != 0) {
                suspiciousVariables = FindSuspiciousVariables(
                              model,
                              currentForControlVariables,
                              node
                          );
            }

            if (suspiciousVariables.Count == 0) {
                return;
            }

            // Each pair becomes one error covering both nodes; the message shows the normalized
            // text of the first node, the inner declarator or right-hand identifier.
            foreach (var item in suspiciousVariables) {    
                results.AppendError(
                              this,
                              new List<SyntaxNode> { item.Item1, item.Item2 },
                              string.Empty,
                              string.Format(
                                       AnalyzerResources.V3135VerboseMessage,
                                       item.Item1.GetNormalizedText()
                                   )
                          );
            }
                
        }

        private List<(SyntaxNode, SyntaxNode)> FindSuspiciousVariables(
            SemanticModelAdapter model,
            List<SyntaxNode> currentForControlVariables,
            ForStatementSyntax node
        ) {

            // Collects (inner node, outer control variable) pairs to report; indexCheck records
            // that some inner variable was linked to an outer one and, once set, stays true for
            // the rest of this call.
            var excp2 = new List<(SyntaxNode variable, SyntaxNode indexName)>(currentForControlVariables.Count);
            bool indexCheck = false;
            foreach (var outerLoopControlVariable in _outerLoopControlVariables) {
                if (outerLoopControlVariable.Value == null || outerLoopControlVariable.Value.Count() == 0) {
                    continue;
                }
                foreach (var outerControlVariable in outerLoopControlVariable.Value) {
                    if (currentForControlVariables.Count() == 0) {
                        continue;
                    }
                    
                    foreach (var currentControlVariable in currentForControlVariables) {
                        IdentifierNameSyntax indexerName = null;

                        if (currentControlVariable is VariableDeclaratorSyntax declaration) {

                            // Only declarators initialized from a plain identifier or a member
                            // access, parentheses ignored, can link: int j = i or int j = this.i
                            // pass, while int j = i + 1 or int j = 0 are skipped.
                            if (!(declaration.Initializer is { Value: { } rightExpr } &&
                                (rightExpr.SkipParenthesize().Kind() == SyntaxKind.SimpleMemberAccessExpression ||
                                rightExpr.SkipParenthesize().Kind() == SyntaxKind.IdentifierName))) {
                                continue;
                            }

                            // For a member access the trailing name is used, so int j = obj.i
                            // yields i.
                            if (declaration.Initializer.Value.SkipParenthesize().Kind() == SyntaxKind.SimpleMemberAccessExpression) {
                                indexerName = (IdentifierNameSyntax)((MemberAccessExpressionSyntax)declaration.Initializer.Value.SkipParenthesize()).Name;
                            }
                            else {
                                indexerName = (IdentifierNameSyntax)declaration.Initializer.Value.SkipParenthesize();
                            }

                            var ooverwriteFlag = SyntaxNodeUtils.AreNodesTheSameVariable(
                                                   model,
                                                   indexerName,
                                                   outerControlVariable,
                                                   BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile
                                               );
                            
                            // A non-matching outer declarator rules out this inner variable;
                            // non-declarator outer variables still get the member-access
                            // comparison below.
                            if (outerControlVariable.Kind() == SyntaxKind.VariableDeclarator && !ooverwriteFlag) {
                                continue;
                            }

                            if (ooverwriteFlag) {
                                indexCheck = true;
                            }
                            else if (outerControlVariable.Kind() == SyntaxKind.SimpleMemberAccessExpression) {
                                // Member-access branch: the inner indexer name is compared with
                                // the member name of the outer member-access control variable.
                                var indexerName1 = ((MemberAccessExpressionSyntax)outerControlVariable).Name;
                                if (!SyntaxNodeUtils.AreNodesTheSameVariable(
                                                               model,
                                                               indexerName,
                                                               indexerName1,
                                                               BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile
                                                           )
                                    ) {
                                    continue;
                                }
                                indexCheck = true;
                            }

                        }
                        else {
                            // For a non-declarator control variable the linked name is the right
                            // side of its enclosing assignment, as in j = i; any other right side
                            // gives null and the pair is skipped.
                            indexerName = (currentControlVariable.Parent as AssignmentExpressionSyntax)?.Right as IdentifierNameSyntax;

                            if (
                                !SyntaxNodeUtils.AreNodesTheSameVariable(
                                  model,
                                  indexerName,
                                  outerControlVariable,
                                  BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile
                                 )
                                ||
                                indexerName == null
                            )
                            { continue; }

                            indexCheck = true;
                        }

                        var flag = false;
                        // A declarator is passed itself as the node to match in indexing. In the
                        // assignment case the right-hand identifier, the one matched to the outer
                        // variable, is passed instead of the inner control variable.
                        if (node != null && currentControlVariable is VariableDeclaratorSyntax currentControlVariableDecl && indexCheck) {
                            flag = Exceptions1and2(model, node, currentControlVariableDecl, outerControlVariable);
                        }
                        else if (node != null && indexCheck) {
                            flag=Exceptions1and2(model, node, indexerName, outerControlVariable);
                        }
                        // Declarator cases report the declarator; assignment cases report the
                        // right-hand identifier.
                        if (flag && currentControlVariable is VariableDeclaratorSyntax) {
                            excp2.Add((currentControlVariable, outerControlVariable));
                        }
                        else if (flag) {
                            excp2.Add((indexerName, outerControlVariable));
                        }
                    }
                }
            }
            return excp2;
        }

        /// <summary>
        /// Scans the whole for statement, header included, for element accesses on a bare
        /// identifier, recording (container, index) pairs whose index is an identifier or member
        /// access and marking containers indexed by indexerName. Returns true when CheckTuple finds
        /// a marked container also indexed by the outer control variable. Example: in for (int j =
        /// i; ...) { a[j] = a[i]; }, if AreNodesTheSameVariable matches j and i, a is marked via
        /// a[j] and pair (a, i) matches outer i, giving true.
        /// </summary>
        private static bool Exceptions1and2(
            SemanticModelAdapter model,
            SyntaxNode innerForBody,
            SyntaxNode indexerName,
            SyntaxNode outerControlVariable)
        {
            var tmpPairs = new List<Tuple<SyntaxNode, SyntaxNode>>();
            var usedContainers = new List<SyntaxNode>();

            var innerListInvocations  =innerForBody.DescendantNodesAndSelf()
                                                .Where(
                                                    element => element.Kind() == SyntaxKind.ElementAccessExpression
                                                ); 
            // No indexing means no shared container, so nothing is reported for this pair.
            if (innerListInvocations.Count() == 0) {
                return false;
            }
            
            foreach (var element in innerListInvocations) {
                if (element == null) {
                    continue;
                }

                var expressionSyntax = element as ElementAccessExpressionSyntax;
                // Only targets that are a bare identifier count; this.a[j] or a.b[j] are ignored.
                var newObject = expressionSyntax?.Expression as IdentifierNameSyntax;
                if (newObject == null) {
                    continue;
                }
                if (expressionSyntax == null || expressionSyntax.ArgumentList?.Arguments.Count() == 0) {
                    continue;
                }
                foreach (var arg in expressionSyntax.ArgumentList.Arguments) {
                    if (arg.Kind() == SyntaxKind.NumericLiteralExpression) {
                        continue;
                    }
                    // Indexes that are neither an identifier nor a member access after removing
                    // parentheses, such as j + 1, add no pair and mark nothing.
                    if (!(arg.Expression.SkipParenthesize() is IdentifierNameSyntax argName)) {
                        if (arg.Expression.SkipParenthesize().Kind() == SyntaxKind.SimpleMemberAccessExpression) {
                            var pair = new Tuple<SyntaxNode, SyntaxNode>(
                                newObject,
                                arg.Expression.SkipParenthesize()
                            );
                            if (!tmpPairs.Contains(pair)) {
                                tmpPairs.Add(pair);
                            }
                            AddToUsedList(model, newObject, arg.Expression.SkipParenthesize(), usedContainers, indexerName);
                        }


                    }
                    else {
                        var newPair = new Tuple<SyntaxNode, SyntaxNode>(newObject, argName);
                        AddToUsedList(model, newObject, argName, usedContainers, indexerName);
                        if (!tmpPairs.Contains(newPair)) {
                            tmpPairs.Add(newPair);
                        }
                    }
                }

            }
            // usedContainers stays empty when no index matches indexerName, and then the pair scan
            // is not run.
            if (usedContainers.Count != 0 && CheckTuple(model, tmpPairs, usedContainers, outerControlVariable)) {
                return true;
            }
      
            return false;
        }
        /// <summary>
        /// Marks arr as used when index names the same variable as condArg, either directly or as
        /// the member name of a member access such as this.j; each container is recorded at most
        /// once.
        /// </summary>
        private static void AddToUsedList(SemanticModelAdapter model, SyntaxNode arr,SyntaxNode index, List<SyntaxNode> usedArr, SyntaxNode condArg) {
            var arrAndIndex = new Tuple<SyntaxNode, SyntaxNode>(arr, index);
            if (arrAndIndex.Item2 is MemberAccessExpressionSyntax memberAccess
                && SyntaxNodeUtils.AreNodesTheSameVariable(model, condArg, memberAccess.Name, BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile) && !usedArr.Contains(arrAndIndex.Item1) )
            {
                usedArr.Add(arrAndIndex.Item1);
                // Returning after the member-name match keeps the whole member access from being
                // compared again.
                return;
            }
            if (SyntaxNodeUtils.AreNodesTheSameVariable(model, condArg, arrAndIndex.Item2, BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile) && !usedArr.Contains(arrAndIndex.Item1)) {
                usedArr.Add(arrAndIndex.Item1);
            }
        }

        /// <summary>
        /// Returns true on the first recorded (container, index) pair whose container matches a
        /// used container and whose index matches the outer control variable; excp2 here holds the
        /// pairs built by Exceptions1and2.
        /// </summary>
        private static bool CheckTuple(SemanticModelAdapter model, List<Tuple<SyntaxNode, SyntaxNode>> excp2, List<SyntaxNode> usedArr, SyntaxNode outerControlVariable) {
            foreach (var tuple in excp2) {
                bool flagUsed = false;
                foreach (SyntaxNode arr in usedArr) {
                    if(SyntaxNodeUtils.AreNodesTheSameVariable(model, tuple.Item1, arr, BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                    {
                        flagUsed = true;
                        break;
                    }
                }
                // The index is compared with the outer control variable whether or not the
                // container matched; both must hold for the same pair.
                bool flagCondit = SyntaxNodeUtils.AreNodesTheSameVariable(model, tuple.Item2, outerControlVariable, BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile);
                if (flagCondit && flagUsed) {
                    return true;
                }
            }

            return false;
        }

       
    }
}
