/*
 * Flags local variables whose value is a lazy LINQ result that is never executed before a method,
 * constructor or property declaration ends. Identifier reads and initialized declarators of locals
 * are recorded in one shared map, each with a reference virtual value computed at that point.
 * Exclusion checks and after-visit callbacks for queries, collection expressions, initializers and
 * conditional expressions drop locals from that map. When a member's visit ends, ProcessErrorCase
 * inspects only the last record of each remaining local. ClearCollections is subscribed after
 * ProcessErrorCase and empties both collections, so tracking is scoped to one member and one
 * compilation unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using static Microsoft.CodeAnalysis.CSharp.SyntaxKind;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Each visit method either records data at once or subscribes a callback to AfterNodeVisit,
    /// which runs after the node's children have been visited.
    /// </summary>
    public class V3220CSharpRule : ISingleErrorCodeRule,
                                   IVisitIdentifierNameRule,
                                   IVisitCompilationUnitRule,
                                   IVisitMethodDeclarationRule,
                                   IVisitConstructorDeclarationRule,
                                   IVisitPropertyDeclarationRule,
                                   IVisitVariableDeclaratorRule,
                                   IVisitCollectionExpressionRule,
                                   IVisitQueryExpressionRule,
                                   IVisitInitializerExpressionRule,
                                   IVisitConditionalExpressionRule,
                                   IVisitAssignmentExpressionRule
    {
        public string ErrorCode => "V3220";
        /// <summary>
        /// Used as the level of the plain message; the interprocedural message uses the level
        /// computed by TryGetMessageComponentsForInterproc instead.
        /// </summary>
        public uint Level => 1;
        public uint CWEId => 563;
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.CSharp;
        /// <summary>
        /// Per local, the ordered records of its uses; entries are only appended, so each list
        /// holds at least one item, and ProcessErrorCase reads only the last one.
        /// </summary>
        private Dictionary<ILocalSymbol, List<(ReferenceVirtualValue virtualValue, SyntaxNode node)>> _usedLocalVariable = new Dictionary<ILocalSymbol, List<(ReferenceVirtualValue virtualValue, SyntaxNode node)>>();
        /// <summary>
        /// Locals already reported or involved in a local-to-local assignment; VisitIdentifierName
        /// stops recording them and ProcessErrorCase skips them until the next clear.
        /// </summary>
        private HashSet<ILocalSymbol> _variablesThatHaveBeenTriggered = new HashSet<ILocalSymbol>();

        /// <summary>
        /// Declarators without an initializer, such as `int x;`, are ignored. ProcessDeclarator
        /// runs after the initializer's identifiers were visited, so the declarator's own record is
        /// appended after them.
        /// </summary>
        public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax variableDeclarator, AnalysisResults results)
        {
            if (!(variableDeclarator.Initializer is EqualsValueClauseSyntax initializer))
            {
                return;
            }
            // For `var b = a;` both a and b stop being tracked.
            AddAssignmentExclusion(model, variableDeclarator, initializer.Value);
            visitInfo.AfterNodeVisit += ProcessDeclarator;
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax assignment, AnalysisResults results)
        {
            // Same exclusion for a plain assignment such as `b = a;`.
            AddAssignmentExclusion(model, assignment.Left, assignment.Right);
        }

        /// <summary>
        /// Only identifiers that bind to a local symbol are recorded.
        /// </summary>
        public void VisitIdentifierName(SemanticModelAdapter model, VisitInfo visitInfo, IdentifierNameSyntax identifier, AnalysisResults results)
        {
            if (!model.TryGetSymbol(identifier, out ILocalSymbol symbol))
            {
                return;
            }
            if (_variablesThatHaveBeenTriggered.Contains(symbol))
            {
                return;
            }
            // An excluded use also discards all earlier records of the local, though later uses
            // can add it back.
            if (IsExcludedCase(model, identifier, symbol))
            {
                return;
            }

            // The virtual value may be null; ProcessErrorCase skips such records.
            var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, identifier, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken, true);
            // On an existing key the lambda appends the new one-item list to the stored list,
            // keeping uses in visit order.
            _usedLocalVariable.AddOrUpdate(symbol, new List<(ReferenceVirtualValue virtualValue, SyntaxNode node)> { (virtualValue, identifier) }, (oldVal, newVal) =>
            {
                oldVal.AddRange(newVal);
            }
            );
        }

        public void VisitCollectionExpression(SemanticModelAdapter model, VisitInfo visitInfo, CollectionExpressionSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessCollectionExpression;
        }

        public void VisitQueryExpression(SemanticModelAdapter model, VisitInfo visitInfo, QueryExpressionSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessQueryExpression;
        }

        public void VisitInitializerExpression(SemanticModelAdapter model, VisitInfo visitInfo, InitializerExpressionSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessInitializerExpression;
        }

        public void VisitConditionalExpression(SemanticModelAdapter model, VisitInfo visitInfo, ConditionalExpressionSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessConditionalExpression;
        }

        public void VisitCompilationUnit(SemanticModelAdapter model, VisitInfo visitInfo, CompilationUnitSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessErrorCase;
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessErrorCase;
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessErrorCase;
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        /// <summary>
        /// Uses that count as consuming the value: inside an if condition, as a cast or `as`
        /// operand, as the right side of an assignment or initializer, inside a loop, or anywhere
        /// under a return statement.
        /// </summary>
        private bool IsExcludedCase(SemanticModelAdapter model, IdentifierNameSyntax identifier, ILocalSymbol symbol)
        {
            if (identifier.UpTo<IfStatementSyntax>()?.Condition.Contains(identifier) == true
                || identifier.Parent is CastExpressionSyntax
                || (identifier.Parent is BinaryExpressionSyntax binaryExpression && binaryExpression.IsKind(AsExpression))
                || (identifier.Parent is AssignmentExpressionSyntax assignmentExpressionSyntax && assignmentExpressionSyntax.Right == identifier)
                || (identifier.Parent is EqualsValueClauseSyntax equalsValueClauseSyntax && equalsValueClauseSyntax.Value == identifier)
                || identifier.IsInsideLoop()
                || identifier.UpTo<ReturnStatementSyntax>() is object)
            {
                _usedLocalVariable.Remove(symbol);
                return true;
            }

            // When the local is the receiver of the nearest enclosing invocation, e.g.
            // `q.Where(f)`, calls accepted by IsLazyLinqCall or IsMethodResetLazyLinqStatus also
            // drop it.
            var upToInvocationExpression = identifier.UpTo<InvocationExpressionSyntax>();
            if (upToInvocationExpression is object && SyntaxNodeUtils.GetCaller(upToInvocationExpression) == identifier)
            {
                if (SyntaxNodeUtils.IsLazyLinqCall(model, upToInvocationExpression) || SyntaxNodeUtils.IsMethodResetLazyLinqStatus(model, upToInvocationExpression))
                {
                    _usedLocalVariable.Remove(symbol);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For every remaining local only the last record matters. A local whose last record is its
        /// own declarator, as in `var q = xs.Where(f);` with no later read, is reported at the
        /// declaration.
        /// </summary>
        private void ProcessErrorCase(object sender, AfterBlockVisitEventArgs e)
        {
            foreach (var usages in _usedLocalVariable.Values)
            {
                var (virtualValue, lastUsageLocalSymbol) = usages.LastOrDefault();

                // The record's node is an identifier or a declarator, and both resolve to the
                // local symbol.
                if (!e.Model.TryGetSymbol(lastUsageLocalSymbol, out ILocalSymbol localSymbol) || _variablesThatHaveBeenTriggered.Contains(localSymbol))
                {
                    continue;
                }

                if (virtualValue is null)
                {
                    continue;
                }

                var utilization = virtualValue.FindAnnotation(UtilizationEventType.LazyLinqCallResult);

                // A report needs a LazyLinqCallResult annotation whose site resolves to a method,
                // and no LazyLinqExecuted annotation on the same value.
                if (utilization is null
                    || virtualValue.ContainsAnnotation(UtilizationEventType.LazyLinqExecuted)
                    || !e.Model.TryGetSymbol(utilization.Site, out IMethodSymbol symbol))
                {
                    continue;
                }

                // Both messages name the lazy method from the annotation site and point at the
                // last use and that site.
                if (TryGetMessageComponentsForInterproc(e, virtualValue, out string constructionType, out string constructionName, out uint level))
                {
                    e.Results.AppendError(this, new List<SyntaxNode> { lastUsageLocalSymbol, utilization.Site },
                        string.Format(AnalyzerResources.V3220MessageInterprocedural, symbol.Name, constructionType),
                        string.Format(AnalyzerResources.V3220MessageVerboseInterprocedural, symbol.Name, constructionType, constructionName),
                        level, verboseMessageTemplate: AnalyzerResources.V3220MessageVerboseInterprocedural);
                }
                else
                {
                    e.Results.AppendError(this, new List<SyntaxNode> { lastUsageLocalSymbol, utilization.Site }, string.Format(AnalyzerResources.V3220Message, symbol.Name), level: Level);
                }
                // Marking the local keeps it from being reported or recorded again until the
                // collections are cleared.
                if (e.Model.TryGetSymbol(lastUsageLocalSymbol, out ILocalSymbol localSymbolFromIdentifier))
                {
                    _variablesThatHaveBeenTriggered.Add(localSymbolFromIdentifier);
                }
            }
        }

        /// <summary>
        /// Finds the node that produced the value: the originating node of the Value-origin
        /// annotation, otherwise the contract expression. Succeeds only when that yields an
        /// invocation that is not itself a lazy LINQ call and resolves to a method. Example: for
        /// `var q = Load(out n);` it returns "method", "Load" and level 3; for `var q =
        /// xs.Where(f);` it returns false and the plain message is used.
        /// </summary>
        private bool TryGetMessageComponentsForInterproc(AfterBlockVisitEventArgs e, IVirtualValue virtualValue, out string constructionType, out string constructionName, out uint level)
        {
            constructionType = string.Empty;
            constructionName = string.Empty;
            level = 1;
            var initializingNode = virtualValue.FindAnnotation(OriginType.Value)?.OriginatingNode ?? virtualValue.ContractExpression;
            if (initializingNode is null)
            {
                return false;
            }

            SyntaxNode invocation = null;
            // A declarator without an initializer gives a null invocation, which fails the check
            // below.
            if (initializingNode is VariableDeclaratorSyntax declarator)
            {
                invocation = declarator.Initializer?.Value;
            }
            else if (initializingNode is AssignmentExpressionSyntax assignment)
            {
                invocation = assignment.Right;
            }
            else if (initializingNode is InvocationExpressionSyntax)
            {
                invocation = initializingNode;
            }
            else
            {
                return false;
            }

            if (invocation is not InvocationExpressionSyntax methodCall)
            {
                return false;
            }

            if (SyntaxNodeUtils.IsLazyLinqCall(e.Model, methodCall))
            {
                return false;
            }

            if (!e.Model.TryGetSymbol(methodCall, out IMethodSymbol methodSymbol))
            {
                return false;
            }

            constructionType = "method";

            constructionName = methodSymbol.Name;

            // Any out or ref parameter raises the level from 1 to 3.
            if (methodSymbol.Parameters.Any(parametr => parametr.RefKind == RefKind.Out || parametr.RefKind == RefKind.Ref))
            {
                level = 3;
            }
            return true;
        }

        private void ProcessQueryExpression(object sender, AfterBlockVisitEventArgs e)
        {
            // The callback acts only when the visited node is a query expression.
            if (e.Node is not QueryExpressionSyntax queryExpressionSyntax)
            {
                return;
            }
            // Every local referenced anywhere in the query, including nested lambdas, loses its
            // records.
            RemoveUseIfNeedIdentifires(e.Model, e.Node);
        }

        private void ProcessCollectionExpression(object sender, AfterBlockVisitEventArgs e)
        {
            if (e.Node is not CollectionExpressionSyntax)
            {
                return;
            }
            // e.g. in `int[] arr = [.. q];` q is dropped from tracking.
            RemoveUseIfNeedIdentifires(e.Model, e.Node);
        }

        private void ProcessInitializerExpression(object sender, AfterBlockVisitEventArgs e)
        {
            if (e.Node is not InitializerExpressionSyntax initializerExpressionSyntax)
            {
                return;
            }
            // Locals used inside object, collection or array initializers are dropped the same
            // way.
            RemoveUseIfNeedIdentifires(e.Model, e.Node);
        }

        private void ProcessConditionalExpression(object sender, AfterBlockVisitEventArgs e)
        {
            if (e.Node is not ConditionalExpressionSyntax conditionalExpressionSyntax)
            {
                return;
            }
            // Locals in either branch or in the condition of `?:` are dropped.
            RemoveUseIfNeedIdentifires(e.Model, e.Node);
        }

        private void RemoveUseIfNeedIdentifires(SemanticModelAdapter model, SyntaxNode node)
        {
            foreach (var identifier in node.DescendantNodes().OfType<IdentifierNameSyntax>())
            {
                RemoveUseIfNeedForNode(model, identifier);
            }
        }

        /// <summary>
        /// Returns true only when the node is a tracked local and its records were removed.
        /// </summary>
        private bool RemoveUseIfNeedForNode(SemanticModelAdapter model, SyntaxNode node)
        {
            if (!model.TryGetSymbol(node, out ILocalSymbol symbol))
            {
                return false;
            }
            if (!_usedLocalVariable.ContainsKey(symbol))
            {
                return false;
            }

            _usedLocalVariable.Remove(symbol);

            return true;
        }

        /// <summary>
        /// Runs after each member and after the compilation unit, so no records or marks carry over
        /// to the next member or file.
        /// </summary>
        private void ClearCollections(object sender, AfterBlockVisitEventArgs e)
        {
            _usedLocalVariable.Clear();
            _variablesThatHaveBeenTriggered.Clear();
        }

        private void ProcessDeclarator(object sender, AfterBlockVisitEventArgs e)
        {
            if (e.Node is not VariableDeclaratorSyntax variableDeclarator)
            {
                return;
            }
            // Parentheses, casts and prefix unary operators around the initializer are skipped
            // before the value is analysed.
            var value = variableDeclarator?.Initializer?.Value?.SkipParenthesizeCastAndPrefixUnary();
            if (value is null)
            {
                return;
            }
            // Descends the when-not-null chain: for `a?.b?.Where(f)` it stops at the final
            // `.Where(f)` part.
            while (value is ConditionalAccessExpressionSyntax conditionalAccessExpression)
            {
                value = conditionalAccessExpression.WhenNotNull;
            }

            if (!e.Model.TryGetSymbol(variableDeclarator, out ILocalSymbol symbol))
            {
                return;
            }
            var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(e.Model, e.VisitInfo.ParentContainer, value,
            e.VisitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken, true);
            // The declarator itself is stored as the usage node, which is what ProcessErrorCase
            // reports when nothing later replaces it.
            _usedLocalVariable.AddOrUpdate(symbol, new List<(ReferenceVirtualValue virtualValue, SyntaxNode node)> { (virtualValue, variableDeclarator) }, (oldVal, newVal) =>
            {
                oldVal.AddRange(newVal);
            }
            );
        }

        /// <summary>
        /// Only applies when the right side, after skipping parentheses, casts and `as`, is a bare
        /// identifier. Each side that is a local, e.g. both in `b = (IEnumerable&lt;int&gt;)a;`, is
        /// marked; a field on the left leaves only the right local marked.
        /// </summary>
        private void AddAssignmentExclusion(SemanticModelAdapter model, SyntaxNode left, SyntaxNode right)
        {
            if (right.SkipParenthesizeCastAndAs() is not IdentifierNameSyntax rightNode)
            {
                return;
            }

            if (model.TryGetSymbol(rightNode, out ILocalSymbol rightSymbol))
            {
                _variablesThatHaveBeenTriggered.Add(rightSymbol);
            }

            if (model.TryGetSymbol(left, out ILocalSymbol leftSymbol))
            {
                _variablesThatHaveBeenTriggered.Add(leftSymbol);
            }
        }
    }
}
