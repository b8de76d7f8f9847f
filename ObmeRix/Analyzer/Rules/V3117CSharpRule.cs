/*
 * Reports constructor parameters that the constructor never reads, through
 * VisitConstructorDeclaration, which runs once per constructor. It first bails out on exempt
 * cases: an Obsolete attribute, no checkable parameters, a thrown NotImplementedException or
 * NotSupportedException, a body that is a single throw, or a single expression whose evaluation
 * diverges. It then drops nodes inside Debug or Contract call statements and collects the symbols
 * of the remaining identifiers. Parameters whose symbol is among them, or whose type is a
 * serialization type, are removed, and any left are reported in one error.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3117CSharpRule : ISingleErrorCodeRule, IVisitConstructorDeclarationRule
    {
        /// <summary>
        /// A throw of either of these types anywhere in the constructor suppresses the check,
        /// matched by full type name ignoring case.
        /// </summary>
        private string[] IgnoredExceptions = { typeof(NotImplementedException).FullName, typeof(NotSupportedException).FullName };
        private string[] IgnoredParams = { typeof(System.Runtime.Serialization.SerializationInfo).FullName, typeof(System.Runtime.Serialization.StreamingContext).FullName };
        private string[] IgnoredAttributes = { typeof(ObsoleteAttribute).FullName };
        private string[] DebugInvokes = { typeof(Debug).FullName, typeof(Contract).FullName };
        private SyntaxKind[] CommentTrivias =
        {
            SyntaxKind.SingleLineCommentTrivia,
            SyntaxKind.MultiLineCommentTrivia,
            SyntaxKind.MultiLineDocumentationCommentTrivia,
            SyntaxKind.SingleLineDocumentationCommentTrivia,
        };
        private string[] IgnoredKeywords = { "future", "todo", "reserved", "obsolete", "unused", "donotuse", "dontuse", "notused", "notuse", "dummy", "ignored" };
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => "V3117";

        public uint Level => 2;

        public uint CWEId => 0;

        public void VisitConstructorDeclaration(SemanticModelAdapter model, Analyzer.Core.Walkers.VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            if (node.GetAllAttributes().Any(x => IgnoredAttributes.Any(y => model.GetTypeSymbol(x?.Name)?.FullName()?.Equals(y, StringComparison.InvariantCultureIgnoreCase) == true)))
            {
                return;
            }
            // Null when there is no parameter list; a parameter named exactly "_" is also skipped.
            var parameters = node.ParameterList?.Parameters.Where(x => !IgnoredKeywords.Any(k => x.Identifier.Text.IndexOf(k, StringComparison.InvariantCultureIgnoreCase) >= 0) && x.Identifier.Text != "_")
                .ToList();
            if (parameters == null || parameters.Count == 0)
            {
                return;
            }
            // Starts from the constructor itself, so identifiers in a base or this initializer
            // count as uses.
            var funcBodySyntaxNode = node.DescendantNodesAndSelf();
            // A throw whose type cannot be resolved maps to null, which never matches an ignored
            // name.
            if (funcBodySyntaxNode.OfType<ThrowStatementSyntax>().Select(x =>
            {
                var exception = model.GetTypeSymbol(x.Expression);
                if (exception == null)
                {
                    return null;
                }
                return exception.FullName();
            }).Any(x => IgnoredExceptions.Any(y => y.Equals(x, StringComparison.InvariantCultureIgnoreCase))))
            {
                return;
            }
            // Only a block body can match; an expression-bodied constructor has a null Body and
            // skips this check.
            if (node.Body?.Statements.Count == 1)
            {
                if (node.Body.Statements[0] is ThrowStatementSyntax)
                {
                    return;
                }
                var exprSyntax = node.Body.Statements[0] as ExpressionStatementSyntax;
                if (exprSyntax != null)
                {
                    var expr = exprSyntax.Expression;
                    var valuesFinder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, expr, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
                    // The evaluator works on a clone of the finder's container, so this probe
                    // leaves that container as it was.
                    var evaluator = new VirtualValuesEvaluator(model, expr, valuesFinder.GetVirtualValuesContainer(expr).Clone(), default(System.Threading.CancellationToken));
                    evaluator.MergeInterproceduralInderectResults(expr, false, out bool checkIsDivergence);
                    if (checkIsDivergence)
                    {
                        return;
                    }
                }
            }
            // Drops every node inside an expression statement that invokes a Debug or Contract
            // member, so a parameter read only in Debug.Assert still counts as unused.
            funcBodySyntaxNode = funcBodySyntaxNode.Where(x => !x.AncestorsAndSelf().OfType<ExpressionStatementSyntax>().Where(y => y.Expression is InvocationExpressionSyntax).Any(y => DebugInvokes.Any(z =>
                                  {
                                      var symbol = model.GetSymbol(y.Expression);
                                      return symbol?.ContainingType?.FullName().Equals(z, StringComparison.InvariantCultureIgnoreCase) == true;
                                  })));

            // When no remaining node lies inside the body, as with an empty body or one holding
            // only debug calls, the constructor is still checked only if the body contains a
            // comment. An expression-bodied constructor always returns here because Body is null.
            if (!funcBodySyntaxNode.Any(x => x.Ancestors().Any(y => y == node.Body)))
            {
                if (node.Body?.DescendantTrivia()?.Any(x => CommentTrivias.Any(y => x.IsKind(y))) != true)
                {
                    return;
                }
            }
            var identifiSymbols = funcBodySyntaxNode.OfType<IdentifierNameSyntax>().Select(x => model.GetSymbol(x)).Where(x => x != null).ToList();

            // A parameter counts as used when any remaining identifier resolves to its symbol.
            // SerializationInfo and StreamingContext parameters are always exempt.
            parameters.RemoveAll(x => IgnoredParams.Any(y => y.Equals(model.GetTypeSymbol(x)?.FullName(), StringComparison.InvariantCultureIgnoreCase)) || identifiSymbols.Any(y => y.EqualsSymbol(model.GetSymbol(x))));
            if (parameters.Any())
            {
                var paramsStr = string.Join(", ", parameters.Select(x => $"'{x.Identifier.Text}'"));
                // Chooses singular or plural wording; the verbose text lists quoted names, e.g.
                // "'a', 'b'" for two unused parameters.
                string message = parameters.Count > 1 ? AnalyzerResources.V3117Message2 : AnalyzerResources.V3117Message1;
                string extMessage = string.Format(parameters.Count > 1 ? AnalyzerResources.V3117VerboseMessage2 : AnalyzerResources.V3117VerboseMessage1, paramsStr);
                // Parameters declared on the same line give that line only once.
                var linesOfCode = parameters.Select(x => x.GetLineNumber()).Distinct();
                results.AppendError(this, linesOfCode, message, extMessage);
            }
        }
    }
}
