/*
 * Reports a class when two or more of its qualifying fields register a dependency property under
 * the same constant name, with the class itself as the owner type. VisitClassDeclaration first
 * returns early unless the base-class check passes. It then turns each field's initializer
 * arguments into a grouping key and keeps only groups with a repeated key. It emits one error per
 * such group, listing the line of every registration in it.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3048CSharpRule : DependencyPropertyCSharpRuleBase, ISingleErrorCodeRule, IVisitClassDeclarationRule
    {
        public const string errorCode = "V3048";
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => 1;
        public uint CWEId => 0;

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            if (!IsDependencyProperty(model, node, "DependencyObject"))
            {
                return;
            }

            // A field qualifies when every modifier is public, static or readonly. A field with no
            // modifiers also passes, since All is true on an empty set. Each declared variable is
            // then mapped to its initializer arguments, which may be null.
            var registerPropertiesMethods = node.ChildNodes()
                                                .OfType<FieldDeclarationSyntax>()
                                                .Where(n => n.Modifiers.All(m => m.IsKind(SyntaxKind.PublicKeyword) || m.IsKind(SyntaxKind.StaticKeyword) || m.IsKind(SyntaxKind.ReadOnlyKeyword)))
                                                .SelectMany(n => n.Declaration.Variables)
                                                .ToList()
                                                .Select(fieldDeclaration => GetInitializerExpression(model, fieldDeclaration))
                                                .GroupBy(registerArguments =>
                                                {
                                                    // The key is the registered name, or null whenever
                                                    // the registration can't be tied to this class.
                                                    // Null-keyed fields land in one group that the Where
                                                    // below discards.
                                                    if (registerArguments == null)
                                                    {
                                                        return null;
                                                    }

                                                    // Argument index 2 must be a typeof expression,
                                                    // ignoring parentheses; anything else yields a null
                                                    // key.
                                                    var container = registerArguments.Value[2].Expression.SkipParenthesize() as TypeOfExpressionSyntax;

                                                    if (container?.Type == null)
                                                    {
                                                        return null;
                                                    }

                                                    string containerFullName = model.GetTypeSymbol(container.Type)?.FullName();
                                                    // ConstructedFrom gives the original definition of
                                                    // the class symbol, and its string is what the
                                                    // typeof type's full name must equal.
                                                    string ownerFullName = (model.GetSymbol(node) as INamedTypeSymbol)?.ConstructedFrom.GetCachedSymbolString();

                                                    if (containerFullName != ownerFullName)
                                                    {
                                                        return null;
                                                    }

                                                    var propertyNameSyntax = registerArguments.Value[0].Expression.SkipParenthesize();

                                                    // Argument 0 must be a compile-time string constant,
                                                    // such as a literal or nameof. A non-string constant
                                                    // or a non-constant expression gives a null key.
                                                    return propertyNameSyntax != null ? model.GetConstantValue(propertyNameSyntax).Value as string : null;
                                                })
                                                .Where(lpd => lpd.Count() > 1 && lpd.Key != null);

            // For example, two fields registering "Title" with typeof(MyControl) inside MyControl
            // form one group of count 2. That group produces one error covering both lines, while
            // a single registration is filtered out.
            foreach (var propertyGroup in registerPropertiesMethods)
            {
                var lines = propertyGroup.Select(gfd =>
                                   {
                                       // Each registration is reported at the line of its name
                                       // argument.
                                       return gfd.Value[0].GetLineNumber();
                                   })
                                         .ToList();

                results.AppendError(
                    ruleInfo: this,
                    lines: lines,
                    message: string.Format(AnalyzerResources.V3048Message),
                    verboseMessage: string.Format(AnalyzerResources.V3048VerboseMessage, propertyGroup.Key, node.Identifier.ToString())
                );
            }
        }
    }
}
