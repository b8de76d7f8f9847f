/*
 * Reports calls whose single argument is the same expression as the object the method is called
 * on, such as a.Equals(a). VisitInvocationExpression hands each call to ApplyRuleV3062, which runs
 * a chain of filters and, on a match, fills in the method and object names for the verbose
 * message. Level is instance state that is reset to the default on every check and changed when
 * the method name contains a listed word, so it describes the invocation examined most recently.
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
    public class V3062CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
    {
        public const string errorCode = "V3062";
        private const uint defaultLevel = 2;
        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        public string ErrorCode => errorCode;

        /// <summary>
        /// Reads the field set during the last ApplyRuleV3062 call, so it matches a node only when
        /// read before the next invocation is analyzed.
        /// </summary>
        public uint Level => level;

        public uint CWEId { get; } = 0;

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3062(model,  node, out var methodName, out var objName))
            {
                results.AppendError(this, node, AnalyzerResources.V3062Message,
                    string.Format(AnalyzerResources.V3062VerboseMessage, objName, methodName));
            }
        }

        private static readonly string[] ExceptionAttributes =
        {
            "Test",
            "TestMethod",
            "Fact"
        };

        /// <summary>
        /// Upper-case parameter names that, with an "On" prefix on the method name, mark
        /// handler-style calls and suppress the warning.
        /// </summary>
        private static readonly string[] ExceptionParamsNames = new[] {"SENDER", "SOURCE"};

        /// <summary>
        /// Matched by substring against the upper-cased enclosing statement, so a statement that
        /// contains "THIS" anywhere, even inside a local named thisValue, is skipped.
        /// </summary>
        private static readonly string[] ExceptionWords = {
            "RAND",
            "DOT",
            "THIS",
            "SELF",
            "ASSERT",
        };

        private static readonly string[] HighLevelWords = {
            "Copy",
        };

        private uint level = 2;

        private bool ApplyRuleV3062(SemanticModelAdapter model, InvocationExpressionSyntax node, out string methodName,
            out string objName)
        {
            // The reset is needed because the field persists between invocations; without it, a
            // change from an earlier Copy call would carry over.
            level = defaultLevel;
            methodName = objName = string.Empty;

            if (!(model.GetSymbol(node) is IMethodSymbol methodSmb))
                return false;

            // Only single-parameter methods called with exactly one argument reach the comparison
            // below.
            if (methodSmb.Parameters.Count() != 1)
                return false;

            if (node.ArgumentList.Arguments.Count != 1)
                return false;

            if (methodSmb.MethodKind == MethodKind.DelegateInvoke)
                return false;

            ArgumentSyntax arg = node.ArgumentList.Arguments.Single();

            // Splits the callee into the receiver expression and the method name, and the argument
            // is then compared with that receiver.
            SyntaxNodeUtils.TryExplodeAccessExpression(node.Expression, out var expr, out var method);

            if (!SyntaxNodeUtils.CompareExpressions(model, arg.Expression, expr,
                    SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess))
                return false;


            // An argument that contains any invocation is skipped, since two evaluations of a call
            // may yield different objects.
            if (arg.Expression.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>().Any())
                return false;

            if (arg.Expression.IsKind(SyntaxKind.NullLiteralExpression))
                return false;

            var parameter = methodSmb.Parameters.Single();
            var paramNameInUpper = parameter.Name.ToUpper();

            if (node.IsInsideUnitTestMarked(model))
                return false;

            if (methodSmb.Name.StartsWith("On") && ExceptionParamsNames.Contains(paramNameInUpper))
                return false;

            if (IsMethodContainsExceptionNames(node))
                return false;

            if (parameter.RefKind != RefKind.None)
                return false;

            // For example, a method named CopyFrom passes SearchSubWord with "Copy", so its level
            // goes through IncreaseWarningLevel.
            if (HighLevelWords.Any(p => SyntaxNodeUtils.SearchSubWord(methodSmb.Name, p)))
                SyntaxNodeUtils.IncreaseWarningLevel(ref level);

            // The null-conditional operators leave the names null when the access could not be
            // split.
            methodName = method?.GetNormalizedText();
            objName = expr?.GetNormalizedText();

            return true;
        }

        private bool IsMethodContainsExceptionNames(InvocationExpressionSyntax node)
        {
            // Climbs to the nearest enclosing local, field, property or expression statement, and
            // falls back to the invocation itself when none is found.
            var fullExpr = (node
                                .UpToKind(SyntaxKind.LocalDeclarationStatement,
                                    SyntaxKind.FieldDeclaration,
                                    SyntaxKind.PropertyDeclaration,
                                    SyntaxKind.ExpressionStatement)
                            ?? node).ToString().ToUpper();

            return ExceptionWords.Any(fullExpr.Contains);
        }
    }
}
