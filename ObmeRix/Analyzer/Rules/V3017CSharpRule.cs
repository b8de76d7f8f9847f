namespace BelraVex.ObmeRix.Analyzer.Rules
{
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Microsoft.CodeAnalysis.CSharp.Syntax;
	using BelraVex.ObmeRix.Analyzer.Core;
	using BelraVex.ObmeRix.Analyzer.Core.Utils;
	using BelraVex.ObmeRix.Analyzer.Core.Walkers;
	using BelraVex.ObmeRix.Analyzer.Rules.Base;
	using BelraVex.ObmeRix.CommonTypes;

	/// <summary>
	/// Diagnostic V3017CSharpRule that detects a situation when the conditions of a statement are connected to logic or bit operations with an expression from the nested expression
	/// </summary>
	public class V3017CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
	{
		#region Constants

		/// <summary>
		/// Rule diagnostic error code
		/// </summary>
		public const string errorCode = "V3017";

		/// <summary>
		/// Rule diagnostic default level
		/// </summary>
		private const uint defaultLevel = 2;

		#endregion

		#region Implemintation IRule

		/// <summary>
		/// Rule Analyzer Type
		/// </summary>
		public AnalyzerType AnalyzerType
		{
			get { return AnalyzerType.General; }
		}

		/// <summary>
		/// Rule diagnostic error code
		/// </summary>
		public string ErrorCode
		{
			get { return errorCode; }
		}

		#endregion

		#region Implemintation IRuleClass

		/// <summary>
		/// Rule diagnostic level
		/// </summary>
		public uint Level
		{
			get { return defaultLevel; }
		}

		/// <summary>
		/// CWE ID
		/// </summary>
		public uint CWEId
		{
			get
			{
				return 0;
			}
		}

		#endregion

		#region Implemintation IVisitBinaryExpressionRule

		/// <summary>
		/// This fanction is called at the end of a Binary Expression
		/// </summary>
		/// <param name="model">Semantic model for info analisys</param>
		/// <param name="visitInfo">Node context information</param>
		/// <param name="node">Node to analyze</param>
		/// <param name="results">Analysis results collector</param>
		public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
		{
			List<SyntaxNode> errNodes;
			string fisrtOperator;
			string secondOperator;

			if (ApplyRuleV3017(model, node, out errNodes, out fisrtOperator, out secondOperator))
			{
				foreach (var errNode in errNodes)
				{
					results.AppendError(this,
						errNode,
						string.Format(AnalyzerResources.V3017Message, fisrtOperator, secondOperator),
						string.Format(AnalyzerResources.V3017VerboseMessage, errNode.GetNormalizedText(), fisrtOperator, secondOperator));
				}
			}
		}

		/// <summary>
		/// Apply V3017 on the node
		/// </summary>
		/// <param name="model">Semantic model for info analisys</param>
		/// <param name="node">Node to analyze</param>
		/// <param name="errNodes">Error nodes if V3017 is triggered</param>
		/// <param name="fOp">Operator of a node to analyze</param>
		/// <param name="sOp">Operator of an error node</param>
		/// <returns>true if V3017 is triggered</returns>
		private bool ApplyRuleV3017(SemanticModelAdapter model, BinaryExpressionSyntax node, out List<SyntaxNode> errNodes, out string fOp, out string sOp)
		{
			errNodes = new List<SyntaxNode>();
			fOp = sOp = string.Empty;

			// Only logical and bitwise and/or expressions are checked; every other binary kind is
			// ignored.
			if (!InterestedExpressions.Any(p => node.IsKind(p)))
			{
				return false;
			}

			var nodeLeftOperands = new List<ExpressionSyntax>();
			var nodeRightOperands = new List<ExpressionSyntax>();
			SyntaxNodeUtils.ParseBooleanBinaryExpression(model, nodeLeftOperands, nodeRightOperands, node, node.OperatorToken);

			// Any call not known to be reentrant can give a different result each time, so a
			// repeated operand may not be redundant and the whole expression is skipped.
			if (node
				.DescendantNodes()
				.OfType<InvocationExpressionSyntax>()
				.Any(p =>
				{
					var isReentrant = SyntaxNodeUtils.IsReentrantMethod(model, p);
					return isReentrant != true;
				}))
				return false;

			// Only operands wrapped in parentheses can hold a subcondition with the opposite
			// operator, such as the "(a && b)" in "a || (a && b)".
			var parExprs = nodeLeftOperands
							.Where(p => p.Parent.IsKind(SyntaxKind.ParenthesizedExpression))
							.Select(p => p.Parent as ParenthesizedExpressionSyntax)
							.ToList();

			var leftOperands = new List<ExpressionSyntax>();
			var rightOperands = new List<ExpressionSyntax>();
			foreach (var parExpr in parExprs)
			{
				var binExpr = parExpr.SkipParenthesize() as BinaryExpressionSyntax;
				if (binExpr != null
					&& AreAntiLogicalOrBitwiseOperators(node.Kind(), binExpr.Kind()))
				{
					// Cleared per subcondition so matches from an earlier one are not reused;
					// rightOperands is never cleared and is not read here.
					leftOperands.Clear();
					SyntaxNodeUtils.ParseBooleanBinaryExpression(model, leftOperands, rightOperands, binExpr, binExpr.OperatorToken);

					// Operands of deeper parenthesised parts are added too, so "a || (b && (a))"
					// also matches.
					leftOperands.AddRange(binExpr
						.DescendantNodes()
						.OfType<ParenthesizedExpressionSyntax>()
						.Select(p => p.SkipParenthesize()));

					ExpressionSyntax skipParenthesizedExpr = null;
					foreach (var expr in nodeLeftOperands)
					{
						skipParenthesizedExpr = expr.SkipParenthesize();
						// The parenthesised subcondition itself is skipped so it never matches its
						// own operands.
						if (leftOperands.Any(s => expr != binExpr
							&& SyntaxNodeUtils.CompareExpressions(
							model,
							skipParenthesizedExpr,
							s.SkipParenthesize(),
							SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
							SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
							SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
							SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
							SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
							SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile)))
						{
							// Both operators are kept for the message, the outer one first, for
							// example "||" and "&&".
							fOp = node.OperatorToken.ValueText;
							sOp = binExpr.OperatorToken.ValueText;
							errNodes.Add(expr);
						}
					}
				}
			}

			// Each repeated outer operand becomes a separate report.
			return errNodes.Count > 0;
		}

		private static readonly SyntaxKind[] InterestedExpressions =
		{
			SyntaxKind.LogicalAndExpression,
			SyntaxKind.LogicalOrExpression,
			SyntaxKind.BitwiseAndExpression,
			SyntaxKind.BitwiseOrExpression
		};

		/// <summary>
		/// Only and/or pairs of the same family match; a logical operator paired with a bitwise one
		/// never counts.
		/// </summary>
		private bool AreAntiLogicalOrBitwiseOperators(SyntaxKind fKind, SyntaxKind sKind)
		{
			if (fKind == SyntaxKind.LogicalAndExpression && sKind == SyntaxKind.LogicalOrExpression ||
				fKind == SyntaxKind.LogicalOrExpression && sKind == SyntaxKind.LogicalAndExpression ||
				fKind == SyntaxKind.BitwiseAndExpression && sKind == SyntaxKind.BitwiseOrExpression ||
				fKind == SyntaxKind.BitwiseOrExpression && sKind == SyntaxKind.BitwiseAndExpression)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion
	}
}
