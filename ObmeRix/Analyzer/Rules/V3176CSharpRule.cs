/*
 * Flags an &= or |= assignment whose right operand is inferred, from the analyzer's virtual
 * values, to be a constant true or false. A right operand that is a binary expression, even in
 * parentheses, is skipped.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3176CSharpRule : ISingleErrorCodeRule, IVisitAssignmentExpressionRule
	{
		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => "V3176";
		public uint Level { get; } = 2;
		public uint CWEId => 0;

		public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			AssignmentExpressionSyntax node, AnalysisResults results)
		{
			const uint CWEAlwaysTrue = 571;
			const uint CWEAlwaysFalse = 570;

			if (!node.IsKind(SyntaxKind.AndAssignmentExpression) &&
				!node.IsKind(SyntaxKind.OrAssignmentExpression))
			{
				return;
			}

			if (node.Right.SkipParenthesize() is BinaryExpressionSyntax)
			{
				return;
			}

			var virtualValuesContainer = visitInfo.ParentContainer;
			var analyzeData = VirtualValuesFinder.Create(
				model, virtualValuesContainer,
				node.Right, virtualValuesContainer.Walker.TimeoutAndGlobalCancellationToken);

			var visitor = new BooleanVirtualValuesEvaluator(model, node.Right,
				analyzeData.GetVirtualValuesContainer(node));

			var virtualValue = visitor.Evaluate();
			if (!virtualValue.HasValue)
			{
				return;
			}

			// bool.ToString gives "True" or "False", which is lowered for the message; for
			// example, flag |= true yields "|=" and "true" with CWE 571, and a false value selects
			// 570.
			var valueAsString = virtualValue.Value.ToString().ToLower();
			var message = string.Format(AnalyzerResources.V3176Message, node.OperatorToken.Text, valueAsString);
			var verboseMessage = string.Empty;
			var cwe = virtualValue.Value ? CWEAlwaysTrue : CWEAlwaysFalse;

			// A literal operand already shows its value, so the verbose text naming the expression
			// is built only for other operands, including a parenthesized literal.
			if (!(node.Right is LiteralExpressionSyntax))
			{
				verboseMessage = string.Format(
					AnalyzerResources.V3176MessageVerbose,
					node.OperatorToken.Text, node.Right, valueAsString);
			}

			results.AppendError(this, node, message: message,
				verboseMessage: verboseMessage, cwe: cwe);
		}
	}
}
