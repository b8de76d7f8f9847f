/*
 * Reports dependency-property registrations whose registered type differs from the type of the
 * matching CLR property, and registrations whose metadata default value has a type other than the
 * registered one. Only classes accepted by the base-class check with "DependencyObject" are
 * examined. Each property declared directly in the class is matched to its registration call by
 * FindDependencyPropertyMethods, and that call's argument list drives both checks. The type check
 * runs first; the default-value check runs only when the types agree and the call has more than
 * three arguments. Each mismatch is appended to the results with two line numbers, the offending
 * argument's line first.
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
    /// <summary>
    /// Holds no state of its own; the four properties below only report fixed rule metadata.
    /// </summary>
    public class V3046CSharpRule : DependencyPropertyCSharpRuleBase, ISingleErrorCodeRule, IRule, IRuleInfo, IVisitClassDeclarationRule
    {
        public const string errorCode = "V3046";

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
                return "V3046";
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
            {
                return;
            }
            // ChildNodes yields only members declared directly in this class, so properties of
            // nested types are not visited in this pass.
            foreach (PropertyDeclarationSyntax declarationSyntax in Enumerable.ToList<PropertyDeclarationSyntax>(Enumerable.OfType<PropertyDeclarationSyntax>(node.ChildNodes())))
            {
                ExpressionSyntax left;
                ExpressionSyntax right;
                SeparatedSyntaxList<ArgumentSyntax>? arguments1;
                // A property with no registration found is skipped; otherwise arguments1 holds the
                // registration call's arguments, which are read by position below.
                if (FindDependencyPropertyMethods(model, declarationSyntax, out left, out right, out arguments1))
                {
                    IPropertySymbol symbol = model.GetSymbol((SyntaxNode)declarationSyntax) as IPropertySymbol;
                    if (symbol != null)
                    {
                        // The second argument must be a typeof expression naming the registered
                        // type; any other form leaves expressionSyntax null, and the property goes
                        // unchecked.
                        TypeOfExpressionSyntax expressionSyntax = arguments1.Value[1].Expression.SkipParenthesize() as TypeOfExpressionSyntax;
                        if (expressionSyntax?.Type != null)
                        {
                            ITypeSymbol typeSymbol1 = model.GetTypeSymbol(expressionSyntax.Type);
                            // Error types come from code that does not resolve, so their names are
                            // not compared.
                            if (!typeSymbol1.IsKindEqual(SymbolKind.ErrorType))
                            {
                                string fullName = typeSymbol1?.FullName();
                                ITypeSymbol type = symbol.Type;
                                string d = type?.FullName();
                                // Names are compared as plain strings, so a typeof naming one type
                                // against a property declared with another gives the first report,
                                // on the typeof line and the property's name line.
                                if (fullName != d)
                                    results.AppendError(this, new List<int>()
                                    {
                                      arguments1.Value[1].GetLineNumber(),
                                      declarationSyntax.Identifier.GetLineNumber()
                                    }, string.Format(AnalyzerResources.V3046Message, Array.Empty<object>()), string.Format(AnalyzerResources.V3046VerboseMessage, fullName, type?.FullName()), new uint?(), new uint?(), "");
                                else if (arguments1.Value.Count > 3)
                                {
                                    // The fourth argument is read as the metadata object: the
                                    // helper yields its constructor arguments, or null when it
                                    // cannot, and GetExpressionDefaulValue picks the default value
                                    // from those arguments.
                                    SeparatedSyntaxList<ArgumentSyntax>? nullable2 = GetPropertyMetadataArguments(model, arguments1.Value[3].Expression.SkipParenthesize());
                                    if (nullable2.HasValue)
                                    {
                                        if (nullable2.Value.Count >= 1)
                                        {
                                            ExpressionSyntax expressionDefaulValue = GetExpressionDefaulValue(model, nullable2);
                                            if (expressionDefaulValue != null)
                                            {
                                                LiteralExpressionSyntax child = expressionDefaulValue as LiteralExpressionSyntax;
                                                // A null literal default is accepted for any
                                                // registered type, so it is never reported.
                                                if (!(child != null && child.IsKind(SyntaxKind.NullLiteralExpression)))
                                                {
                                                    ISymbol symbol1 = model.GetSymbol((SyntaxNode)expressionDefaulValue);
                                                    ITypeSymbol typeSymbol2 = model.GetTypeSymbol(expressionDefaulValue);
                                                    // Defaults that bind to a method are skipped, and so
                                                    // are defaults whose type is an error type with a
                                                    // blank name; a default with no type at all (null)
                                                    // still goes on to the comparison.
                                                    if ((symbol1 == null || symbol1.Kind != SymbolKind.Method) && (!string.IsNullOrWhiteSpace(typeSymbol2?.FullName()) || typeSymbol2 == null || typeSymbol2.Kind != SymbolKind.ErrorType))
                                                    {
                                                        string str = typeSymbol2?.FullName();
                                                        // When the default is typed as object, its real type
                                                        // is taken from the declaring field. For a static
                                                        // readonly field, the type of the field's
                                                        // initializer replaces object.
                                                        if (str == typeof(object).FullName)
                                                        {
                                                            VariableDeclaratorSyntax declaratorSyntax = symbol1?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax(new System.Threading.CancellationToken()) as VariableDeclaratorSyntax;
                                                            // If the default's symbol has no variable declarator
                                                            // with an initializer, continue moves straight to
                                                            // the next property and nothing is reported for this
                                                            // one.
                                                            if (declaratorSyntax?.Initializer?.Value == null)
                                                                continue;
                                                            FieldDeclarationSyntax parent = declaratorSyntax.Parent?.Parent as FieldDeclarationSyntax;
                                                            if (parent != null
                                                                && Enumerable.Any<SyntaxToken>(parent.Modifiers, dsdv => dsdv.IsKind(SyntaxKind.StaticKeyword))
                                                                && Enumerable.Any<SyntaxToken>(parent.Modifiers, dsdv => dsdv.IsKind(SyntaxKind.ReadOnlyKeyword)))
                                                            {
                                                                str = model.GetTypeSymbol(declaratorSyntax.Initializer.Value)?.FullName();
                                                                // The same applies when the initializer's type
                                                                // cannot be determined.
                                                                if (str == null)
                                                                    continue;
                                                            }
                                                        }
                                                        ITypeSymbol typeSymbol3 = typeSymbol2;
                                                        SemanticModelAdapter semanticModelAdapter = model;
                                                        ITypeSymbol other = typeSymbol1;
                                                        string containingNamespace;
                                                        // The registered type's namespace and simple name
                                                        // are passed to IsSubclassOf, so a default whose
                                                        // type derives from the registered type is accepted.
                                                        if (other == null)
                                                        {
                                                            containingNamespace = null;
                                                        }
                                                        else
                                                        {
                                                            INamespaceSymbol namespaceSymbol = other.ContainingNamespace;
                                                            containingNamespace = namespaceSymbol != null ? SymbolNameCache.GetCachedSymbolString(namespaceSymbol) : null;
                                                        }
                                                        string name = other != null ? other.Name : null;
                                                        // A default matches in any of three cases: its type
                                                        // name equals the registered name; it equals the
                                                        // registered name once trailing '?' characters are
                                                        // stripped, so a registered "T?" accepts a default
                                                        // typed "T"; or its type derives from the registered
                                                        // type. Only when all three fail is it reported, on
                                                        // the default's line and the typeof line.
                                                        if (fullName != str && fullName?.TrimEnd('?') != str && !typeSymbol3.IsSubclassOf(semanticModelAdapter, containingNamespace, name))
                                                            results.AppendError(this, new List<int>()
                                                            {
                                                               expressionDefaulValue.GetLineNumber(),
                                                               arguments1.Value[1].GetLineNumber()
                                                            }, string.Format(AnalyzerResources.V3046MessageForDefaulValue, Array.Empty<object>()), string.Format(AnalyzerResources.V3046VerboseMessageForDefaulValue, fullName, typeSymbol2?.FullName()), new uint?(), new uint?(), "");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
