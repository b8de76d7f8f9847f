/*
 * Reports a property setter whose last use of the implicit value parameter is as the target of a
 * simple assignment. The setter's value identifiers are collected and the last one in document
 * order is taken. CheckCurrentValueIden then walks up from it toward the setter. Any enclosing
 * invocation, any enclosing node that uses value more than once, and any if or conditional whose
 * condition mentions value all cancel the report.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3143CSharpRule : ISingleErrorCodeRule, IVisitPropertyDeclarationRule
    {
        private const string ValueWord = "value";

        public string ErrorCode { get; } = "V3143";
        public uint Level { get; } = 2;
        public uint CWEId { get; } = 0;
        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        public void VisitPropertyDeclaration(Core.SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
        {
            if (node.AccessorList == null)
            {
                return;
            }
            var setter = node.AccessorList.Accessors.FirstOrDefault(x => x.Kind() == SyntaxKind.SetAccessorDeclaration);
            if (setter == null)
            {
                return;
            }

            // Only identifiers that bind to the implicitly declared setter parameter are counted.
            // A local or member merely named value is not, and an identifier with no symbol is
            // excluded.
            var expressions = setter.DescendantNodes().Where(x => x is IdentifierNameSyntax iden && iden.Identifier.Text == ValueWord && model.GetSymbol(x)?.IsImplicitlyDeclared == true);

            if (!expressions.Any()) 
            {
                return;
            }
            // DescendantNodes yields document order, so this is the last textual use of value in
            // the setter.
            var lastValue = expressions.Last();
            if (CheckCurrentValueIden(lastValue, setter))
            {
                results.AppendError(this, lastValue, AnalyzerResources.V3143Message);
            }
        }

        private bool CheckCurrentValueIden(SyntaxNode value, SyntaxNode setter)
        {
            var parentToCheck = value;
            bool result = false;

            // The walk stops at the node directly under the accessor. The starting identifier
            // itself is not examined, only its ancestors.
            while (parentToCheck.Parent != setter)
            {
                parentToCheck = parentToCheck.Parent;

                // Block nodes are passed through without any of the checks.
                if (parentToCheck.Kind() != SyntaxKind.Block)
                {
                    if (parentToCheck is InvocationExpressionSyntax)
                    {
                        return false;
                    }
                    else if (parentToCheck.DescendantNodes().Count(x => x is IdentifierNameSyntax fold && fold.Identifier.Text == ValueWord) > 1) 
                    {
                        return false;
                    }
                    // An if or conditional whose condition mentions value makes the assignment
                    // depend on value, so no report is made.
                    if (parentToCheck.Kind() == SyntaxKind.IfStatement || parentToCheck.Kind() == SyntaxKind.ConditionalExpression)
                    {
                        ExpressionSyntax conditional;
                        if (parentToCheck is IfStatementSyntax ifs)
                        {
                            conditional = ifs.Condition;
                        }
                        else if (parentToCheck is ConditionalExpressionSyntax ternary)
                        {
                            conditional = ternary.Condition;
                        }
                        else
                        {
                            continue;
                        }
                        if (conditional.DescendantNodesAndSelf().Any(x => x is IdentifierNameSyntax iden && iden.Identifier.Text == ValueWord))
                        {
                            return false;
                        }
                    }
                    // Only a plain identifier on the left sets the flag. The walk still continues
                    // upward, so a later ancestor can still return false.
                    if (parentToCheck is AssignmentExpressionSyntax assignment)
                    {
                        if (assignment.Left is IdentifierNameSyntax fold)
                        {
                            if (fold.Identifier.Text == ValueWord)
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            // The result is true only if some ancestor was an assignment to value and none of the
            // cancelling cases were met on the way up.
            return result;
        }
    }
}
