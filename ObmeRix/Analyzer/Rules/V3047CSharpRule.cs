/*
 * Reports dependency-property registrations whose owner-type argument does not name the class that
 * declares the registering field. Only classes accepted by the base-class check with
 * "DependencyObject" are visited. Each variable of a directly declared qualifying field goes to
 * GetInitializerExpression. The registration call's third argument, a typeof expression, is then
 * compared by full name with the declaring class, and a mismatch is reported on that argument's
 * line and the class name's line.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3047CSharpRule : DependencyPropertyCSharpRuleBase, ISingleErrorCodeRule, IRule, IRuleInfo, IVisitClassDeclarationRule
    {
        public const string errorCode = "V3047";

        public AnalyzerType AnalyzerType
        {
            get
            {
                return AnalyzerType.General;
            }
        }

        public string ErrorCode
        {
            get
            {
                return "V3047";
            }
        }

        public uint Level
        {
            get
            {
                return 1U;
            }
        }

        public uint CWEId
        {
            get
            {
                return 0U;
            }
        }

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            if (!DependencyPropertyCSharpRuleBase.IsDependencyProperty(model, node, "DependencyObject"))
                return;
            // A field qualifies when every modifier is public, static or readonly. Because All
            // holds for an empty sequence, a field with no modifiers also qualifies, while a
            // private or const field does not.
            foreach (VariableDeclaratorSyntax declaratorSyntax in Enumerable.ToList<VariableDeclaratorSyntax>(Enumerable.SelectMany<FieldDeclarationSyntax, VariableDeclaratorSyntax>(Enumerable.Where<FieldDeclarationSyntax>(Enumerable.OfType<FieldDeclarationSyntax>(node.ChildNodes()), n => Enumerable.All<SyntaxToken>(n.Modifiers, m => m.IsKind(SyntaxKind.PublicKeyword) || m.IsKind(SyntaxKind.StaticKeyword) || m.IsKind(SyntaxKind.ReadOnlyKeyword))), n => n.Declaration.Variables)))
            {
                // A null result means the field's initializer was not recognised as a registration
                // call, and the field is skipped.
                SeparatedSyntaxList<ArgumentSyntax>? initializerExpression = GetInitializerExpression(model, declaratorSyntax);
                if (initializerExpression.HasValue)
                {
                    TypeOfExpressionSyntax expressionSyntax = (initializerExpression.Value[2].Expression.SkipParenthesize() as TypeOfExpressionSyntax);
                    // A third argument that is not a typeof expression returns from the whole
                    // visit, so any later fields of this class are not examined.
                    if (expressionSyntax?.Type == null)
                        return;
                    ITypeSymbol typeSymbol = model.GetTypeSymbol(expressionSyntax.Type);
                    string fullName = typeSymbol?.FullName();
                    INamedTypeSymbol symbol = model.GetSymbol(node) as INamedTypeSymbol;
                    // The class symbol is named through ConstructedFrom and the symbol-name cache.
                    // If the symbol cannot be resolved, the string is null, and any non-null
                    // typeof name then counts as a mismatch.
                    string cachedSymbolString = symbol != null ? SymbolNameCache.GetCachedSymbolString(symbol.ConstructedFrom) : null;
                    if (fullName != cachedSymbolString)
                        results.AppendError(this, new List<int>()
                        {
                          initializerExpression.Value[2].GetLineNumber(),
                          node.Identifier.GetLineNumber()
                        }, string.Format(AnalyzerResources.V3047Message, Array.Empty<object>()), string.Format(AnalyzerResources.V3047VerboseMessage, cachedSymbolString, fullName), new uint?(), new uint?(), "");
                }
            }
        }
    }
}
