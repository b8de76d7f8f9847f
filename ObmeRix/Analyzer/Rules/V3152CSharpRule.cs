/*
 * Reports divisions and modulo operations whose divisor carries a ComparedToZero annotation but
 * whose computed value range still includes zero, matching CWE-369, division by zero. Divisors
 * written directly in `/`, `%`, `/=` and `%=` go through ApplyRule3152. Invocation arguments,
 * object-creation arguments and values assigned to properties go through CheckArguments, which
 * needs a Division annotation whose originating node lies inside that call or assignment. Both
 * paths collect source positions and pass them to AppendError, which picks the message by case.
 * VisitIfStatement hands AppendError to the base class's after-if check as its reporting callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3152CSharpRule :
		CompareWithZeroBaseRule,
		ISingleErrorCodeRule,
		IVisitBinaryExpressionRule,
		IVisitAssignmentExpressionRule,
		IVisitIfStatementRule,
		IVisitInvocationExpressionRule,
		IVisitObjectCreationExpressionRule
	{
		public const string errorCode = "V3152";

		#region IRuleInfo
		public AnalyzerType AnalyzerType => AnalyzerType.General;
		public string ErrorCode => errorCode;
		public uint Level => 2;
		public uint CWEId => 369U;

		#endregion

		public void VisitBinaryExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			BinaryExpressionSyntax node,
			AnalysisResults results)
		{
			// Only the right operand, the divisor, is analysed; the dividend is ignored.
			if (node.Kind() == SyntaxKind.DivideExpression ||
				node.Kind() == SyntaxKind.ModuloExpression)
				ApplyRule3152(model, visitInfo, node.Right, results);
		}

		public void VisitIfStatement(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			IfStatementSyntax node,
			AnalysisResults results)
		{
			// The base-class check runs after the whole if statement's subtree has been visited,
			// and reports through this class's AppendError.
			visitInfo.AfterNodeVisit += (e, x) =>
			{
				AfterIfStatementCheckError(x, false, AppendError);
				return;
			};
		}

		public void VisitAssignmentExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			AssignmentExpressionSyntax node,
			AnalysisResults results)
		{
			if (node.Kind() == SyntaxKind.DivideAssignmentExpression ||
				node.Kind() == SyntaxKind.ModuloAssignmentExpression)
				ApplyRule3152(model, visitInfo, node.Right, results);

			// A property setter is handled like a call. The left side stands in for the
			// invocation, and argNum -1 makes CheckArguments report the InterProcProp case.
			if (model.GetSymbol(node.Left)?.Kind == SymbolKind.Property)
				CheckArguments(model, visitInfo, node.Right, node.Left, -1);
		}

		public void VisitInvocationExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			InvocationExpressionSyntax node,
			AnalysisResults results)
		{
			if (node.ArgumentList == null)
				return;

			// Argument numbers are 1-based because AppendError turns them into ordinals, so the
			// second argument is reported as number 2.
			for (int i = 0; i < node.ArgumentList.Arguments.Count; i++)
			{
				CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i + 1);
			}
		}

		public void VisitObjectCreationExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			ObjectCreationExpressionSyntax node,
			AnalysisResults results)
		{
			if (node.ArgumentList == null)
				return;

			for (int i = 0; i < node.ArgumentList.Arguments.Count; i++)
			{
				CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i + 1);
			}
		}

		private void CheckArguments(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			ExpressionSyntax argument,
			ExpressionSyntax invocation,
			int argNum)
		{
			// Virtual values are computed at the call node, so argument annotations reflect what
			// happens inside the called code.
			var virtualValuesContainer = VirtualValuesFinder.Create(
				model,
				visitInfo.ParentContainer,
				invocation,
				visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
				.GetVirtualValuesContainer(invocation);

			var integerVirtualValue = VirtualValuesUtils.GetAnnotatedValuesFromArgument(
				model,
				virtualValuesContainer,
				invocation,
				argument,
				visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
				.OfType<IntegerVirtualValue>()
				.FirstOrDefault();

			var divided = integerVirtualValue?.FindAnnotation(UtilizationEventType.Division);
			var compared = integerVirtualValue?.FindAnnotation(UtilizationEventType.ComparedToZero);

			// Both a division use and a zero comparison must be recorded on the same integer
			// value, or nothing is reported.
			if (divided == null ||
				compared == null ||
				integerVirtualValue == null)
				return;

			if (!(divided.ValueAtSite is IntegerVirtualValue dividedInterger))
				return;

			// Reports only when the value seen at the division site can still be zero.
			if (!dividedInterger.IsInRange(BigInteger.Zero))
				return;

			// Zero comparisons inside a for-loop condition are not reported.
			if (IsNodeInForCondition(compared.Site))
				return;

			// The division must originate within this call or assignment node; annotations from
			// unrelated divisions are ignored.
			if (!invocation.Contains(divided.OriginatingNode))
				return;

			var correctOriginNode = GetCorrectOriginNode(compared, invocation, integerVirtualValue);
			var positions = AnalysisResults.GetPositionsOfNodes(correctOriginNode, argument, divided.Site, compared.Site);

			// Node order matters to AppendError: lines[0] is the origin line, lines[1] the
			// comparison line, nodes[1] drives the level bump, and nodesList[2] supplies the
			// argument text.
			AppendError(visitInfo.Results, (argNum < 0) ? AnalyzeInfo.InterProcProp : AnalyzeInfo.InterProcMethod, argNum,
				positions, correctOriginNode, compared.OriginatingNode, argument);
		}

		private void ApplyRule3152(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			ExpressionSyntax node,
			AnalysisResults results)
		{
			var nodeValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node);
			var compared = nodeValue
				.FindAnnotations(UtilizationEventType.ComparedToZero)
				.LastOrDefault(x => x.OriginatingNode.GetLineNumber() < node.GetLineNumber());

			if (compared == null)
				return;

			var correctOriginNode = GetCorrectOriginNode(compared, node, nodeValue);
			if (IsNodeInForCondition(correctOriginNode))
				return;

			// A divisor containing any ?: expression is skipped entirely.
			if (node.DescendantNodesAndSelf().Any(x => x is ConditionalExpressionSyntax))
				return;

			if (!(nodeValue.IsInRange(BigInteger.Zero)))
				return;

			var positions = AnalysisResults.GetPositionsOfNodes(node, correctOriginNode, compared.Site);
			// A single known value (zero) gives the general message; a range that merely includes
			// zero gives the range message. Here lines[0] is the divisor line and lines[1] is the
			// origin line.
			AppendError(results, (nodeValue.IsSingleValue) ? AnalyzeInfo.GeneralCase : AnalyzeInfo.ZeroInRangeCase,
				null, positions, node, correctOriginNode);
		}

		private bool AppendError(AnalysisResults results, AnalyzeInfo analyzeInfo, int? argNum,
			IEnumerable<SourceFilePosition> positions, params SyntaxNode[] nodes)
		{
			// Returns false without reporting if any node is null.
			if (analyzeInfo == AnalyzeInfo.NotAnalize || nodes.Any(x => x == null))
				return false;

			// Parentheses, casts and `as` are stripped only for the printed node text; line
			// numbers are taken from the unstripped nodes.
			var nodesList = nodes.Select(x => x.SkipParenthesizeCastAndAs()).ToList();
			string message = null;
			string messageVerb = null;
			var level = Level;
			var lines = nodes.Select(x => x.GetLineNumber()).ToList();
			switch (analyzeInfo)
			{
				case AnalyzeInfo.GeneralCase:
					message = string.Format(
					   AnalyzerResources.V3152Message,
					   lines[0],
					   lines[1]);

					messageVerb = string.Format(
						AnalyzerResources.V3152MessageVerbose,
						nodesList[0].GetNormalizedText(),
						lines[0],
						lines[1]);
					break;
				case AnalyzeInfo.ZeroInRangeCase:
					message = string.Format(
					   AnalyzerResources.V3152MessageRanges,
					   lines[0],
					   lines[1]);

					messageVerb = string.Format(
						AnalyzerResources.V3152MessageRangesVerbose,
						nodesList[0].GetNormalizedText(),
						lines[0],
						lines[1]);
					break;
				case AnalyzeInfo.InterProcMethod:
					// In this case argNum always comes from CheckArguments as a positive 1-based
					// index.
					var ord = EnvironmentUtils.GetOrdinal((ulong)argNum);
					message = string.Format(
					   AnalyzerResources.V3152MessageMethod,
					   ord,
					   lines[0],
					   lines[1]);

					messageVerb = string.Format(
						AnalyzerResources.V3152MessageMethodVerbose,
						ord,
						nodesList[2].GetNormalizedText(),
						lines[0],
						lines[1]);
					break;
				case AnalyzeInfo.InterProcProp:
					message = string.Format(
					   AnalyzerResources.V3152MessageProp,
					   lines[0],
					   lines[1]);

					messageVerb = string.Format(
						AnalyzerResources.V3152MessagePropVerbose,
						nodesList[2].GetNormalizedText(),
						lines[0],
						lines[1]);
					break;
				default:
					// Any other AnalyzeInfo value is treated as a programming error.
					throw new Exception("Rule 3152: not suppoted case in AnalyzeInfo");
			}

			// The warning level is raised when the second node contains a binary expression with a
			// literal 0 operand, such as `x != 0`.
			if (nodes[1].DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>()
				.Any(x => x.Left.IsZeroLiteral() || x.Right.IsZeroLiteral()))
				SyntaxNodeUtils.IncreaseWarningLevel(ref level);

			results.AppendError(this, positions, message, messageVerb, level);
			return true;
		}
	}
}
