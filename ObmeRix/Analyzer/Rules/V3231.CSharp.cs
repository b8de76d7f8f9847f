/*
 * Reports async void methods that let an exception escape, either through a throw statement no
 * enclosing catch handles or through a throw expression in an expression body.
 * VisitMethodDeclaration first runs a chain of exclusions: non-async or non-void methods, the
 * (object, EventArgs) handler shape, methods in unit-test-marked code, names whose first word is
 * On, and methods referenced other than by a direct call outside a lambda. Throw statements are
 * then screened with IsThrownException, and the first one that passes is reported together with
 * the method.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Rules.RulesUtils;



namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3231CSharpRule : ISingleErrorCodeRule, IVisitMethodDeclarationRule
    {
        public string ErrorCode => "V3231";
        public uint Level => 1;
        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        public void VisitMethodDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            MethodDeclarationSyntax node,
            AnalysisResults results)
        {
            if (!node.Modifiers.Any(SyntaxKind.AsyncKeyword))
                return;
            var methodReturnType = model.GetTypeSymbol(node.ReturnType);
            // An unresolved return type also ends the check, so only a confirmed void return
            // reaches the later steps.
            if (methodReturnType is null || methodReturnType.SpecialType != SpecialType.System_Void)
                return;
            if (IsEventHandler(model, node))
                return;
            if (node.IsInsideUnitTestMarked(model))
                return;
            if (!model.TryGetSymbol(node, out IMethodSymbol methodSymbol))
                return;

            var splittedName = methodSymbol.Name.SplitStringByStyle(
                    SyntaxNodeUtils.SplitStringByStyleOptions.OnlyWords
                ).ToList();

            // The name needs at least two words with On first, so a method named just On is still
            // checked.
            if (splittedName.Count >= 2 &&
                    splittedName[0] == "On")
                return;

            var filteredCallers = CallersFindingUtils.GetFilteredCallers(model, SymbolKind.Method);
            // When the method has no entry, FirstOrDefault returns a default pair whose Value is
            // null, and the pattern below skips the loop.
            var kvp = filteredCallers.FirstOrDefault(x => SymbolEqualityComparer.Default.Equals(x.Key, methodSymbol));

            if (kvp.Value is {Count: not 0})
            {
                foreach (var invocationSyntaxRef in kvp.Value)
                {
                    // A single reference that is not a direct invocation, or a call made inside a
                    // lambda, exempts the whole method.
                    if (invocationSyntaxRef?.GetSyntax() is not InvocationExpressionSyntax invocation ||
                            invocation.IsInLambda())
                        return;
                }
            }
            // IsThrownException excludes throw statements inside lambdas, and only the first
            // qualifying throw is attached to the report.
            var throwStmt = node.Body?.DescendantNodes()
                                       .OfType<ThrowStatementSyntax>()
                                       .FirstOrDefault(t => IsThrownException(model, t));
            if (throwStmt is not null)
            {
                results.AppendError(this,
                                    new SyntaxNode[] {node, throwStmt},
                                    AnalyzerResources.V3231Message,
                                    string.Format(AnalyzerResources.V3231MessageVerbose,
                                                  methodSymbol.Name),
                                    verboseMessageTemplate: AnalyzerResources.V3231MessageVerbose);
            }
            else if (node.ExpressionBody?.DescendantNodes().OfType<ThrowExpressionSyntax>().Any() == true)
            {
                results.AppendError(this,
                                    new SyntaxNode[] {node},
                                    AnalyzerResources.V3231Message,
                                    string.Format(AnalyzerResources.V3231MessageVerbose,
                                                  methodSymbol.Name),
                                    verboseMessageTemplate: AnalyzerResources.V3231MessageVerbose);
            }
        }

        static bool IsEventHandler(SemanticModelAdapter model, MethodDeclarationSyntax method)
        {
            if (method.ParameterList.Parameters.Count != 2)
                return false;
            var firstType = model.GetTypeSymbol(method.ParameterList.Parameters[0].Type);
            var secondType = model.GetTypeSymbol(method.ParameterList.Parameters[1].Type);
            if (firstType is null || firstType.SpecialType != SpecialType.System_Object)
                return false;
            if (secondType is null)
                return false;
            // Matches the (object sender, EventArgs-derived e) shape; EventArgs itself passes as
            // well.
            return secondType.IsSubclassOf(model, "System", "EventArgs");
        }

        private static bool IsThrownException(SemanticModelAdapter model, ThrowStatementSyntax throwStmt)
        {
            if (throwStmt.IsInLambda())
                return false;
            // Only the nearest enclosing try is examined, and a try that sits inside another try
            // is treated as handled and not reported.
            var tryStmt = throwStmt.UpTo<TryStatementSyntax>();
            if (tryStmt == null)
                return true;
            if (tryStmt.Parent?.UpTo<TryStatementSyntax>() != null)
                return false;

            // A throw inside a finally or catch clause leaves that try statement, so it counts as
            // escaping.
            if (tryStmt.Finally?.Contains(throwStmt) == true)
                return true;

            if (tryStmt.Catches.Any(x => x.Contains(throwStmt)))
                return true;
            // If the thrown expression's type can't be resolved, the throw is treated as handled.
            var throwExprType = model.GetTypeSymbol(throwStmt.Expression);
            if (throwExprType is null)
                return false;
            // Each catch is checked in turn, and the exception counts as handled if a catch has no
            // declared type, has an unresolved type, or IsEqualOrBaseType matches it to the thrown
            // type. For example, throwing ArgumentException under catch (Exception) returns false,
            // while catch (IOException) alone lets the method return true.
            foreach (var catchClause in tryStmt.Catches)
            {
                if (catchClause.Declaration is null)
                    return false;
                var catchTypeDecl = model.GetTypeSymbol(catchClause.Declaration.Type);
                if (catchTypeDecl is null)
                    return false;
                if (catchTypeDecl.IsEqualOrBaseType(throwExprType))
                    return false;
            }

            return true;
        }
    }
}
