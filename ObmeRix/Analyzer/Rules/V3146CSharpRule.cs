/*
 * Reports dereferences of reference values whose tracked origin is a default null value, whether
 * the dereference is direct (member or element access) or happens inside a call, constructor or
 * property setter that receives the value. Member and element access visits go through
 * ApplyRule3146, which inspects the tracked value of the accessed expression. Invocation, object
 * creation and property assignment visits go through CheckArguments, which looks for a dereference
 * annotation tied to each argument. Both paths add reported expressions to TargetNodes, and
 * ApplyRule3146 skips expressions that refer to a variable already in that list. Messages name the
 * null origin, shortened by GetMaxName.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// TargetNodes is instance state, so what one visit records affects every later visit made
    /// through the same rule object.
    /// </summary>
    public class V3146CSharpRule : ISingleErrorCodeRule, IVisitMemberAccessExpressionRule, IVisitAssignmentExpressionRule, IVisitElementAccessExpressionRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule
    {
        public const string errorCode = "V3146";
        public string ErrorCode => errorCode;
        public uint   Level     => 2;
        public uint   CWEId     => 476;
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        /// <summary>
        /// Names at or above this many characters are cut down to their last member name or called
        /// expression.
        /// </summary>
        private const int MaxLettersForSite = 30;
        /// <summary>
        /// Filled by both reporting paths but read only in ApplyRule3146, where it suppresses
        /// repeat reports on the same variable.
        /// </summary>
        private List<SyntaxNode> TargetNodes { get; } = new List<SyntaxNode>();

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // Only property targets are checked, and the value is treated like an argument; -1
            // tells CheckArguments to use the property wording instead of an argument ordinal.
            if (model.GetSymbol(node.Left)?.Kind != SymbolKind.Property)
                return;

            CheckArguments(model, visitInfo, node.Right, node.Left, -1);
        }

        public void VisitElementAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, ElementAccessExpressionSyntax node, AnalysisResults results)
        {
            ApplyRule3146(model, visitInfo, node.Expression, results);
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (node.ArgumentList == null)
                return;

            // Arguments are numbered from 1, so the first argument gets argNum 1 and its ordinal
            // from EnvironmentUtils.GetOrdinal.
            for (int i = 0; i < node.ArgumentList.Arguments.Count; i++)
                CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i + 1);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            if (node.ArgumentList == null)
                return;

            for (int i = 0; i < node.ArgumentList.Arguments.Count; i++)
                CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i + 1);
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            // IsExtesion also outputs the value it found, which is used by the check below.
            if (NullDerefRuleBase.IsExtesion(model, visitInfo, node, out var virtualValue1))
                return;

            if (TypeUtils.IsNullableMember(model, node))
                return;

            // A found value without a DefaultNullValue origin is skipped; when no value was found,
            // ApplyRule3146 computes its own.
            if (virtualValue1 != null && !virtualValue1.ContainsAnnotation(OriginType.DefaultNullValue))
                return;

            ApplyRule3146(model, visitInfo, node.Expression, results);
        }

        private void ApplyRule3146(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expression, AnalysisResults results)
        {
            var virtualValue1 = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression, true);

            if (expression.IsInsideUnitTestMarked(model))
                return;

            // Parentheses, casts and as are stripped from both nodes, so `(x)` or `x as T` matches
            // an earlier report on `x`.
            if (TargetNodes.Any(x =>
                SyntaxNodeUtils.AreNodesTheSameVariable(model, x.SkipParenthesizeCastAndAs(),
                    expression.SkipParenthesizeCastAndAs())))
            {
                return;
            }

            // Only values in the Set state that may be null go on to be reported.
            if (virtualValue1.State != VirtualState.Set)
                return;

            if (virtualValue1.isNullOrPotentialNull == false)
                return;

            // The annotation's Site is the node where the default null originated; it appears in
            // the message and in the reported positions.
            var pointerAnnotation = virtualValue1.FindAnnotation(OriginType.DefaultNullValue);
            if (pointerAnnotation == null)
                return;

            if (NullDerefRuleBase.CheckConnectedVariablesException(virtualValue1, expression, true))
                return;

            // Recorded before the message is built, so later accesses to the same variable are not
            // reported again.
            TargetNodes.Add(expression);

            var maxName = GetMaxName(pointerAnnotation.Site, MaxLettersForSite);
            string message;
            string verboseMessage = string.Empty;

            uint warningLevel = Level;
            // When the dereferenced expression is itself the origin, the warning level is raised
            // and the short message is used.
            if (pointerAnnotation.Site == expression)
            {
                SyntaxNodeUtils.IncreaseWarningLevel(ref warningLevel);
                message = string.Format(AnalyzerResources.V3146Message, maxName);
            }
            else if (expression is InvocationExpressionSyntax)
            {
                // For a call result, the message names the call as well as the origin.
                var calledName = GetMaxName(expression, MaxLettersForSite);
                message = string.Format(AnalyzerResources.V3146MessageMethodAtSite, calledName, maxName);
            }
            else
            {
                message = string.Format(AnalyzerResources.V3146Message, maxName);
                var useName = GetMaxName(expression, MaxLettersForSite);
                verboseMessage = string.Format(AnalyzerResources.V3146MessageVerbose, useName, maxName);
            }

            // The use is listed first and the null origin second.
            results.AppendError(this, AnalysisResults.GetPositionsOfNodes(new SyntaxNode[] { expression, pointerAnnotation.Site }), message,
                verboseMessage, warningLevel);
        }

        private void CheckArguments(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax argument, ExpressionSyntax invocation, int argNum)
        {
            if (invocation.IsInsideUnitTestMarked(model))
                return;

            // The finder is built at the invocation node, so the values it gives reflect the state
            // at that call.
            var finder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocation,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

            // Only the first reference value among the annotated values is examined.
            var value = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, finder.GetVirtualValuesContainer(invocation),
                invocation, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).OfType<ReferenceVirtualValue>().FirstOrDefault();

            var referenceAnnotation = value?.FindAnnotation(OriginType.DefaultNullValue);

            if (referenceAnnotation == null)
                return;

            // A Dereference annotation bound to this argument shows that the receiving code
            // dereferences it; ValueAtSite is the value at that point.
            var usageContract = value?.FindAnnotation(UtilizationEventType.Dereference, argument);

            if (usageContract == null)
                return;

            var argValue = usageContract.ValueAtSite;
            if (argValue == null || !argValue.ContainsAnnotation(OriginType.DefaultNullValue))
                return;

            // With an Undefined contract, the argument is reported only if it contains an
            // invocation: `Foo(x)` stops here, while `Foo(Get())` continues.
            if (VirtualValuesUtils.GetReferenceVirtualValue(model, finder.GetVirtualValuesContainer(invocation), argument).ContractType == ContractType.Undefined)
            {
                if(!argument.DescendantNodesAndSelf().Any(x => x is InvocationExpressionSyntax))
                {
                    return;
                }
            }

            if (NullDerefRuleBase.CheckConnectedVariablesException(value, argument, true))
                return;

            var argumentType = model.GetTypeSymbol(argument);

            // A missing type counts as not a reference type, because the comparison is with true.
            if (argumentType?.IsReferenceType != true)
                return;

            TargetNodes.Add(argument);

            string methodInfo, verboseMessage;
            var refName = GetMaxName(referenceAnnotation.Site, MaxLettersForSite);
            // Negative argNum marks a property assignment, whose messages take the whole
            // assignment text instead of an ordinal.
            if (argNum < 0)
            {
                methodInfo = string.Format(AnalyzerResources.V3146MessageProp, refName);
                verboseMessage = string.Format(AnalyzerResources.V3146MessagePropVerbose, invocation.GetNormalizedText(), refName);
            }
            else
            {
                var ordinal = EnvironmentUtils.GetOrdinal((ulong) argNum);
                methodInfo = string.Format(AnalyzerResources.V3146MessageMethod, ordinal, refName);
                verboseMessage = string.Format(AnalyzerResources.V3146MessageMethodVerbose, ordinal, argument.GetNormalizedText(), refName);
            }

            // Three positions are reported: the argument, the site where it is dereferenced, and
            // the site where the null originated.
            visitInfo.Results.AppendError(this, AnalysisResults.GetPositionsOfNodes(new SyntaxNode[] { argument, usageContract.Site, referenceAnnotation.Site }), methodInfo, verboseMessage);
        }

        /// <summary>
        /// Text shorter than maxLetters is returned unchanged. Longer text is shortened
        /// recursively: `veryLongReceiverName.SomeProperty` (33 characters) becomes `SomeProperty`,
        /// and an invocation is reduced to the expression it calls, which may then be shortened
        /// further. Other node kinds keep their full text.
        /// </summary>
        private string GetMaxName(SyntaxNode node, int maxLetters = MaxLettersForSite)
        {
            var maxName = node.SkipParenthesizeCastAndAs().GetNormalizedText();

            if (maxName.Length < maxLetters)
                return maxName;

            if (node is MemberAccessExpressionSyntax memberAccess)
                return GetMaxName(memberAccess.Name, maxLetters);

            if (node is InvocationExpressionSyntax memberCall)
                return GetMaxName(memberCall.Expression, maxLetters);

            return maxName;
        }

    }
}
