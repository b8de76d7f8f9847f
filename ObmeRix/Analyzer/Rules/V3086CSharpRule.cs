/*
 * Finds pairs of variables or fields that are given value-equal initial values or assignments
 * close together in one scope, where only value types or strings are involved. Each visitor
 * gathers assignment expressions and variable declarators: method-like visitors take every
 * descendant of the body, and class and struct visitors take only their own field declarators.
 * CommonProcessing passes the gathered nodes to ApplyRuleV3086, which pairs each later node with
 * an earlier one whose initializer compares equal. AnalyzerComposition then checks that nothing
 * the shared initializer reads could have changed between the two. Each surviving pair becomes one
 * error naming both targets, at level 3 or 2.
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
    /// <summary>
    /// Implements one visitor interface per syntax kind it inspects, so the walker calls it for
    /// type declarations, every method-like member, lambdas, anonymous methods and accessors.
    /// </summary>
    public class V3086CSharpRule : ISingleErrorCodeRule,
                                    IVisitClassDeclarationRule,
                                    IVisitStructDeclarationRule,
                                    IVisitMethodDeclarationRule,
                                    IVisitConstructorDeclarationRule,
                                    IVisitDestructorDeclarationRule,
                                    IVisitOperatorDeclarationRule,
                                    IVisitConversionOperatorDeclarationRule,
                                    IVisitParenthesizedLambdaExpressionRule,
                                    IVisitSimpleLambdaExpressionRule,
                                    IVisitAnonymousMethodExpressionRule,
                                    IVisitAccessorDeclarationRule
    {
        public const string errorCode = "V3086";
        
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        /// <summary>
        /// Default level of the rule; each reported finding passes its own level of 2 or 3 to
        /// AppendError.
        /// </summary>
        public uint Level => 2;

        public uint CWEId => 0;

        /// <summary>
        /// Every method-like visitor below forwards to CommonProcessingForMethod, so these node
        /// kinds are treated the same way and differ only in the node whose descendants are
        /// scanned.
        /// </summary>
        public void VisitMethodDeclaration(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
                                           MethodDeclarationSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitConstructorDeclaration(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
                                                ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitDestructorDeclaration(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
                                               DestructorDeclarationSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitOperatorDeclaration(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
                                             OperatorDeclarationSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitConversionOperatorDeclaration(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
                                                        ConversionOperatorDeclarationSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        /// <summary>
        /// Lambdas are also scanned as part of any enclosing method, but IsOneSpace stops a pair
        /// from crossing an anonymous function boundary, so only this visit pairs nodes inside the
        /// lambda with each other.
        /// </summary>
        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo,
                                                       ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitSimpleLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo,
                                                SimpleLambdaExpressionSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitAnonymousMethodExpression(SemanticModelAdapter model, VisitInfo visitInfo,
                                                   AnonymousMethodExpressionSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitAccessorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
                                             AccessorDeclarationSyntax node, AnalysisResults results)
        {
            CommonProcessingForMethod(model, node, results);
        }

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
                                          ClassDeclarationSyntax node, AnalysisResults results)
        {
            // Only direct field declarations of this type are scanned, so fields of nested types
            // are left to their own visit, and field initializers are the only source here because
            // no assignment expressions are collected.
            var assignmentExpressionColl = node.ChildNodes()
                                               .OfType<FieldDeclarationSyntax>()
                                               .SelectMany(fd => fd.DescendantNodes().Where(dn => dn is VariableDeclaratorSyntax));
            CommonProcessing(model, results, assignmentExpressionColl);
        }

        public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
                                           StructDeclarationSyntax node, AnalysisResults results)
        {
            var assignmentExpressionColl = node.ChildNodes()
                                               .OfType<FieldDeclarationSyntax>()
                                               .SelectMany(fd => fd.DescendantNodes().Where(dn => dn is VariableDeclaratorSyntax));
            CommonProcessing(model, results, assignmentExpressionColl);
        }

        private void CommonProcessingForMethod(SemanticModelAdapter model, SyntaxNode node, AnalysisResults results)
        {
            // Descendants include nodes inside nested lambdas and local blocks, so scoping is left
            // to IsOneSpace rather than handled during collection.
            var assignmentExpressionColl = node.DescendantNodes().Where(dn => dn is AssignmentExpressionSyntax || dn is VariableDeclaratorSyntax);
            CommonProcessing(model, results, assignmentExpressionColl);
        }

        private void CommonProcessing(SemanticModelAdapter model, AnalysisResults results, IEnumerable<SyntaxNode> assignmentExpressionColl)
        {
            // Caps the work of the quadratic pairing below, because large bodies are skipped
            // entirely instead of being partly analyzed.
            const int maxNumberVariables = 100;
            var nodeCount = 0;
            foreach (var a in assignmentExpressionColl)
            {
                // The post-increment compares the count before adding one, so a collection of 101
                // nodes still passes (the last check is 100 > 100) and the method returns only
                // once a 102nd node is reached.
                if (nodeCount++ > maxNumberVariables)
                {
                    return;
                }
            }

            // Materialized into a list because ApplyRuleV3086 removes entries while iterating, and
            // the lazy sequence would otherwise be re-evaluated from the syntax tree.
            var assignmentExpression = assignmentExpressionColl.ToList();
            var ops = ApplyRuleV3086(model, assignmentExpression);

            // A declarator target is shown by its identifier, and any other assignment target by
            // its normalized source text, for example a member access on this.
            Func<SyntaxNode, string> getVariableName = (currentNode) =>
            {
                var variableDeclarator = currentNode as VariableDeclaratorSyntax;
                if (variableDeclarator != null)
                {
                    return variableDeclarator.Identifier.ValueText;
                }

                return currentNode.GetNormalizedText();
            };

            foreach (var value in ops)
            {
                // Item3 is the initializer of the later node; an invocation there chooses the
                // wording about a repeated call rather than a repeated expression.
                var kindOfEvaluation = value.Item3 is InvocationExpressionSyntax
                    ? "call to the same function"
                    : "evaluation of the same expression";

                // The later target's line is listed first, then the earlier one's; Item4 comes
                // from AnalyzerComposition and raises the finding to level 3.
                results.AppendError(this,
                                    new List<int>()
                                    {
                                        value.Item2.GetLineNumber(),
                                        value.Item1.GetLineNumber()
                                    },
                                    string.Format(AnalyzerResources.V3086Message,
                                                  getVariableName(value.Item1),
                                                  getVariableName(value.Item2),
                                                  kindOfEvaluation
                                                 ),
                                    string.Format(AnalyzerResources.V3086VerboseMessage,
                                                  getVariableName(value.Item1),
                                                  getVariableName(value.Item2),
                                                  kindOfEvaluation,
                                                  value.Item3),
                                    value.Item4 ? 3u : 2u);
            }
        }

        private List<Tuple<SyntaxNode, SyntaxNode, SyntaxNode, bool>>
        ApplyRuleV3086(SemanticModelAdapter model, List<SyntaxNode> assignmentExpression)
        {
            var resultList = new List<Tuple<SyntaxNode, SyntaxNode, SyntaxNode, bool>>();
            // Walks from the last node backward and compares it only with the nodes before it, so
            // each pair is seen once with compItem earlier than item.
            for (var i = assignmentExpression.Count - 1; i >= 0; --i)
            {
                var item = assignmentExpression[i];
                // For a declarator GetLeft returns the declarator itself, which the semantic model
                // is then asked to type and compare as a variable.
                var left = GetLeft(item);
                var leftNodeType = model.GetTypeSymbol(left);
                if (leftNodeType == null)
                {
                    continue;
                }

                // Reference-typed targets are ignored unless they are strings.
                if (leftNodeType.IsReferenceType && leftNodeType.FullName() != typeof(string).FullName)
                {
                    continue;
                }

                var assignmentInitializer = GetInitializer(item);
                if (assignmentInitializer == null)
                {
                    continue;
                }

                // An initializer with any ref or out argument, at any depth, is skipped because
                // the call can write through that argument and the two evaluations need not be
                // equivalent.
                var notAnyOutNode = assignmentInitializer.DescendantNodesAndSelf().OfType<ArgumentSyntax>()
                    .All(a => !a.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword)
                        && !a.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword));
                if (!notAnyOutNode)
                {
                    continue;
                }

                // These nodes are used only to measure distance and adjacency in IsOneSpace and
                // CheckMethod.
                var firstItemNode = item.GetPreviousItemNode();
                var secondItemNode = item.GetItemNode();

                for (var j = 0; j < i; ++j)
                {
                    var compItem = assignmentExpression[j];
                    var firstCompItemNode = compItem.GetItemNode();
                    if (!IsOneSpace(firstCompItemNode, secondItemNode, compItem, item))
                    {
                        continue;
                    }

                    var compItemLeft = GetLeft(compItem);
                    // Two assignments to the same variable are not a pair for this rule, so an
                    // earlier candidate writing the same target is passed over.
                    if (model.AreNodesTheSameVariable(compItemLeft, left, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    {
                        continue;
                    }

                    var compItemLeftType = model.GetTypeSymbol(compItemLeft);
                    if (compItemLeftType == null)
                    {
                        continue;
                    }

                    if (compItemLeftType.IsReferenceType && leftNodeType.FullName() != typeof(string).FullName)
                    {
                        continue;
                    }

                    // Both targets must have the same type symbol; an int target is never paired
                    // with a long one even if the initializers match.
                    if (!compItemLeftType.EqualsSymbol(leftNodeType))
                    {
                        continue;
                    }

                    var firstInitializer = GetInitializer(compItem);
                    if (firstInitializer == null)
                    {
                        continue;
                    }

                    var someOutOrRef = !firstInitializer.DescendantNodesAndSelf().OfType<ArgumentSyntax>()
                        .All(a => !a.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword)
                            && !a.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword));
                    if (someOutOrRef)
                    {
                        continue;
                    }

                    // The pair is kept only if the two initializers compare equal by value, after
                    // casts and parentheses have been stripped by GetInitializer.
                    if (!model.CompareExpressions(firstInitializer, assignmentInitializer,
                                                  SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    {
                        continue;
                    }

                    // Removes every node whose initializer equals this one, including compItem and
                    // item themselves, so a count of 1 means exactly two matches. Example: list
                    // [A, B, C] with C matching A leaves [B], i drops from 2 to 1, and the loop's
                    // decrement then moves on to B.
                    var countOfRemoved = assignmentExpression.RemoveAll(ae => model.CompareExpressions(GetInitializer(ae), firstInitializer, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)) - 1;
                    i -= countOfRemoved;

                    // With three or more equal initializers all are removed and none is reported,
                    // and the removal also stands when AnalyzerComposition rejects the pair.
                    if (countOfRemoved == 1
                        && AnalyzerComposition(model, firstCompItemNode, firstItemNode,
                                               compItemLeft, left,
                                               firstInitializer, assignmentInitializer,
                                               out var isLowLevel))
                    {
                        resultList.Add(Tuple.Create(compItemLeft,
                                           left,
                                           (SyntaxNode)assignmentInitializer,
                                           isLowLevel));
                    }
                    // Only the first matching earlier node is considered for each later node,
                    // whether or not it was reported.
                    break;
                }
            }
            return resultList;
        }

        /// <summary>
        /// Decides whether two nodes are near enough and share a scope. Nodes with different
        /// parents must be at most 10 lines apart by their item nodes, so a gap of 11 lines fails.
        /// </summary>
        private bool IsOneSpace(SyntaxNode firstItemNode, SyntaxNode secondItemNode, SyntaxNode firstNode, SyntaxNode secondNode)
        {
            if (firstItemNode == null || secondItemNode == null)
            {
                return false;
            }
            if (firstItemNode.Parent != secondItemNode.Parent)
            {
                if (secondItemNode.GetLineNumber() - firstItemNode.GetLineNumber() > 10)
                {
                    return false;
                }
            }

            // The earlier node's scope is its nearest enclosing block, anonymous function or type
            // declaration; Ancestors(true) also includes the node itself.
            var firstScope = firstNode.Ancestors(true).FirstOrDefault(a => a is BlockSyntax
                                                             || a is AnonymousFunctionExpressionSyntax
                                                             || a is TypeDeclarationSyntax);

            // Walks up from the later node: reaching that scope means both sit inside it, while
            // reaching an anonymous function first means the later node is inside a lambda that
            // the earlier node is not.
            foreach (var a in secondNode.Ancestors(true))
            {
                if (a == firstScope)
                {
                    return true;
                }
                if (a is AnonymousFunctionExpressionSyntax)
                {
                    return false;
                }

            }
            return false;
        }

        /// <summary>
        /// Returns the assigned value with the Cast, CastAs and Parenthesize wrappers removed, or
        /// null for a declarator without an initializer or for any other node kind.
        /// </summary>
        private ExpressionSyntax GetInitializer(SyntaxNode expression)
        {
            if (expression is AssignmentExpressionSyntax assignmentItem)
            {
                return assignmentItem.Right.RetrieveExpression(WrappingExpressions.Cast | WrappingExpressions.CastAs | WrappingExpressions.Parenthesize);
            }
            else if (expression is VariableDeclaratorSyntax variableDeclarator)
            {
                var initializerNode = variableDeclarator.Initializer;
                return initializerNode?.Value.RetrieveExpression(WrappingExpressions.Cast | WrappingExpressions.CastAs | WrappingExpressions.Parenthesize);
            }

            return null;
        }

        /// <summary>
        /// Any node that is neither an assignment nor a declarator yields null, which makes
        /// GetTypeSymbol return null in the caller as the skip checks there expect.
        /// </summary>
        private SyntaxNode GetLeft(SyntaxNode expression)
        {
            if (expression is AssignmentExpressionSyntax assignmentExpression)
            {
                return assignmentExpression.Left;
            }
            else
            {
                return expression as VariableDeclaratorSyntax;
            }
        }

        /// <summary>
        /// Decides whether the equal initializers can be reported and sets isLowLevel, which the
        /// caller turns into level 3.
        /// </summary>
        private bool AnalyzerComposition(SemanticModelAdapter model,
                                         SyntaxNode firstItemNode, SyntaxNode previousSecondItemNode,
                                         SyntaxNode firstLeft, SyntaxNode secondLeft,
                                         ExpressionSyntax firstInitializer, ExpressionSyntax secondInitializer,
                                         out bool isLowLevel)
        {
            isLowLevel = false;
            var firstMemberNodes = model.GetMemberNodes(firstInitializer, SyntaxNodeUtils.FindMemberOptions.AlwaysParseArguments, null);
            var secondMemberNodes = model.GetMemberNodes(secondInitializer, SyntaxNodeUtils.FindMemberOptions.AlwaysParseArguments, null);

            // Rejects the pair when either initializer reads the other's target. Example: in a = b
            // + 1; b = b + 1 the first initializer reads b, the second target, so the two values
            // need not be the same.
            var someAssignmentField = firstMemberNodes.Any(fm => CheckAssignmentField(model, secondLeft, fm))
                || secondMemberNodes.Any(sm => CheckAssignmentField(model, firstLeft, sm));

            if (someAssignmentField)
            {
                return false;
            }

            // Keeps only the first member node for each variable; a node is dropped if any node
            // before it in the array refers to the same variable.
            firstMemberNodes = firstMemberNodes.RemoveAll(f1 => firstMemberNodes.TakeWhile(f2 => f1 != f2).Any(f2 => model.AreNodesTheSameVariable(f1, f2, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)));
            secondMemberNodes = secondMemberNodes.RemoveAll(f1 => secondMemberNodes.TakeWhile(f2 => f1 != f2).Any(f2 => model.AreNodesTheSameVariable(f1, f2, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)));

            var hereIsFunction = false;
            var hereIsStaticFunction = false;

            for (var i = 0; i < firstMemberNodes.Length; i++)
            {
                for (var j = 0; j < secondMemberNodes.Length; j++)
                {
                    // Checks apply only to members that appear in both initializers, matched as
                    // the same variable.
                    if (model.AreNodesTheSameVariable(firstMemberNodes[i], secondMemberNodes[j], SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    {
                        // Every elementary expression of the member must pass. Calls mark that a
                        // function is involved and whether any is static, and properties must be
                        // trivial.
                        if (!firstMemberNodes[i].GetAllExpressions(WrappingExpressions.Parenthesize, AllExpressionsOptions.ReturnFirstElement | AllExpressionsOptions.GetElementaryNode).All(m =>
                        {
                            if (m is InvocationExpressionSyntax invoc)
                            {
                                hereIsFunction = true;
                                hereIsStaticFunction |= model.GetSymbol(invoc)?.IsStatic ?? false;
                                var returnType = invoc.GetReturnType(model);
                                // The && operators bind tighter than ||, so a call fails when it
                                // returns a non-string reference type or when CheckMethod rejects
                                // it, independently of each other.
                                if (returnType != null &&
                                    returnType.IsReferenceType &&
                                    returnType.FullName() != typeof(string).FullName || !CheckMethod(model, firstItemNode, previousSecondItemNode, invoc))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (model.TryGetSymbol<IPropertySymbol>(m, out var propertyNode)
                                    && TypeUtils.IsTrivialProperty(model, propertyNode, false) == false)
                                {
                                    return false;
                                }
                            }
                            return true;
                        }))
                        {
                            return false;
                        }
                        // For a call, the invoked expression itself must also give a true result
                        // from AnalyzeUsageBetween with the WriteValue option, and the cast
                        // assumes the matching second member is a call too.
                        if (firstMemberNodes[i] is InvocationExpressionSyntax invocationExpressionSyntax
                            && model.AnalyzeUsageBetween(invocationExpressionSyntax.Expression, ((InvocationExpressionSyntax)secondMemberNodes[j]).Expression, SyntaxNodeUtils.UsageAnalysisOptions.WriteValue, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) != true)
                        {
                            return false;
                        }
                        // A false or null result from the usage check between the two occurrences
                        // rejects the whole pair.
                        if (model.AnalyzeUsageBetween(firstMemberNodes[i], secondMemberNodes[j], SyntaxNodeUtils.UsageAnalysisOptions.WriteValue, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) != true)
                        {
                            return false;
                        }
                    }
                }
            }

            // Pairs involving a call are always reported, and at level 3 only if one of the calls
            // resolves to a static symbol.
            if (hereIsFunction)
            {
                isLowLevel = hereIsStaticFunction;
                return true;
            }

            // Without calls the pair is reported only when the first initializer has at least six
            // binary expressions, and then always at level 3. For example, a + b + c + d + e + f +
            // g has six and is reported, while x * y + z has two and is not.
            return isLowLevel = firstInitializer.DescendantNodesAndSelf().Count(dn => dn is BinaryExpressionSyntax) >= 6;
        }

        /// <summary>
        /// True when any elementary expression of the given initializer is the same variable as the
        /// given target.
        /// </summary>
        private bool CheckAssignmentField(SemanticModelAdapter model, SyntaxNode field, ExpressionSyntax expression)
        {
            return expression.GetAllExpressions(WrappingExpressions.Parenthesize, AllExpressionsOptions.ReturnFirstElement | AllExpressionsOptions.GetElementaryNode)
                .Any(e => model.AreNodesTheSameVariable(field, e, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways));
        }

        /// <summary>
        /// When the earlier item's node is the node returned as the later item's previous one, the
        /// call must be an immutable-state method; otherwise it must be reentrant. In both cases it
        /// must not be a method that returns a new value.
        /// </summary>
        private static bool CheckMethod(SemanticModelAdapter model, SyntaxNode firstItemNode, SyntaxNode previousSecondItemNode, InvocationExpressionSyntax invocationExpression)
        {
            if (firstItemNode != null && firstItemNode == previousSecondItemNode)
            {
                return model.IsImmutableStateMethod(invocationExpression) == true
                    && model.IsReturnsNewValueMethod(invocationExpression) != true;
            }

            return model.IsReentrantMethod(invocationExpression) == true
                && model.IsReturnsNewValueMethod(invocationExpression) != true;
        }
    }
}
