/*
 * Reports string concatenations without a separator whose values reach an argument marked as an
 * SQL injection target. Invocations, explicit and implicit object creations, and assignments to
 * properties are visited. When the target has an annotation, its annotated argument indices are
 * checked directly. Otherwise each argument's virtual values are searched for an
 * SQL-injection-target annotation. Each concatenation found becomes an ordered list of positions
 * reported under V3187.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3187CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule,
    IVisitAssignmentExpressionRule, IVisitImplicitObjectCreationExpressionRule
    {


        public string ErrorCode => "V3187";

        public uint Level => 1;

        public uint CWEId => 0;

        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.InterproceduralAnalysis;

        /// <summary>
        /// A method annotation selects the direct path. Without one, the interprocedural path looks
        /// for SQL-target annotations carried by the argument values themselves.
        /// </summary>
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var annotation = model.GetMethodAnnotation(node);

            if (annotation != null)
                ApplyRule(node, model, visitInfo, annotation.Arguments, results);
            else
                ApplyRuleInterprocedural(node, model, visitInfo, results);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            ProcessObjCreation(model, visitInfo, node, results);
        }

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            ProcessObjCreation(model, visitInfo, node, results);
        }

        /// <summary>
        /// Shared by both creation forms so that `new T(...)` and target-typed `new(...)` are
        /// handled identically.
        /// </summary>
        private void ProcessObjCreation(SemanticModelAdapter model, VisitInfo visitInfo, BaseObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            var annotation = model.GetObjectCreationAnnotation(node, true);

            if (annotation != null)
                ApplyRule(node, model, visitInfo, annotation.Arguments, results);
            else
                ApplyRuleInterprocedural(node, model, visitInfo, results);
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // Only property assignments are checked, so assignments to fields or locals never
            // reach the interprocedural path.
            if (model.GetSymbol(node.Left)?.Kind == SymbolKind.Property)
                ApplyRuleInterprocedural(node, model, visitInfo, results);
        }

        private void ApplyRule(ExpressionSyntax node, SemanticModelAdapter model, VisitInfo visitInfo,
            List<BelraVex.ObmeRix.Analyzer.Core.Annotations.CSharpMethodArgumentAnnotation> argumentAnnotations,
            AnalysisResults results)
        {
            var args = node.GetArgumentExpressions(model, false);

            // Keeps the indices of arguments whose annotation has SqlInjectionTarget set.
            var indices = args.GetAnnotatedArgsIndices(argumentAnnotations, annotation => annotation.SqlInjectionTarget,
                out _);

            foreach (var index in indices)
            {
                // An annotated index can exceed the supplied arguments. For example, index 2 with
                // only two arguments (indices 0 and 1) is skipped instead of throwing.
                if (index >= args.Count)
                    continue;

                var arg = args[index];
                var token = visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken;

                // Every concatenation-without-separator annotation on the argument's reference
                // value produces its own error, with the argument as the query-using site.
                var concatenations = VirtualValuesUtils.GetReferenceVirtualValue(model,
                        visitInfo.ParentContainer, arg, token).FindAnnotations(OriginType.ConcatenationWithoutSeparator);

                foreach (var concatenation in concatenations)
                    AppendError(concatenation.Site, arg, results);
            }
        }

        private void ApplyRuleInterprocedural(ExpressionSyntax node, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            var arguments = node.GetArgumentExpressions(model, false);

            // With no arguments there is nothing that could carry a query, so no virtual values
            // are computed.
            if (arguments.Count == 0)
                return;

            var token = visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken;
            // The container is built once for the node and reused for every argument below.
            var valuesContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node, token)
                .GetVirtualValuesContainer(node);

            foreach (var arg in arguments)
            {
                // Only the first reference virtual value of each argument is examined; other
                // values are ignored.
                var annotatedVirtualValue = VirtualValuesUtils.GetAnnotatedValuesFromArgument(
                    model, valuesContainer, node, arg, token).OfType<ReferenceVirtualValue>().FirstOrDefault();

                var queryAnnotation = annotatedVirtualValue?.FindAnnotation(UtilizationEventType.SQLInjectionTarget);

                // An error needs both an SQL target annotation and at least one concatenation
                // site. The argument is passed as the extra first position so the report starts at
                // the call.
                if (queryAnnotation != null && TryGetAnnotationPositionNodes(annotatedVirtualValue, out var concatenationSites))
                    foreach (var site in concatenationSites)
                        AppendError(site, queryAnnotation.Site, results, arg);
            }
        }

        /// <summary>
        /// Collects concatenation nodes one level deep. If the value at a concatenation's site
        /// carries its own concatenation annotations, their originating nodes replace the outer
        /// one. Returns false when no annotation list exists or nothing was collected.
        /// </summary>
        private bool TryGetAnnotationPositionNodes(ReferenceVirtualValue virtualValue, out List<SyntaxNode> positionNodes)
        {
            positionNodes = new List<SyntaxNode>();

            var concatenationAnnotations = virtualValue?.FindAnnotations(OriginType.ConcatenationWithoutSeparator);

            if (concatenationAnnotations == null)
                return false;

            foreach (var concatenationAnnotation in concatenationAnnotations)
            {
                var valueAnnotations = concatenationAnnotation?.ValueAtSite?.FindAnnotations(OriginType.ConcatenationWithoutSeparator);

                if (valueAnnotations != null && valueAnnotations.Any())
                {
                    positionNodes.AddRange(valueAnnotations.Select(ann => ann.OriginatingNode));
                }
                else
                    positionNodes.Add(concatenationAnnotation.OriginatingNode);
            }

            return positionNodes.Any();
        }

        private void AppendError(SyntaxNode concatenationSite, SyntaxNode sqlQueryUsingSite, AnalysisResults results, SyntaxNode interprocNode = null)
        {
            var positions = GetPositions(concatenationSite, sqlQueryUsingSite, interprocNode);

            results.AppendError(this, positions, AnalyzerResources.V3187Message);
        }

        /// <summary>
        /// Builds report positions in order: the optional interprocedural node, then the
        /// concatenation parts, then the query-using site.
        /// </summary>
        private IEnumerable<SyntaxNode> GetPositions(SyntaxNode concatenationSite, SyntaxNode sqlQueryUsingSite, SyntaxNode interprocNode = null)
        {
            List<SyntaxNode> positions;

            // A binary concatenation split across lines is reported by its two joined operands
            // rather than as a whole. For example, `"SELECT *" +` on one line and `"FROM t"` on
            // the next gives the last left operand, `"FROM t"`, and the using site.
            if (concatenationSite is BinaryExpressionSyntax binaryExpressionSyntax &&
                binaryExpressionSyntax.Left.GetEndingLineNumber() < binaryExpressionSyntax.Right.GetLineNumber())
            {
                positions = new List<SyntaxNode>(4);

                if (interprocNode != null)
                    positions.Add(interprocNode);

                // For a left side `a + b + c` this yields `c`, the operand actually adjacent to
                // the right side.
                positions.Add(GetRightmostExpression(binaryExpressionSyntax.Left));
                positions.Add(binaryExpressionSyntax.Right);
                positions.Add(sqlQueryUsingSite);
            }
            else
            {
                positions = new List<SyntaxNode>(3);

                if (interprocNode != null)
                    positions.Add(interprocNode);

                positions.Add(concatenationSite);
                positions.Add(sqlQueryUsingSite);
            }

            return positions;
        }

        private ExpressionSyntax GetRightmostExpression(ExpressionSyntax expr)
        {

            // Parentheses are skipped only for the test. A non-addition expression is returned as
            // given, so `(x)` comes back with its parentheses.
            if (expr.SkipParenthesize() is BinaryExpressionSyntax binExpr && binExpr.IsKind(SyntaxKind.AddExpression))
                return GetRightmostExpression(binExpr.Right);

            return expr;
        }
    }
}
