/*
 * Reports a method whose parameters appear unused, after passing over methods where unused
 * parameters are expected. VisitMethodDeclaration runs a chain of early exits: unit-test code,
 * handler-like names, names matching interface members, overrides and virtuals, stub or
 * assert-heavy bodies, and event-handler signatures. It then narrows the parameter list, checks
 * how callers reference the method, and passes the survivors to ApplyRule. ApplyRule asks
 * UnusedParameterRulesUtils which of them are unused and emits one error naming them.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Rules.RulesUtils;
using System;
using System.Collections.Generic;
using System.Linq;


using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3203CSharpRule : ISingleErrorCodeRule, IVisitMethodDeclarationRule
    {
        public const string errorCode = "V3203";
        public AnalyzerType AnalyzerType => AnalyzerType.Cpp;
        public string ErrorCode => errorCode;
        public uint Level => 3;
        public uint CWEId => 0;

        /// <summary>
        /// Matched as substrings of the lowercased method name, so "OnClickHandler" becomes
        /// "onclickhandler", contains "handle", and is skipped.
        /// </summary>
        private static string[] _substringsOfIgnoreMethodNames =
        {
            "callback",
            "handle",
            "handling",
            "trigger"
        };


        /// <summary>
        /// A parameter is dropped from the candidates when its lowercased name, or its type's
        /// lowercased name, contains any of these.
        /// </summary>
        private static string[] _substringsOfIgnoreParamNames =
        {
            "state",
            "context",
            "config",
            "info",
            "assert",
            "self",
            "request",
            "response"
        };

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {

            if (node.IsInsideUnitTestMarked(model))
                return;

            var methodName = node.Identifier.Text;
            var lowerMethodName = methodName.ToLower();

            if (_substringsOfIgnoreMethodNames.Any(lowerMethodName.Contains))
                return;

            if (node.Parent is ClassDeclarationSyntax or StructDeclarationSyntax or RecordDeclarationSyntax)
            {
                var type = model.GetTypeSymbol(node.Parent);
                if (type != null)
                {
                    // Matching is by name only, so an overload with the same name as an interface
                    // member is skipped as well.
                    if (type.AllInterfaces.Any(@interface => @interface.MemberNames.Contains(methodName)))
                        return;
                }
            }

            if (!model.TryGetSymbol(node, out IMethodSymbol methodSymbol) || methodSymbol.IsOverride || methodSymbol.IsVirtual)
                return;

            // A method without a block body, such as an expression-bodied one, yields no
            // descendants, so the statement checks below are passed over.
            var descendants = node.Body?.DescendantNodes() ?? Enumerable.Empty<SyntaxNode>();
            if (descendants.Any(n => n is IfDirectiveTriviaSyntax))
                return;

            var statements = descendants.OfType<StatementSyntax>().ToArray();

            if (statements.Any())
            {
                // Stub check: at most four statements, counting nested ones, with exactly one
                // return of a literal or default, such as `{ Log(); return 0; }`. A bare `return;`
                // has no expression and does not match.
                if (statements.Length <= 4)
                {
                    var returnsStatements = statements.OfType<ReturnStatementSyntax>();
                    if (returnsStatements.Count() == 1)
                    {
                        if (returnsStatements.All(rs => rs.Expression is LiteralExpressionSyntax or DefaultExpressionSyntax))
                            return;
                    }
                }

                // Each call statement whose target's containing type name contains assert,
                // contract or debug counts twice. With 3 statements and 2 such calls, 3 < 4, so
                // the method is skipped; with 4 statements and 2 calls, 4 < 4 is false, so
                // analysis continues.
                int assertsCount =
                    statements
                    .OfType<ExpressionStatementSyntax>()
                    .Where
                    (
                        expStat =>
                        {
                            if (expStat.Expression is InvocationExpressionSyntax invocation && model.TryGetSymbol(expStat.Expression, out IMethodSymbol methodSymbol))
                            {
                                var containingTypeName = methodSymbol.ContainingType?.Name;
                                if (containingTypeName != null)
                                {
                                    var loweredContainingTypeName = containingTypeName.ToLower();

                                    return
                                        loweredContainingTypeName.Contains("assert") ||
                                        loweredContainingTypeName.Contains("contract") ||
                                        loweredContainingTypeName.Contains("debug");
                                }
                            }

                            return false;
                        }
                    )
                    .Count() * 2;

                if (statements.Length < assertsCount)
                    return;
            }

            var parameters = node.ParameterList.Parameters.ToList();
            bool eventExists = false;
            // A parameter counts as an event argument only when its type is not a value type, its
            // type or a base type is named EventArgs, and its name is neither "sender" nor
            // event-like. One such parameter ends the analysis.
            foreach (var param in parameters)
            {
                var pType = model.GetTypeSymbol(param);
                var pName = param.Identifier.Text.ToLower().TrimStart('@');

                if ((pType?.IsValueType == true) ||
                    (pName == "sender" || "event".StartsWith(pName) || pName.Contains("event")) ||
                    (pType?.GetAllBaseTypesAndSelf().Any(btype => btype.Name == "EventArgs") != true))
                    continue;

                
                eventExists = true;
            }

            if (eventExists)
                return;

            // Keeps a parameter only if its name does not start with "arg", it is not an extension
            // `this` receiver, and it does not match the ignore list.
            parameters = parameters.Where
            (
                p =>
                {
                    var pName = p.Identifier.Text.ToLower();
                    if (pName == null || pName.StartsWith("arg"))
                        return false;

                    if (!p.Modifiers.Any(m => m.Text == "this"))
                    {
                        var pType = model.GetTypeSymbol(p);
                        return !_substringsOfIgnoreParamNames.Any
                        (
                            str =>
                            {
                                return pName.Contains(str) || (pType?.Name.ToLower().Contains(str) ?? false);
                            }
                        );
                    }

                    return false;
                }
            ).ToList();

            if (parameters.Count == 0)
                return;

            var callers = CallersFindingUtils.GetCallers(node, model);

            // A private method with no callers found is not reported.
            if (callers.Count == 0 && methodSymbol.DeclaredAccessibility == Accessibility.Private)
                return;

            foreach (var caller in callers)
            {

                // Climbs from each caller's syntax toward its enclosing statement. Meeting an
                // invocation first stops the climb, but meeting an argument or assignment first
                // ends the rule without a report.
                for (var nodeInCaller = caller.GetSyntax(); nodeInCaller != null && nodeInCaller is not StatementSyntax; nodeInCaller = nodeInCaller.Parent)
                {
                    if (nodeInCaller is InvocationExpressionSyntax)
                        break;

                    if (nodeInCaller is ArgumentSyntax or AssignmentExpressionSyntax)
                        return;
                }
            }

            var localAttributes = node.GetAllAttributes().ToList();

            ApplyRule(node.Body, parameters, localAttributes, model, visitInfo, results);
        }

        private void ApplyRule(SyntaxNode body, List<ParameterSyntax> parameters, List<AttributeSyntax> attributes, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            // Returns the candidates judged unused, or null, in which case nothing is reported.
            var grayOrGreenParameters =
                UnusedParameterRulesUtils.GetUnusedParametrsOrNull(body, parameters, attributes, model, visitInfo, null, 40);

            if (grayOrGreenParameters == null)
                return;

            // With two or more candidates that are all unused, nothing is reported; a single
            // unused candidate is still reported.
            if (parameters.Count > 1)
            {
                if (parameters.Count == grayOrGreenParameters.Count)
                    return;
            }

            var paramNames = string.Join(", ", grayOrGreenParameters.Select(x => x.Identifier.Text ?? ""));

            var message = string.Format(AnalyzerResources.V3203MessageVerbose,
                                        grayOrGreenParameters.Count == 1 ? "parameter is" : "parameters are",
                                        paramNames);

            // The message lists every unused name, but only the first three by source position
            // become locations.
            var relatedLocations =
                grayOrGreenParameters
                .OrderBy(x => x.SpanStart)
                .Take(3);

            results.AppendError(this, relatedLocations, message);
        }
    }
}
