/*
 * Reports, in a public or protected constructor with a block body, each use of an overridable
 * member of the constructor's own type. Such a member is a virtual or abstract member, or an
 * override whose method body is empty. The constructor's descendant nodes are narrowed to
 * identifiers and member accesses. Each is resolved to a symbol and kept only when it belongs to
 * the same type and sits outside any lambda or anonymous method. It must also be an invoked method
 * or a non-trivial property. IsInsideLambda and IsOverrideMemberEmpty serve those filters, and one
 * error is appended per expression that remains.
 */
using System;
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
    public sealed class V3068CSharpRule: ISingleErrorCodeRule, IVisitConstructorDeclarationRule
    {
        private const string ErrorCodeLabel = "V3068";
        private const string MscorlibAssemblyName = "mscorlib";


        public string ErrorCode { get; } = ErrorCodeLabel;
        public uint Level => 2;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public uint CWEId => 0;

        public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            // Works on a local copy, so the change made for non-abstract types applies to this
            // constructor only and Level keeps returning 2.
            var level = Level;

            // Constructors without a block body, such as expression-bodied ones, are not checked.
            if (node.Body == null)
                return;

            if (!node.Modifiers.Any(token => token.RawKind == (int)SyntaxKind.PublicKeyword
                                             || token.RawKind == (int)SyntaxKind.ProtectedKeyword))
            {
                return;
            }

            var ctorSymbol = model.GetSymbol(node);
            // A sealed type cannot be derived from, so nothing is reported for its constructors;
            // an unresolved constructor symbol also ends the check.
            if (ctorSymbol == null || ctorSymbol.ContainingType.IsSealed)
                return;
            // Non-abstract types get their level changed through DecreaseWarningLevel, while
            // abstract types keep level 2.
            if (!ctorSymbol.ContainingType.IsAbstract)
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);

            // The name part of a member access is skipped, so for "this.Foo" only the whole access
            // is tested, while the expression part of a longer chain is still checked.
            var badMembers = node.DescendantNodes()
                                 .Where(desc => desc is IdentifierNameSyntax || desc is MemberAccessExpressionSyntax)
                                 .Where(desc => !(desc.Parent is MemberAccessExpressionSyntax parentAccess && parentAccess.Name == desc))
                                 .Where(desc => ((ExpressionSyntax)desc).IsMemberThisClass(model, false) && !IsInsideLambda(desc))
                                 .Select(desc => new { desc, symbol = model.GetSymbol(desc) })
                                 .Where(a =>
                                 {
                                     // Drops expressions that resolve to no symbol, as well as
                                     // members whose containing type is a base type or any other
                                     // type.
                                     if (a.symbol == null ||
                                         !a.symbol.ContainingType.EqualsSymbol(ctorSymbol.ContainingType)) return false;
                                     bool ignoreBadPropertyCheck;
                                     // Only non-trivial properties and invoked methods can pass.
                                     // Fields, events and methods that are named but not called,
                                     // e.g. 'handler = OnChanged', end up false.
                                     if (a.symbol is IPropertySymbol property)
                                         ignoreBadPropertyCheck = TypeUtils.IsTrivialProperty(model, property) == false;
                                     else
                                         ignoreBadPropertyCheck = a.symbol.Kind == SymbolKind.Method &&
                                                                  a.desc.Parent is InvocationExpressionSyntax;
                                     // A sealed member is skipped, and an override counts only
                                     // when IsOverrideMemberEmpty finds its body empty.
                                     return !a.symbol.IsSealed
                                            && (ignoreBadPropertyCheck
                                                && (a.symbol.IsVirtual
                                                    || a.symbol.IsAbstract
                                                    || a.symbol.IsOverride && IsOverrideMemberEmpty(a.symbol)));
                                 }).Select(a => a.desc as ExpressionSyntax);

            foreach (var badMember in badMembers)
            {
                // One error per remaining expression; the verbose message is filled with the
                // expression's token name.
                results.AppendError(
                    this,
                    badMember,
                    message: AnalyzerResources.V3068Message,
                    verboseMessage: string.Format(AnalyzerResources.V3068VerboseMessage, badMember.GetTokenName().Value),
                    level
                );
            }
        }

        /// <summary>
        /// True only for a method declared in exactly one place by a MethodDeclarationSyntax whose
        /// block body holds nothing but nested blocks. For example, '{ }' and '{ { } }' qualify,
        /// while expression-bodied methods, non-methods and symbols with several declarations
        /// return false.
        /// </summary>
        public bool IsOverrideMemberEmpty(ISymbol symbol)
        {
            if (symbol.Kind != SymbolKind.Method)
                return false;

            if (symbol.DeclaringSyntaxReferences.Count() != 1)
                return false;

            if (!(symbol.DeclaringSyntaxReferences.First().GetSyntax() is MethodDeclarationSyntax methodDeclaration))
                return false;

            if (!(methodDeclaration.Body is {} methodBody))
                return false;

            return !methodBody
                   .DescendantNodes()
                   .Where(node => !(node is BlockSyntax))
                   .Any();
        }

        /// <summary>
        /// Climbs from the node's parent and returns true at the first lambda or anonymous method.
        /// The climb stops at the enclosing constructor or class declaration, or at the tree root,
        /// so lambdas beyond that boundary are not seen.
        /// </summary>
        public bool IsInsideLambda(SyntaxNode node)
        {
            SyntaxNode tmpNode = node;
            do
            {
                tmpNode = tmpNode.Parent;

                if (tmpNode is ParenthesizedLambdaExpressionSyntax || tmpNode is SimpleLambdaExpressionSyntax ||
                    tmpNode is AnonymousMethodExpressionSyntax)
                {
                    return true;
                }
            } while (tmpNode != null &&
                     !(tmpNode is ConstructorDeclarationSyntax) && !(tmpNode is ClassDeclarationSyntax));

            return false;
        }
    }
}
