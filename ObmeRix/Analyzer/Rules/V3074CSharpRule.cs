/*
 * Reports a type that declares a parameterless, void, non-override method named Dispose that does
 * not implement IDisposable.Dispose through it or explicitly. Visiting a namespace raises Disable
 * when the namespace name is System, starts with "System.", or cannot be resolved. A handler on
 * visitInfo.AfterNodeVisit clears Disable again. VisitMethodDeclaration checks from the method
 * symbol up to its containing type and reports on both the type's and the method's lines.
 */
using System;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public partial class V3074CSharpRule : ISingleErrorCodeRule, IDisableableRule, IVisitNamespaceDeclarationRule,
        IVisitMethodDeclarationRule
    {
        public const string errorCode = "V3074";

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => 3;

        public bool Disable { get; set; }

        public uint CWEId => 0;

        public void VisitNamespaceDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            NamespaceDeclarationSyntax node, AnalysisResults results)
        {
            var symbol = model.GetSymbol(node);
            var namespaceName = symbol?.GetCachedSymbolString();

            if (namespaceName == null || namespaceName.Equals("System") || namespaceName.StartsWith("System."))
                Disable = true;

            // A handler is added on every namespace visit, and each attached handler only sets
            // Disable to false.
            visitInfo.AfterNodeVisit += this.VisitInfo_AfterBlockVisit;
        }

        private void VisitInfo_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            Disable = false;
        }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node,
            AnalysisResults results)
        {
            if (!(model.GetSymbol(node) is IMethodSymbol methodSymbol))
                return;

            if (methodSymbol.Name != "Dispose" ||
                methodSymbol.IsOverride ||
                !IsDefaultDispose(methodSymbol))
                return;

            if (!(methodSymbol.ContainingSymbol is ITypeSymbol typeInformation))
                return;
            if (ImplementsDisposeDirectly(typeInformation))
                return;
            // Explicit implementations are found by member name, in either the plain or the
            // global::-qualified spelling.
            if (typeInformation.GetMembers().OfType<IMethodSymbol>()
                .Any(member => member.Name == "System.IDisposable.Dispose" ||
                               member.Name == "global::System.IDisposable.Dispose"))
                return;

            // Compares full names rather than symbols, and the result only picks the level: 2 when
            // a match exists, 3 otherwise.
            var derivedFromIDisposable = model.GetBaseTypesAndSelf(typeInformation)
                .Where(iFace => iFace.FullName() == typeof(IDisposable).FullName)
                .Any();

            // The nearest enclosing type declaration supplies the first reported line; without one
            // nothing is reported.
            var typeDecl = node.Ancestors()
                .OfType<TypeDeclarationSyntax>()
                .FirstOrDefault();

            if (typeDecl == null)
                return;

            results.AppendError(
                this,
                new[]
                {
                    typeDecl.Identifier.GetLineNumber(),
                    node.Identifier.GetLineNumber()
                },
                string.Format(AnalyzerResources.V3074Message, typeInformation.Name),
                level: derivedFromIDisposable ? 2u : 3u);
        }

        /// <summary>
        /// True for Dispose with no parameters and a void return, so 'void Dispose(bool disposing)'
        /// or 'bool Dispose()' fail.
        /// </summary>
        private static bool IsDefaultDispose(IMethodSymbol methodSymbol)
        {
            return (methodSymbol.Kind == SymbolKind.Method &&
                    methodSymbol.Name == "Dispose" &&
                    methodSymbol.Parameters.Length == 0 &&
                    methodSymbol.ReturnsVoid);
        }
    }
}
