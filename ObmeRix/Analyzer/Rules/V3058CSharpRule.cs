/*
 * Reports duplicated keys in dictionary-like objects in two places. The first is the initializer
 * of a `new` expression that is either assigned with plain `=` or used as a variable's initial
 * value. The second is the invocation statements of a block. For blocks, the helper collects the
 * points where each map is re-created and turns them into statement ranges; each range is scanned
 * on its own for that map. Maps with no ranges are scanned across the whole block, and if no map
 * has ranges the block is scanned in one pass. Every duplicate group becomes one error whose
 * message is built from the duplicated key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V3058CSharpRule : ISingleErrorCodeRule, IVisitAssignmentExpressionRule,
                                          IVisitVariableDeclaratorRule, IVisitBlockRule
    {
        #region Public members

        public string ErrorCode => "V3058";
        public uint Level => 1;
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public uint CWEId => 462;


        /// <summary>
        /// Proceeds only for a plain `=` whose left side's type passes the IDictionary check and
        /// whose right side is an explicit `new` expression. Its initializer entries are then
        /// evaluated and grouped by duplicated key.
        /// </summary>
        public void VisitAssignmentExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            var expr = node.Left;
            
            if (expr is null)
                return;

            var assignRightExpr = node.Right;

            // Compound operators such as `+=` are ignored, so only a plain replacement of the map
            // is analyzed.
            if (node.OperatorToken.Kind() != SyntaxKind.EqualsToken)
                return;
            
            var computedValues = new List<ComputedExpr>();

            var exprTypeSymbol = model.GetTypeSymbol(expr);

            if (!MapKeyDuplicationRuleUtils.IsImplementIDictionary(model, exprTypeSymbol))
                return;

            if (!(assignRightExpr is ObjectCreationExpressionSyntax objectCreationExpr))
                return;

            var initializerExpr = objectCreationExpr.Initializer;
            
            MapKeyDuplicationRuleUtils.AccumulateComputedValues(model, initializerExpr, computedValues);
            
            // Passes along whether the created type's first type argument is `object` or
            // `System.Enum`.
            var duplicatedIssues = MapKeyDuplicationRuleUtils.GetDuplicatedIssues(model, computedValues, KeyTypeIsObjectOrEnum(model, objectCreationExpr));

            foreach (var duplicatedMapKey in duplicatedIssues.Keys)
            {
                var duplicatedExprGroup = duplicatedIssues[duplicatedMapKey];
                
                // Each key of the returned dictionary becomes the message argument, and its
                // expression group is reported as a single error.
                results.AppendError(this, duplicatedExprGroup, IssueFmtMessage(duplicatedMapKey));
            }
        }

        public void VisitBlock(SemanticModelAdapter model,
            Core.Walkers.VisitInfo visitInfo,
            BlockSyntax node,
            AnalysisResults results)
        {
            // An array is used so the ranged FindIssues overload can index statements by position.
            var statements = node.Statements.ToArray();
            var mapToReallocationsMap = MapKeyDuplicationRuleUtils.GetMapReallocations(model, statements);
            var mapToRangesMap        = MapKeyDuplicationRuleUtils.GetRangeMapGroup(mapToReallocationsMap);

            // When no map has re-creation ranges, the else branch scans the whole block in one
            // pass with no per-map filter.
            if (mapToRangesMap.Count > 0)
            {
                foreach (var mapInstance in mapToRangesMap.Keys)
                {
                    var mapRanges = MapKeyDuplicationRuleUtils.GenerateReallocationRanges(
                        mapToRangesMap[mapInstance]);

                    if (mapRanges.Count <= 0)
                        continue;
                    
                    // Closes the tail after the last re-creation. For example, ranges (0,3) and
                    // (3,7) in a 10-statement block gain (7,10), so statements 7 to 9 are checked
                    // too.
                    var lastRange = Tuple.Create(mapRanges[mapRanges.Count - 1].Item2, statements.Length);
                    
                    mapRanges.Add(lastRange);
                    
                    mapRanges.ForEach(reallocation =>
                    {
                        // Each range is scanned only for this map instance, so keys added before
                        // and after a re-creation are not compared with each other.
                        FindIssues(model, results, reallocation.Item1, reallocation.Item2, statements, mapInstance);
                    });
                }

                // Maps that are never re-created in this block are checked over the whole block.
                var otherMapBehaviors = new Dictionary<string, List<MapComputedBehavior>>();

                foreach (var statement in statements)
                {
                    // Only the first invocation that is a direct child of the statement is taken,
                    // as in `m.Add(k, v);`. Calls nested deeper, for example inside an `if` body
                    // or a declaration's initializer, are not gathered.
                    var invokeExpr = statement.ChildNodes().OfType<InvocationExpressionSyntax>().FirstOrDefault();

                    if (invokeExpr is not null)
                        MapKeyDuplicationRuleUtils.AccumulateComputedValues(model, invokeExpr, otherMapBehaviors);
                }

                // Maps that already have ranges are excluded here, since they were checked range
                // by range above and would otherwise be reported twice.
                AppendGroupedErrors(results, otherMapBehaviors
                    .Where(mapBehavior => !mapToRangesMap.Keys.Contains(mapBehavior.Key))
                    .Select(mapBehavior => MapKeyDuplicationRuleUtils.GetDuplicatedIssues(mapBehavior.Value))
                    .ToList());
            }
            else
                FindIssues(model, results, node.Statements);
        }

        /// <summary>
        /// Follows the same path as VisitAssignmentExpression, but the IDictionary check uses the
        /// type of the initializer value rather than the declared variable. Declarators without an
        /// initializer return early.
        /// </summary>
        public void VisitVariableDeclarator(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, VariableDeclaratorSyntax node, AnalysisResults results)
        {
            if (node.Initializer?.Value is null)
                return;

            var initializerTypeSymbol = model.GetTypeSymbol(node.Initializer.Value);
            
            if(!MapKeyDuplicationRuleUtils.IsImplementIDictionary(model, initializerTypeSymbol))
                return;

            if (!(node.Initializer.Value is ObjectCreationExpressionSyntax objectCreationExpr))
                return;

            var computedValues = new List<ComputedExpr>();
            var initializerExpr = objectCreationExpr.Initializer;
            
            MapKeyDuplicationRuleUtils.AccumulateComputedValues(model, initializerExpr, computedValues);
            
            var duplicatedIssues = MapKeyDuplicationRuleUtils.GetDuplicatedIssues(model, computedValues, KeyTypeIsObjectOrEnum(model, objectCreationExpr));

            foreach (var duplicatedMapKey in duplicatedIssues.Keys)
            {
                var duplicatedExprGroup = duplicatedIssues[duplicatedMapKey];
                
                results.AppendError(this, duplicatedExprGroup, IssueFmtMessage(duplicatedMapKey));
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Takes the first generic name under the creation expression in document order, which for
        /// `new Dictionary&lt;object, int&gt; { ... }` is the type itself, and reads its first type
        /// argument. That gives true for `object` or `System.Enum` keys, false for `string`, and
        /// false when there is no generic name, no argument or no resolvable symbol.
        /// </summary>
        private bool KeyTypeIsObjectOrEnum(SemanticModelAdapter model, ObjectCreationExpressionSyntax objectCreationExpr)
        {
            var mapTypeArgumentSyntax = objectCreationExpr
                .DescendantNodes()
                .OfType<GenericNameSyntax>()
                .FirstOrDefault();

            if (mapTypeArgumentSyntax == null)
                return false;

            var mapkeyTypeSyntax = mapTypeArgumentSyntax.TypeArgumentList.Arguments.FirstOrDefault();

            if (mapkeyTypeSyntax == null)
                return false;
            
            var mapkeyTypeSymbol = model.GetTypeSymbol(mapkeyTypeSyntax);
            
            if (mapkeyTypeSymbol == null)
                return false;

            var mapKeyExprTypeFullName = mapkeyTypeSymbol.FullName();
            
            return mapKeyExprTypeFullName == typeof(object).FullName || mapKeyExprTypeFullName == typeof(Enum).FullName;
        }

        /// <summary>
        /// Takes the first direct invocation of every statement and groups them by map. It then
        /// asks the helper for duplicated keys per map and reports them all.
        /// </summary>
        private void FindIssues(SemanticModelAdapter model, AnalysisResults results, IEnumerable<StatementSyntax> statements)
        {
            var invokeExprs = statements
                .Select(statementSyntax => statementSyntax.ChildNodes().OfType<InvocationExpressionSyntax>().FirstOrDefault())
                .Where(currentInspection => currentInspection is not null)
                .ToList();
            
            var mapBehaviors = new Dictionary<string, List<MapComputedBehavior>>();


            invokeExprs.ForEach(invokeExpr => MapKeyDuplicationRuleUtils.AccumulateComputedValues(model, invokeExpr, mapBehaviors));

            var duplicatedIssues = new HashSet<string>(mapBehaviors.Keys).Select(mapSymbol =>
            {
                var currentIssue = MapKeyDuplicationRuleUtils.GetDuplicatedIssues(mapBehaviors[mapSymbol]);
                
                return currentIssue;
            }).ToList();
            
            AppendGroupedErrors(results, duplicatedIssues);
        }
        
        /// <summary>
        /// Scans the half-open statement range [lowerBound, upperBound), so (3,7) covers statements
        /// 3 to 6. Invocations are accumulated with the overload that takes mapInstance.
        /// </summary>
        private void FindIssues(SemanticModelAdapter model,
            AnalysisResults results,
            int lowerBound,
            int upperBound,
            IReadOnlyList<StatementSyntax> statements,
            string mapInstance)
        {
            var invokeExprs = new List<InvocationExpressionSyntax> ();

            for (var currentInspectionCode = lowerBound;
                 currentInspectionCode < upperBound;
                 currentInspectionCode++)
            {
                var currentInvokeExpr = statements[currentInspectionCode].ChildNodes().OfType<InvocationExpressionSyntax>().FirstOrDefault();
                
                if(currentInvokeExpr is not null)
                    invokeExprs.Add(currentInvokeExpr);
            }
            
            var mapBehaviors = new Dictionary<string, List<MapComputedBehavior>>();


            invokeExprs.ForEach(invokeExpr => MapKeyDuplicationRuleUtils.AccumulateComputedValues(mapInstance, model, invokeExpr, mapBehaviors));

            var duplicatedIssues = new HashSet<string>(mapBehaviors.Keys).Select(mapSymbol =>
            {
                var currentIssue = MapKeyDuplicationRuleUtils.GetDuplicatedIssues(mapBehaviors[mapSymbol]);
                
                return currentIssue;
            }).ToList();
            
            AppendGroupedErrors(results, duplicatedIssues);
        }
        
        /// <summary>
        /// Each list item maps a key to the expressions that share it; every group is handed to
        /// AppendError in reverse order.
        /// </summary>
        void AppendGroupedErrors(AnalysisResults results, List<IDictionary<string, IEnumerable<ExpressionSyntax>>> duplicatedIssues)
        {
            duplicatedIssues.ForEach(issueMapItem =>
            {
                foreach (var duplicatedMapKey in issueMapItem.Keys)
                {
                    var duplicatedExprGroup = issueMapItem[duplicatedMapKey];

                    results.AppendError(this, duplicatedExprGroup.Reverse<SyntaxNode>(), IssueFmtMessage(duplicatedMapKey));
                }
            });
        }
        
        /// <summary>
        /// Formats the rule's resource message with the duplicated key as its single argument.
        /// </summary>
        static readonly Func<string, string> IssueFmtMessage = (issueItem) => String.Format(AnalyzerResources.V3058Message, issueItem);

        #endregion
    }
}
