/*
 * Flags assignments that subtract an anonymous function from an event, or from a delegate field
 * linked to an event. VisitAssignmentExpression passes each assignment to ApplyRule. ApplyRule
 * accepts a delegate-typed left side that is either an event or one of the fields the base class's
 * GetUnderlyingEventFields yields for events gathered from the field's containing type.
 * ContainsAnonymousSubstractions then picks the subtracted operands, and
 * ContainsAnonymousDelegates searches them for a lambda or anonymous method, either bare or
 * wrapped in a delegate constructor.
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

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    [CSharpRuleName("V3084")]
    [RuleAnalyzerType(EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General)]
    [Level(DiagnosticLevel.Level.Level1)]
    public class V3084CSharpRule : EventCSharpRuleBase,
        ISingleErrorCodeRule,
        IVisitAssignmentExpressionRule
    {
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General;

        public string ErrorCode => "V3084";

        public uint Level { get; } = 1;

        public uint CWEId { get; } = 0;


        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            int line;
            string varName;
            // ApplyRule fills line only on a hit, so the error carries that single line and the
            // left-side symbol name.
            if (ApplyRule(node, model, out line, out varName))
                results.AppendError(this, new List<int>() { line }, string.Format(AnalyzerResources.V3084Message, varName));
        }

        private bool ApplyRule(AssignmentExpressionSyntax assignment, SemanticModelAdapter model, out int line, out string name )
        {
            // These defaults are returned on every miss. The name is set once the left symbol is
            // known, even when the result is false.
            line = -1;
            name = string.Empty;
            // Only delegate-typed targets matter: a non-delegate target, or one the model cannot
            // type, stops here.
            var type = model.GetTypeSymbol(assignment.Left);
            if (type == null || type.TypeKind != Microsoft.CodeAnalysis.TypeKind.Delegate)
                return false;
            var leftSymbol = model.GetSymbol(assignment.Left);
            if (leftSymbol == null)
                return false;
            name = leftSymbol.Name;
            //anonymouse delegates and substractions
            if (leftSymbol.Kind == SymbolKind.Event)
                return ContainsAnonymousSubstractions(model, assignment, out line);
            else if (leftSymbol.Kind == SymbolKind.Field)
            {
                // A field is checked only if it matches one of the fields tied to collected
                // events; a plain delegate field with no such event returns false.
                if (leftSymbol.ContainingType == null)
                    return false;
                var events = GetEventsFromTypeAndChildren(leftSymbol.ContainingType);
                var underlyingFields = GetUnderlyingEventFields(events, model, ExplicitEventOptions.AllAccessors);
                if (underlyingFields.Any(symbol => symbol.EqualsSymbol(leftSymbol)))
                    return ContainsAnonymousSubstractions(model,assignment, out line);
            }
            return false;
        }

        /// <summary>
        /// Only two assignment shapes are covered; `+=` or any other kind falls through to false
        /// with line -1.
        /// </summary>
        private bool ContainsAnonymousSubstractions(SemanticModelAdapter model, AssignmentExpressionSyntax assignment, out int line)
        {
            //callbak -= () => { }; will be detected here
            if (assignment.Kind() == SyntaxKind.SubtractAssignmentExpression)
                return ContainsAnonymousDelegates(model,assignment.Right, out line);
            //callback = callback - (() => { }); will be detected here
            if (assignment.Kind() == SyntaxKind.SimpleAssignmentExpression)
            {
                // DescendantNodesAndSelf also reaches nested subtractions, so `cb = a - x - (() =>
                // {})` checks the outer node first, then `a - x`; the first match wins.
                foreach (var node in assignment.Right.DescendantNodesAndSelf().Where(node => node.Kind() == SyntaxKind.SubtractExpression || node.Kind() == SyntaxKind.SubtractAssignmentExpression))
                {
                    // dynamic resolves Right at run time because a match is either a
                    // BinaryExpressionSyntax or an AssignmentExpressionSyntax, and these share no
                    // base type with that property.
                    if (ContainsAnonymousDelegates(model,((dynamic)node).Right, out line))
                        return true;
                }
            }
            line = -1;
            return false;
        }

        //there could be delegate creation, lambda, anonymous methods
        private bool ContainsAnonymousDelegates(SemanticModelAdapter model, ExpressionSyntax expression, out int line)
        {
            // The predicate stops descent below object creations, invocations and anonymous
            // functions, but still yields those nodes. So `(() => {})` in parentheses is found,
            // while a lambda passed to a method call is not.
            var nodes = expression.DescendantNodesAndSelf(node =>
                !(node is ObjectCreationExpressionSyntax) &&
                !(node is InvocationExpressionSyntax) &&
                !(node is AnonymousFunctionExpressionSyntax));

            var anonymousFuncNode = nodes.Where(node =>
                node is AnonymousFunctionExpressionSyntax).FirstOrDefault();
            if (anonymousFuncNode != null)
            {
                // The line reported is where the anonymous function ends, which for a multi-line
                // body is its closing brace.
                line = anonymousFuncNode.GetEndingLineNumber();
                return true;
            }

            //delegate creation
            foreach (var objectNode in nodes.OfType<ObjectCreationExpressionSyntax>())
            {
                var symbol = model.GetTypeSymbol(objectNode);
                if (symbol == null || symbol.TypeKind != TypeKind.Delegate)
                    continue;
                // Only a delegate constructor with exactly one argument is followed, recursively,
                // so `new EventHandler((s, e) => {})` is caught through its lambda.
                if (objectNode?.ArgumentList?.Arguments.Count == 1
                    && ContainsAnonymousDelegates(model, objectNode.ArgumentList.Arguments.First().Expression, out line))
                    return true;
            }

            line = -1;
            return false;
        }
    }
}
