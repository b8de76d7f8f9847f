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
	/// Diagnostic V3016CSharpRule that detects a situation when in embedded cycles there is a variable check that is the counter variable.
	/// </summary>
	public class V3016CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule
	{
		#region Implemintation IRule

		/// <summary>
		/// Rule diagnostic error code
		/// </summary>
		public const string errorCode = "V3016";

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
		/// Rule diagnostic default level
		/// </summary>
		private const uint defaultLevel = 1;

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
		public uint CWEId { get { return 691; } }
		#endregion

		#region Implemintation IVisitForStatementRule

		/// <summary>
		/// This fanction is called at the end of a FOR expression
		/// </summary>
		/// <param name="model">Semantic model for info analisys</param>
		/// <param name="visitInfo">Node context information</param>
		/// <param name="node">Node to analyze</param>
		/// <param name="results">Analysis results collector</param>
		public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
		{
			// The handler removes itself on first call, so each visited for statement subscribes
			// once and its bookkeeping is undone when its body ends.
			visitInfo.AfterNodeVisit += V3016CSharpRule_AfterBlockVisit;
			var currentForControlVariables = SyntaxNodeUtils.CollectControlVariables(model, node);
			ApplyRuleV3016(model, node, currentForControlVariables, results);
			// Registration happens after the check, so a loop is never compared against its own
			// counters; only enclosing loops still on the stack are seen.
			controlVariables.Add(node, currentForControlVariables);
			// forStatements acts as a stack of the enclosing loops in visit order, popped from the
			// end when a body finishes.
			forStatements.Add(node);
		}

		/// <summary>
		/// Is called at the end of the block body
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void V3016CSharpRule_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
		{
			((VisitInfo)sender).AfterNodeVisit -= V3016CSharpRule_AfterBlockVisit;
			var node = (ForStatementSyntax)e.Node;
			controlVariables.Remove(node);
			// Assumes loops finish in reverse order of entry, so the last added loop is the one
			// whose body just ended.
			forStatements.RemoveAt(forStatements.Count - 1);
		}

		/// <summary>
		/// Searched for all the same variables
		/// </summary>
		/// <param name="model">Semantic model for info analisys</param>
		/// <param name="node">Node to analyze</param>
		/// <param name="currentForControlVariables">Current FOR control variables</param>
		/// <param name="results">Analysis results collector</param>
		private void ApplyRuleV3016(SemanticModelAdapter model, ForStatementSyntax node, List<SyntaxNode> currentForControlVariables, AnalysisResults results)
		{
			// No enclosing loop is registered, so the outermost loop can never report.
			if (controlVariables.Count == 0)
			{
				return;
			}

			if (currentForControlVariables.Count == 0)
			{
				return;
			}

			// Each pair holds the enclosing loop's counter and the reused counter of the current
			// loop.
			var errorCollection = new List<System.Tuple<SyntaxNode, SyntaxNode>>(currentForControlVariables.Count);

			foreach (var varFor in currentForControlVariables)
			{
				foreach (var forPair in forStatements)
				{
					foreach (var control in controlVariables[forPair])
					{
						if (SyntaxNodeUtils.AreNodesTheSameVariable(
							model,
							control,
							varFor, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
						{
							errorCollection.Add(System.Tuple.Create(control, varFor));
						}
					}
				}
			}

			if (errorCollection.Count == 0)
			{
				return;
			}

			// Checked only after a match is found, so the walk over sibling statements runs only
			// for loops that would report.
			if (isExceptionalCase(model, node, currentForControlVariables))
			{
				return;
			}

			// A single reuse reports both nodes with the singular message; several reuses are
			// merged into one report listing each current counter.
			if (errorCollection.Count == 1)
			{
				var item = errorCollection.First();

				results.AppendError(this,
					new List<SyntaxNode>() { item.Item2, item.Item1 },
					AnalyzerResources.V3016Message,
					string.Format(AnalyzerResources.V3016VerboseMessage, item.Item2.GetNormalizedText()));

				return;
			}

			var errNodes = new List<SyntaxNode>();
			foreach (var item in errorCollection)
			{
				errNodes.Add(item.Item2);
				errNodes.Add(item.Item1);
			}

			results.AppendError(this,
				errNodes,
				AnalyzerResources.V3016MessageMultiple,
				string.Format(
					AnalyzerResources.V3016VerboseMessageMultiple,
					string.Join(", ", errorCollection.Select(item => item.Item2.GetNormalizedText()))));
		}

		/// <summary>
		/// Returns true when a statement after the loop in the same block leaves the enclosing
		/// code, so the outer counter's changed value is never used by the next outer iteration.
		/// </summary>
		bool isExceptionalCase(SemanticModelAdapter model, ForStatementSyntax forNode, List<SyntaxNode> currentForControlVariables)
		{
			var block = forNode.Parent as BlockSyntax;

			// A loop not directly inside a block, such as a body without braces, is never exempt.
			if (block == null)
			{
				return false;
			}

			var foundForNode = false;

			foreach (var node in block.ChildNodes())
			{
				if (node == forNode)
				{
					foundForNode = true;
				}
				else if (foundForNode)
				{
					// Only statements that follow the loop are considered; ones before it cannot
					// stop the outer loop after the inner one changes the counter.
					if (node is ReturnStatementSyntax ||
						node is ThrowStatementSyntax ||
						node is GotoStatementSyntax)
					{
						return true;
					}

					if (node is BreakStatementSyntax)
					{
						// A break exempts the loop only when it leaves the outer for loop that
						// owns the shared counter; reaching a while, do or switch first means the
						// break ends that instead.
						var parentNode = node.Parent;
						while (parentNode != null)
						{
							if (parentNode is WhileStatementSyntax ||
								parentNode is DoStatementSyntax ||
								parentNode is SwitchStatementSyntax)
							{
								return false;
							}

							var foundFor = parentNode as ForStatementSyntax;

							if (foundFor != null && controlVariables.ContainsKey(foundFor))
							{
								foreach (var control in controlVariables[foundFor])
								{
									foreach (var varFor in currentForControlVariables)
									{
										if (SyntaxNodeUtils.AreNodesTheSameVariable(
											model,
											control,
											varFor, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
										{
											return true;
										}
									}
								}

								// The nearest registered for loop decides; outer ones are not
								// searched.
								return false;
							}

							parentNode = parentNode.Parent;
						}
					}

					var exprStmt = node as ExpressionStatementSyntax;
					if (exprStmt != null)
					{
						var invocExpr = exprStmt.Expression as InvocationExpressionSyntax;
						if (invocExpr != null)
						{
							// A call annotated as never returning control counts the same as
							// return or throw.
							if (model.CheckMethodAnnotation(
								invocExpr,
								(annotation) => annotation.IsControlNotReturned))
							{
								return true;
							}
						}
					}
				}

			}

			return false;
		}

		private Dictionary<ForStatementSyntax, List<SyntaxNode>> controlVariables = new Dictionary<ForStatementSyntax, List<SyntaxNode>>();
		private List<ForStatementSyntax> forStatements = new List<ForStatementSyntax>();

		#endregion
	}
}
