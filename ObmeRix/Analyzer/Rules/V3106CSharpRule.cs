/*
 * Reports indexing that falls outside a list's or string's bounds, and call or property arguments
 * that the value analysis has annotated as out-of-bounds indices. Element access and
 * null-conditional element binding both go through ProcessArgumentList. It compares the integer
 * value range of a single index against the collection's count range and reports an underrun or
 * overrun with a certainty level and a read or write CWE id. Invocations, object creations and
 * property assignments go through ProcessInvocations, which looks for an OutOfBoundsIndex
 * annotation on each argument's integer value. IsRelateToExternalFlag suppresses for-loop index
 * reports that are guarded by a boolean declared before the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Numerics;
using System.Threading;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// The walker calls the matching Visit method once per node; the class holds no state besides
    /// Config, so calls do not depend on each other's order.
    /// </summary>
    public class V3106CSharpRule : ISingleErrorCodeRule,
                                   IVisitElementAccessExpressionRule,
                                   IVisitElementBindingExpressionRule,
                                   IVisitInvocationExpressionRule,
                                   IVisitObjectCreationExpressionRule,
                                   IVisitAssignmentExpressionRule
    {
        public const string errorCode = "V3106";
        private const uint defaultLevel = 1;
        /// <summary>
        /// GetCWEId returns the write id when the indexed element is the left side of an
        /// assignment, and the read id otherwise.
        /// </summary>
        private const uint CWEArrayRead = 125;
        private const uint CWEArrayWrite = 787;

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => defaultLevel;
        public ImmutableDictionary<string, bool> Config { get; set; }
        public uint CWEId => 0;

        public void VisitElementAccessExpression(SemanticModelAdapter model,
                                                 VisitInfo visitInfo,
                                                 ElementAccessExpressionSyntax node,
                                                 AnalysisResults results)
        {
            ProcessArgumentList(model,
                                node,
                                visitInfo.ParentContainer,
                                node.Expression,
                                node.ArgumentList,
                                results);
        }

        public void VisitElementBindingExpression(SemanticModelAdapter model,
                                                  VisitInfo visitInfo,
                                                  ElementBindingExpressionSyntax node,
                                                  AnalysisResults results)
        {
            // A binding such as a?[i] carries only the brackets, so the collection expression is
            // read from the enclosing conditional access; a binding with any other parent is
            // skipped.
            if (node.Parent is ConditionalAccessExpressionSyntax constructionNode)
            {
                ProcessArgumentList(model,
                                    node,
                                    visitInfo.ParentContainer,
                                    constructionNode.Expression,
                                    node.ArgumentList,
                                    results);
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model,
                                              VisitInfo visitInfo,
                                              InvocationExpressionSyntax node,
                                              AnalysisResults results)
        {
            ProcessInvocations(model, 
                               visitInfo, 
                               node, 
                               results, 
                               node.ArgumentList);
        }
        
        public void VisitObjectCreationExpression(SemanticModelAdapter model,
                                                  VisitInfo visitInfo,
                                                  ObjectCreationExpressionSyntax node,
                                                  AnalysisResults results)
        {
            ProcessInvocations(model,
                               visitInfo,
                               node,
                               results,
                               node.ArgumentList);
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model,
                                              VisitInfo visitInfo,
                                              AssignmentExpressionSyntax node,
                                              AnalysisResults results)
        {
            // Only assignments to properties are checked, since a setter can use the value as an
            // index; fields and locals are ignored. The right side is passed as the argument with
            // position 0, which selects the property wording of the message.
            if (model.GetSymbol(node.Left)?.Kind == SymbolKind.Property)
            {
                ProcessInvocations(
                    model, 
                    visitInfo, 
                    node.Left, 
                    results, 
                    node.Right, 
                    0);
            }
        }

        private void ProcessArgumentList(SemanticModelAdapter model,
                                         ExpressionSyntax node,
                                         VisitInfoContainer visitInfoContainer,
                                         ExpressionSyntax collection,
                                         BracketedArgumentListSyntax argumentList,
                                         AnalysisResults results)
        {
            // Indexers with several arguments are skipped, as is a node missing either its
            // collection or its brackets.
            if (collection == null ||
                argumentList == null ||
                argumentList.Arguments.Count != 1)
            {
                return;
            }

            var collectionType = TypeUtils.GetTypeSymbol(model.GetSymbol(collection));
            var isCollection = VirtualValuesCountHelper.IsIList(model, collectionType);
            var isString = VirtualValuesCountHelper.IsString(collectionType);
            // Only types that VirtualValuesCountHelper treats as IList or as string are checked;
            // any other indexed type returns here.
            if (!isCollection && !isString)
            {
                return;
            }

            var indexNode = argumentList.Arguments.First().Expression;
            // An index in a for loop guarded by an outer boolean is taken as deliberately handled
            // and is not reported.
            if (IsRelateToExternalFlag(node, indexNode, model))
            {
                return;
            }

            var collectionValue = VirtualValuesUtils.GetReferenceVirtualValue(model,
                                                                              visitInfoContainer,
                                                                              collection,
                                                                              true);

            var indexValue = VirtualValuesUtils.GetIntegerVirtualValue(model,
                                                                       visitInfoContainer,
                                                                       indexNode,
                                                                       default(CancellationToken),
                                                                       true);
            // With no known values, or an undefined value, no bound can be compared, so nothing is
            // reported.
            if (indexValue.Empty() || indexValue.Undefined())
            {
                return;
            }

            // Each bound counts only if IsInPreciseRange accepts it, not merely as a loose limit.
            // For overrun, an index range [0, 5] against a count whose maximum is 5 gives 5 >= 5
            // and so overruns; if the count maximum is 6, it does not.
            var underrun = indexValue.GetMinBound() < BigInteger.Zero && indexValue.IsInPreciseRange(indexValue.GetMinBound());
            var overrun = indexValue.GetMaxBound() >= collectionValue.Count.GetMaxBound() &&
                          indexValue.IsInPreciseRange(indexValue.GetMaxBound());
            if (!underrun && !overrun)
            {
                return;
            }

            // When both underrun and overrun hold, the underrun message is used.
            var message = underrun
                ? AnalyzerResources.V3106UnderrunMessage
                : AnalyzerResources.V3106OverrunMessage;
            var messageExtension = string.Empty;
            uint certainty = 1;
            // A constant index names the index and the collection, and certainty stays 1.
            // Otherwise certainty is 2 and the message quotes the offending bound, such as a
            // minimum of -1 for an underrun.
            if (indexValue.IsConstant)
            {
                messageExtension = string.Format(AnalyzerResources.V3106PreciseIndex,
                                                 indexNode.GetNormalizedText(),
                                                 collection.GetNormalizedText());
                certainty = 1;
            }
            else
            {
                messageExtension = string.Format(AnalyzerResources.V3106NonPreciseIndex,
                                                 indexNode.GetNormalizedText(),
                                                 underrun ? indexValue.GetMinBound().ToString() : indexValue.GetMaxBound().ToString());
                certainty = 2;
            }

            // A binary index such as i + 1 inside a for loop is lowered to certainty 3, whatever
            // the earlier branch set.
            if (indexNode is BinaryExpressionSyntax &&
                indexNode.UpToKind(SyntaxKind.ForStatement) != null)
            {
                certainty = 3;
            }

            // The position is the index expression, while the CWE id is derived from the whole
            // access node.
            results.AppendError(this,
                                indexNode,
                                message,
                                message + messageExtension,
                                certainty,
                                GetCWEId(node),
                                "");
        }

        private void ProcessInvocations(SemanticModelAdapter model,
                                        VisitInfo visitInfo,
                                        ExpressionSyntax invocation,
                                        AnalysisResults results,
                                        ArgumentListSyntax arguments)
        {
            // The null check catches only a missing argument list, as in an object creation
            // written with just an initializer; the Select itself is lazy.
            var argumentExpressions = arguments?.Arguments.Select(x => x.Expression);
            if (argumentExpressions == null)
            {
                return;
            }

            // Positions are 1-based, so the message ordinal reads "first", "second" and so on; 0
            // is kept for the property-assignment path.
            for (var i = 0; i < arguments.Arguments.Count; i++)
            {
                ProcessInvocations(model, 
                                   visitInfo,
                                   invocation,
                                   results,
                                   argumentExpressions.ElementAt(i),
                                   (ulong)i + 1);
            }
        }

        private void ProcessInvocations(SemanticModelAdapter model,
                                        VisitInfo visitInfo,
                                        ExpressionSyntax invocation,
                                        AnalysisResults results,
                                        ExpressionSyntax argument,
                                        ulong index)
        {
            // A finder is created per argument, scoped to the whole invocation and bounded by the
            // walker's timeout and global cancellation token.
            var virtualValuesFinder = VirtualValuesFinder.Create(
                    model, 
                    visitInfo.ParentContainer, 
                    invocation, 
                    visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
            // Only the first integer value among the argument's annotated values is examined; when
            // there is none, value is null and the method returns below.
            var value = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model,
                                                                          virtualValuesFinder.GetVirtualValuesContainer(invocation),
                                                                          invocation,
                                                                          argument,
                                                                          visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                                          .OfType<IntegerVirtualValue>()
                                          .FirstOrDefault();

            // The annotation marks where this argument's value was used as an out-of-bounds index;
            // its nodes, together with the argument, become the reported positions.
            var annotation = value?.FindAnnotation(UtilizationEventType.OutOfBoundsIndex,argument);
            if (annotation == null)
            {
                return;
            }

            var message = index == 0 
                ? string.Format(AnalyzerResources.V3106InterprocMessageProperty,
                    argument.GetNormalizedText())
                : string.Format(AnalyzerResources.V3106InterprocMessage,
                    EnvironmentUtils.GetOrdinal(index),
                    argument.GetNormalizedText());

            // Reports made through calls and properties always use certainty 2, the default CWE id
            // and no extended message.
            results.AppendError(this, 
                                AnalysisResults.GetPositionsOfNodes(argument, annotation), 
                                message,
                                "", 
                                2, 
                                default, 
                                "");
        }


        /// <summary>
        /// Returns true when the accessing node sits in a for loop and its index, or an enclosing
        /// if inside the loop, depends on a boolean parameter or local declared before the loop.
        /// For example, a[flag ? i : i + 1] with flag a bool parameter returns true.
        /// </summary>
        private static bool IsRelateToExternalFlag(ExpressionSyntax node, ExpressionSyntax argExpr,
            SemanticModelAdapter model)
        {
            var loop = node.UpToKind(SyntaxKind.ForStatement) as ForStatementSyntax;
            if (loop == null)
            {
                return false;
            }

            var usedExpressionHandledIfElement = new List<SyntaxNode>(2);
            // For a binary index, exactly one side must be a conditional expression; when both or
            // neither are, nothing is added here, though an enclosing if can still contribute a
            // candidate.
            if (argExpr is BinaryExpressionSyntax bin)
            {
                var cond1 = bin.Left.SkipParenthesize() as ConditionalExpressionSyntax;
                var cond2 = bin.Right.SkipParenthesize() as ConditionalExpressionSyntax;
                if ((cond1 != null && cond2 == null) ||
                    (cond1 == null && cond2 != null))
                    usedExpressionHandledIfElement.Add((cond1 ?? cond2)?.Condition);
            }
            else if (argExpr is ConditionalExpressionSyntax conditional)
            {
                usedExpressionHandledIfElement.Add(conditional.Condition);
            }
            else
            {
                // Indices that are neither binary nor conditional never count as guarded, even
                // inside an if.
                return false;
            }

            // The nearest if-statement above the enclosing statement adds its condition only if it
            // starts after the loop, which places it inside the loop. A leading ! is stripped, so
            // if (!flag) yields flag.
            var statement = node.UpTo<StatementSyntax>();
            var statementParent = statement?.Parent?.UpToKind(SyntaxKind.IfStatement);
            var breakingStatement = statementParent as IfStatementSyntax;
            if (breakingStatement != null && statementParent.SpanStart > loop.SpanStart)
            {
                var breakingExpr = breakingStatement.Condition;
                if (breakingExpr.IsKind(SyntaxKind.LogicalNotExpression))
                {
                    breakingExpr = (breakingExpr as PrefixUnaryExpressionSyntax).Operand;
                }

                usedExpressionHandledIfElement.Add(breakingExpr);
            }

            foreach (var candidate in usedExpressionHandledIfElement)
            {
                // The candidate can be null when a conditional-access chain yields no condition.
                if (candidate == null)
                {
                    continue;
                }

                var isLookForSimpleNode = candidate;
                // Only a plain name or a member access can match. For a member access, the lowest
                // node reached through the access is resolved to a symbol, while the type check
                // uses the whole candidate, which must be bool.
                if (candidate.IsKind(SyntaxKind.IdentifierName) || candidate.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                {
                    if (candidate is MemberAccessExpressionSyntax complicatedExpr)
                    {
                        isLookForSimpleNode = complicatedExpr.GetLowestDescendantByAccess(false);
                    }

                    var symbol = model.GetSymbol(isLookForSimpleNode);
                    var symbolType = model.GetTypeSymbol(candidate);
                    if (symbol != null && symbolType != null && symbolType.SpecialType == SpecialType.System_Boolean)
                    {
                        if (symbol is IParameterSymbol || symbol is ILocalSymbol)
                        {
                            // Requiring the declaration to start before the loop limits the match
                            // to flags set outside it; a local declared inside the loop does not
                            // qualify.
                            var symbolNode = symbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
                            if (symbolNode?.SpanStart < loop.SpanStart)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks up from the access to the first assignment, statement, type declaration, member
        /// access or element access. It reports a write only when that ancestor is an assignment
        /// whose left side is this node. For example, a[i] = 0 gives a write, while a[i].X = 0
        /// stops at the member access and gives a read.
        /// </summary>
        private static uint GetCWEId(SyntaxNode node)
        {
            System.Func<SyntaxNode, bool> searchTarget = analyzedNode =>
                analyzedNode is AssignmentExpressionSyntax ||
                analyzedNode is StatementSyntax ||
                analyzedNode is TypeDeclarationSyntax ||
                analyzedNode is MemberAccessExpressionSyntax ||
                analyzedNode is ElementAccessExpressionSyntax;

            var searchNode = node.Parent;
            while (searchNode != null && !searchTarget(searchNode))
            {
                searchNode = searchNode.Parent;
            }

            var assignNode = searchNode as AssignmentExpressionSyntax;

            return node == assignNode?.Left ? CWEArrayWrite : CWEArrayRead;
        }
    }
}
