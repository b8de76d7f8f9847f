/*
 * Reports a foreach loop whose declared variable type cannot be reached from the collection's
 * element type, either by subclassing or by a conversion operator. GetExpressionType finds the
 * element type. For a call named Where with one simple lambda, it merges the lambda parameter's
 * type with the type tested by is-checks in the lambda body. Otherwise it takes the single type
 * argument of the collection's named type. ProccessForeach then skips unknown, dynamic and var
 * cases before it compares the two types.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3087CSharpRule : ISingleErrorCodeRule, IVisitForEachStatementRule, IVisitForEachVariableStatementRule
    {
        public const string errorCode = "V3087";

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => 3;

        public uint CWEId => 0;

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            ProccessForeach(model, node, results);
        }

        private void ProccessForeach(SemanticModelAdapter model, ForEachStatementSyntax node, AnalysisResults results)
        {
            var typeExpression = GetExpressionType(model, node);
            // Without an element type, or when it is dynamic, there is nothing to compare, so no
            // report is made.
            if (typeExpression == null)
            {
                return;
            }
            else if (typeExpression.FullName() == "dynamic")
            {
                return;
            }

            // A ref foreach such as foreach (ref T x in span) wraps T in a RefTypeSyntax, which is
            // unwrapped so the comparison uses T itself.
            RefTypeSyntax refTypeSyntax = node.Type as RefTypeSyntax;

            var typeForeachSyntax = refTypeSyntax == null ? node.Type : refTypeSyntax.Type;

            IdentifierNameSyntax identifier = typeForeachSyntax as IdentifierNameSyntax;
            // Only a bare identifier can be the contextual var. With var, the variable takes the
            // element type, so no mismatch is possible.
            string identity = typeForeachSyntax is IdentifierNameSyntax ? identifier.Identifier.ValueText : null;
            if (identity == "var")
            {
                return;
            }

            var typeForeach = model.GetTypeSymbol(typeForeachSyntax);
            // When both types satisfy IsBaseType the loop is skipped. A null typeForeach is not
            // skipped here and goes on to the checks below.
            if (typeExpression.IsBaseType() && typeForeach != null && typeForeach.IsBaseType())
            {
                return;
            }
            
            // Example: items.Where(x => x is Dog) gives element type Dog. Then foreach (Cat c in
            // ...) is reported if Dog is not a subclass of Cat and no conversion operator links
            // them.
            if (!typeExpression.IsSubclassOf(model, typeForeach, false)
                && !typeExpression.IsConversionOperatorOf(model, typeForeach, TypeSymbolExtensions.ConversionOperatorOfOptions.All))
            {
                results.AppendError(
                    this,
                    node,
                    string.Format(AnalyzerResources.V3087Message),
                    string.Format(AnalyzerResources.V3087VerboseMessage, typeForeach, typeExpression)
                );
            }
        }

        public void VisitForEachVariableStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node, AnalysisResults results)
        {
        }

        private static ITypeSymbol GetTypeExpressionWithWhere(SyntaxNode bodyNode, SemanticModelAdapter model)
        {
            // Parentheses are stripped so that (x is T) is handled like x is T.
            bodyNode = bodyNode.SkipParenthesize();

            if (bodyNode.IsKind(SyntaxKind.IsExpression) || bodyNode.IsKind(SyntaxKind.IsPatternExpression))
            {
                // x is T parses as a BinaryExpressionSyntax with the type on the right. x is T t
                // is an IsPatternExpressionSyntax, and only a declaration pattern yields its type.
                var binaryExpression = bodyNode as BinaryExpressionSyntax;
                if (binaryExpression != null)
                {
                    return model.GetTypeSymbol(binaryExpression.Right);
                }
                else if (bodyNode is IsPatternExpressionSyntax pattern)
                {
                    return model.GetTypeSymbol((pattern.Pattern as DeclarationPatternSyntax)?.Type);
                }
            }
            else if (bodyNode is BinaryExpressionSyntax opExpressionSyntax)
            {
                // Both sides are evaluated before the operator is checked. For operators other
                // than && and ||, these results are dropped and null is returned.
                var typeLeft = GetTypeExpressionWithWhere(opExpressionSyntax.Left, model);
                var typeRight = GetTypeExpressionWithWhere(opExpressionSyntax.Right, model);
                if (bodyNode.IsKind(SyntaxKind.LogicalAndExpression))
                {
                    return MergeTypesAnd(model, typeLeft, typeRight);
                }
                else if (bodyNode.IsKind(SyntaxKind.LogicalOrExpression))
                {
                    // Either branch may hold, so only a type common to both is known. Equal types
                    // give that type, and related types give the base one, so x is Dog || x is
                    // Animal gives Animal. Unrelated types or a missing side give null.
                    if (typeLeft != null && typeRight != null)
                    {
                        if (typeLeft.EqualsSymbol(typeRight))
                        {
                            return GetTypeExpressionWithWhere(opExpressionSyntax.Left, model);
                        }
                        else if (typeLeft.IsSubclassOf(model, typeRight, false))
                        {
                            return typeRight;
                        }
                        else if (typeRight.IsSubclassOf(model, typeLeft, false))
                        {
                            return typeLeft;
                        }
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Both conditions hold, so the more derived type wins: Animal and Dog give Dog. A null
        /// side leaves the other. Unrelated types, or two nulls, give null.
        /// </summary>
        private static ITypeSymbol MergeTypesAnd(SemanticModelAdapter model, ITypeSymbol typeLeft, ITypeSymbol typeRight)
        {
            if (typeLeft != null && typeLeft.EqualsSymbol(typeRight))
            {
                return typeLeft;
            }

            if (typeLeft != null)
            {
                if (typeRight == null)
                {
                    return typeLeft;
                }
                else if (typeLeft.IsSubclassOf(model, typeRight, false))
                {
                    return typeLeft;
                }
                else if (typeRight.IsSubclassOf(model, typeLeft, false))
                {
                    return typeRight;
                }

                return null;
            }
            else if (typeRight != null)
            {
                return typeRight;
            }

            return null;
        }

        private static ITypeSymbol GetTypeExpressionWithWhereForBlock(SyntaxNode expression, SemanticModelAdapter model)
        {
            // Handles a block body that holds only a return statement, such as x => { return x is
            // Dog; }. Any other block gives null.
            if (expression.IsKind(SyntaxKind.Block))
            {
                List<SyntaxNode> nodes = expression.ChildNodes().ToList();

                if (nodes.Count == 1)
                {
                    if (nodes.First() is ReturnStatementSyntax returnStatement)
                    {
                        return GetTypeExpressionWithWhere(returnStatement.Expression, model);
                    }
                }
            }

            return null;
        }

        private static ITypeSymbol GetExpressionType(SemanticModelAdapter model, CommonForEachStatementSyntax node)
        {

            var expression = node.Expression as InvocationExpressionSyntax;
            if (expression != null && expression.GetTokenName()?.ValueText == "Where")
            {
                if (expression.ArgumentList.Arguments.Count == 1)
                {
                    if (expression.ArgumentList.Arguments.First().Expression is SimpleLambdaExpressionSyntax lambda)
                    {
                        // The block form is tried only when the expression form gives null. With x
                        // typed Animal and body x is Dog, the merge gives Dog. With no is-check,
                        // the parameter type is used alone.
                        var typeLeft = GetTypeExpressionWithWhere(lambda.Body, model) ?? GetTypeExpressionWithWhereForBlock(lambda.Body, model);
                        var typeRight = model.GetTypeSymbol(lambda.Parameter);
                        // A matched Where lambda always returns here, so the type-argument
                        // fallback below is never reached for it, even when the merge gives null.
                        return MergeTypesAnd(model, typeRight, typeLeft);
                    }
                }
            }

            // Fallback: List<Dog> gives Dog. A type with zero or several type arguments, or one
            // that is not an INamedTypeSymbol, gives null, and the loop is skipped.
            var typeTypeExpression = model.GetTypeSymbol(node.Expression) as INamedTypeSymbol;
            if (typeTypeExpression == null || typeTypeExpression.TypeArguments.Length != 1)
            {
                return null;
            }

            return typeTypeExpression.TypeArguments.First();
        }
    }
}
