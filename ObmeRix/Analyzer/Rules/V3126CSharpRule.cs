/*
 * Reports classes that list IEquatable of their own type and declare a matching Equals method, yet
 * have no override named Equals or GetHashCode. VisitClassDeclaration passes each class to
 * ApplyRuleV3126, which filters on the type symbol. It then asks GetBestDeclarationToAppendError
 * which one of the type's declarations should carry the report, so partial declarations of one
 * type do not each report it. IsMatchEquals decides which Equals methods count, and IsException3
 * rules out bodies whose single return takes certain shapes built around an is expression.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;
using System.Linq;
using System;

namespace BelraVex.ObmeRix.Analyzer.Rules
{

    /// <summary>
    /// C# analyzer rule V3126.
    /// </summary>
    public class V3126CSharpRule : ISingleErrorCodeRule, IVisitClassDeclarationRule
    {
        public const string errorCode = "V3126";
        /// <summary>
        /// These names are compared as plain text, so any interface or method with the same simple
        /// name matches, whatever its namespace.
        /// </summary>
        private const string IEquatableName = "IEquatable";
        private const string GetHashCodeName = "GetHashCode";
        private const string EqualsName = "Equals";
        private const string ReferenceEqualsName = "ReferenceEquals";

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => V3126CSharpRule.errorCode;
        public uint CWEId => 0;
        /// <summary>
        /// Severity passed to AppendError; only this class can change it.
        /// </summary>
        public uint Level { get; private set; } = 2;

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            this.ApplyRuleV3126(model, visitInfo, node, results);
        }

        private void ApplyRuleV3126(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            // Three early exits follow. The class must directly list IEquatable with itself as a
            // type argument (Interfaces does not include inherited ones). Any override named
            // Equals or GetHashCode declared in this type silences the rule, but one inherited
            // from a base class does not.
            var classTypeSymbol = model.GetSymbol(node) as ITypeSymbol;
            if (classTypeSymbol == null 
                || !classTypeSymbol.Interfaces.Any(item => item.Name == IEquatableName && item.TypeArguments.Any(type => type.EqualsSymbol(classTypeSymbol)))
                || classTypeSymbol.GetMembers().OfType<IMethodSymbol>().Any(item => item.IsOverride && (item.Name == GetHashCodeName || item.Name == EqualsName)))
                return;

            var bestDeclarationToAppendError = GetBestDeclarationToAppendError(model, classTypeSymbol);

            // Reference comparison with the chosen declaration: every partial declaration of the
            // type is visited, and only the one picked reports.
            if (bestDeclarationToAppendError == node)
            {
                results.AppendError(
                    this,
                    new List<int>() { node.Identifier.GetLineNumber() },
                    AnalyzerResources.V3126Message,
                    string.Format(AnalyzerResources.V3126VerboseMessage, node.Identifier.Text),
                    Level);
            }
        }

        private ClassDeclarationSyntax GetBestDeclarationToAppendError(SemanticModelAdapter model, ITypeSymbol classTypeSymbol)
        {
            // Collects declarations whose base list names IEquatable, in DeclaringSyntaxReferences
            // order.
            var classDeclarationes = new List<ClassDeclarationSyntax>();

            // Set by any declaration with a matching Equals, even one without a base list or
            // without IEquatable.
            var isAlreadyCompare = false;
            foreach (var syntaxReference in classTypeSymbol.DeclaringSyntaxReferences)
            {
                var classTypeDeclaration = syntaxReference.GetSyntax() as ClassDeclarationSyntax;
                if (classTypeDeclaration == null)
                    continue;

                var isContainsEquals = false;

                if (classTypeDeclaration.Members.OfType<MethodDeclarationSyntax>().Any(method => IsMatchEquals(model, method, classTypeSymbol)))
                {
                    isContainsEquals = true;
                    isAlreadyCompare = true;
                }

                // The IEquatable check here is by syntax only, so a partial declaration that does
                // not repeat IEquatable in its own base list is never chosen.
                if (classTypeDeclaration.BaseList == null)
                    continue;

                var isIEquatable = classTypeDeclaration.BaseList.Types
                    .Any(type => type.Type.GetTokenName() is SyntaxToken name && name.Text == IEquatableName);
                if (!isIEquatable)
                    continue;

                classDeclarationes.Add(classTypeDeclaration);
                // A declaration holding both IEquatable and the matching Equals wins at once over
                // earlier candidates.
                if (isContainsEquals)
                    return classTypeDeclaration;
            }

            // No qualifying Equals in any declaration means no error at all.
            if (!isAlreadyCompare)
                return null;

            if (!classDeclarationes.Any())
                return null;

            // Otherwise the first declaration listing IEquatable is chosen, even though its Equals
            // lives in another partial.
            return classDeclarationes[0];
        }

        private bool IsMatchEquals(SemanticModelAdapter model, MethodDeclarationSyntax method, ITypeSymbol classTypeSymbol)
        {

            var methodSymbol = model.GetSymbol(method);
            // The single parameter must have exactly the class type, so an Equals(object) overload
            // does not count here.
            if (methodSymbol == null 
                || methodSymbol.Name != EqualsName 
                || methodSymbol.IsAbstract
                || method.ParameterList.Parameters.Count != 1 
                || !model.GetTypeSymbol(method.ParameterList.Parameters[0]).EqualsSymbol(classTypeSymbol))
                return false;
            
            // A method whose body matches one of the shapes below is treated as if no matching
            // Equals existed.
            if (IsException3(model, method.Body, classTypeSymbol))
                return false;

            return true;
        }

        private bool IsException3(SemanticModelAdapter model, SyntaxNode body, ITypeSymbol classTypeSymbol)
        {
            // Expression-bodied methods have no Body, so they are never excluded.
            if (body == null)
                return false;

            // DescendantNodes also reaches returns inside lambdas or local functions, so any such
            // return makes the count differ from one.
            var returns = body.DescendantNodes().OfType<ReturnStatementSyntax>().ToList();
            if (returns.Count != 1)
                return false;

            var expression = returns[0].Expression.SkipParenthesize();

            // First shape: an && whose one side is an is expression and whose other side has the
            // class type.
            if (expression.Kind() == SyntaxKind.LogicalAndExpression)
            {
                var binaryEpression = expression as BinaryExpressionSyntax;
                if (binaryEpression == null)
                    return false;

                var left = binaryEpression.Left.SkipParenthesize();
                var right = binaryEpression.Right.SkipParenthesize();
                if ((left.Kind() == SyntaxKind.IsExpression && model.GetTypeSymbol(right).EqualsSymbol(classTypeSymbol))
                    || (right.Kind() == SyntaxKind.IsExpression && model.GetTypeSymbol(left).EqualsSymbol(classTypeSymbol)))
                {
                    return true;
                }
            }

            if (expression.Kind() == SyntaxKind.InvocationExpression)
            {
                var invocationExpression = expression as InvocationExpressionSyntax;
                if (invocationExpression == null)
                    return false;

                var isReferenceEqualsFlag = false;
                if (invocationExpression.Expression.Kind() == SyntaxKind.SimpleMemberAccessExpression)
                {
                    var memberAccessExpression = invocationExpression.Expression as MemberAccessExpressionSyntax;
                    if (memberAccessExpression == null)
                        return false;
                    // The receiver text is lowercased, so object and Object pass, while a longer
                    // qualifier such as System.Object makes the method return false.
                    if (memberAccessExpression.Expression.GetNormalizedText().ToLower() != "object" || memberAccessExpression.Name.Identifier.Text != ReferenceEqualsName)
                        return false;
                    isReferenceEqualsFlag = true;
                }

                // Also accepts an unqualified ReferenceEquals call.
                if (invocationExpression.Expression.GetNormalizedText() == ReferenceEqualsName)
                {
                    isReferenceEqualsFlag = true;
                }

                if (isReferenceEqualsFlag)
                {
                    // Second shape: ReferenceEquals with two arguments, one an is expression and
                    // the other of the class type.
                    if (invocationExpression.ArgumentList.Arguments.Count != 2)
                        return false;

                    var left = invocationExpression.ArgumentList.Arguments[0].Expression.SkipParenthesize();
                    var right = invocationExpression.ArgumentList.Arguments[1].Expression.SkipParenthesize();
                    if ((left.Kind() == SyntaxKind.IsExpression && model.GetTypeSymbol(right).EqualsSymbol(classTypeSymbol))
                        || (right.Kind() == SyntaxKind.IsExpression && model.GetTypeSymbol(left).EqualsSymbol(classTypeSymbol)))
                    {
                        return true;
                    }
                }
            }
            // Any other return shape, including other invocations, leaves the Equals counted.
            return false;
        }

    }
}
