/*
 * Reports a reference expression that is dereferenced, indexed or used as a foreach source after
 * an earlier null check, when the tracked value is not known to be non-null. Each visit asks the
 * virtual-value tracking for the last null check of the receiver, and AddError filters and
 * de-duplicates the report. If and switch statements push frames and register after-visit
 * handlers. Those handlers rescan the else branch or switch sections against null checks made in a
 * sibling branch. Catch blocks and switch sections that end in a jump are kept in _jumpBlocks to
 * suppress reports. All stacks are emptied once the outermost if or switch has been handled.
 */
using System;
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
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// Holds per-instance stacks that the visit callbacks and the after-visit handlers share, so
	/// one instance must see a syntax tree's nodes in visit order.
	/// </summary>
	public class V3125CSharpRule : ISingleErrorCodeRule,
		IVisitMemberAccessExpressionRule,
		IVisitElementAccessExpressionRule,
		IVisitForEachStatementRule,
		IVisitIfStatementRule,
		IVisitSwitchStatementRule,
		IVisitBlockRule,
		IVisitSwitchSectionRule,
		IVisitForEachVariableStatementRule
	{
		public const string errorCode = "V3125";
		private const uint defaultLevel = 2;

		/// <summary>
		/// One frame per open if or switch, listing receivers that GetLastNullCheck found to be
		/// definitely non-null during the normal visit; branch rescans skip any access listed in a
		/// frame whose statement contains it.
		/// </summary>
		private Stack<(SyntaxNode branchStement, IList<SyntaxNode> nonNullAccesses)> _nonNullAccesses
			= new Stack<(SyntaxNode branchStement, IList<SyntaxNode> nonNullAccesses)>();

		/// <summary>
		/// Tracks the nesting of if and switch statements still being visited; when it becomes
		/// empty after a handler runs, the other two stacks are reset.
		/// </summary>
		private Stack<StatementSyntax> _branchStatements = new Stack<StatementSyntax>();

		/// <summary>
		/// Catch blocks and switch sections that end by jumping, paired with the virtual values at
		/// their end, used to skip accesses whose null check lies in the same jumping node.
		/// </summary>
		private Stack<(SyntaxNode jumpNode, VirtualValuesContainer jumpVirtualValues)> _jumpBlocks =
			new Stack<(SyntaxNode jumpNode, VirtualValuesContainer jumpVirtualValues)>();

		public AnalyzerType AnalyzerType => AnalyzerType.General;
		public string ErrorCode => errorCode;
		public uint Level => defaultLevel;
		/// <summary>
		/// CWE-476 is NULL pointer dereference.
		/// </summary>
		public uint CWEId { get { return 476; } }

		/// <summary>
		/// Returns the node of the last null check for the expression's tracked reference, or null
		/// when there is nothing to report: a null expression, a value known to be non-null, or an
		/// Empty state.
		/// </summary>
		private SyntaxNode? GetLastNullCheck(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
																	ExpressionSyntax? expression, bool invokedFromVisit = true)
		{
			if (expression is null)
			{
				return null;
			}

			ReferenceVirtualValue? referenceVirtualValue = null;

			// For an expression in a for declaration, a foreach expression or a while condition,
			// the walk up must reach the loop statement itself; otherwise no check is returned.
			if (expression.IsInsideForDeclaration() || expression.IsInsideForEachExpression() ||
				expression.IsInsideWhileCondition())
			{
				SyntaxNode? declarationAncestor = expression;

				while (declarationAncestor is not null)
				{
					if (declarationAncestor.Kind() == SyntaxKind.ForStatement ||
						declarationAncestor.Kind() == SyntaxKind.ForEachStatement ||
						declarationAncestor.Kind() == SyntaxKind.ForEachVariableStatement ||
						declarationAncestor.Kind() == SyntaxKind.WhileStatement)
						break;

					declarationAncestor = declarationAncestor.Parent;

					// Crossing a Block ends the walk, so a loop reached only through a block body
					// does not count as the header's loop.
					if (declarationAncestor.Kind() == SyntaxKind.Block)
					{
						declarationAncestor = null;
					}
				}

				if (declarationAncestor is null || declarationAncestor.Parent is null)
				{
					return null;
				}

				referenceVirtualValue =
					VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfoContainer, expression);
			}
			else
			{
				referenceVirtualValue =
					VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfoContainer, expression);
			}

			// A value known to be non-null, or one with no tracked state, yields no check and so
			// no report.
			if ((referenceVirtualValue.State == VirtualState.Set && referenceVirtualValue.IsNull == false) ||
				referenceVirtualValue.State == VirtualState.Empty)
			{
				// Only normal visits record non-null receivers, and only into the innermost open
				// if or switch frame; branch rescans pass false so they do not add entries.
				if (invokedFromVisit && referenceVirtualValue.State == VirtualState.Set && referenceVirtualValue.IsNull == false &&
					_nonNullAccesses.Any())
				{
					_nonNullAccesses.Peek().nonNullAccesses.Add(expression);
				}

				return null;
			}

			return referenceVirtualValue.LastNullCheck;
		}

		/// <summary>
		/// Finds the nearest enclosing local function, lambda, anonymous method or declaration, so
		/// that a check and a use in different function bodies are never paired.
		/// </summary>
		private SyntaxNode? GetContainingMethod(SyntaxNode? node)
		{
			while (node is not null)
			{
				var kind = node.Kind();

				if (kind == SyntaxKind.LocalFunctionStatement ||
					kind == SyntaxKind.ParenthesizedLambdaExpression ||
					kind == SyntaxKind.SimpleLambdaExpression ||
					kind == SyntaxKind.AnonymousMethodExpression ||
					kind.IsDeclaration())
				{
					return node;
				}

				node = node.Parent;
			}

			return null;
		}

		/// <summary>
		/// Emits a report only when the check precedes the use within the same function body, then
		/// drops it if it duplicates an earlier entry.
		/// </summary>
		private void AddError(SyntaxNode? expression, SyntaxNode? lastNullCheck, AnalysisResults results, bool branchesMode = false)
		{
			if (expression is null || lastNullCheck is null)
			{
				return;
			}

			// Null checks inside for declarations, while conditions or do-while conditions never
			// produce a report.
			if (lastNullCheck.IsInsideForDeclaration() || lastNullCheck.IsInsideWhileCondition() ||
				lastNullCheck.IsInsideDoWhileCondition())
			{
				return;
			}

			if (expression.IsInsideNameof())
			{
				return;
			}

			var expressionLine = expression.GetLineNumber();
			var lastNullCheckLine = lastNullCheck.GetLineNumber();

			if (lastNullCheckLine > expressionLine)
			{
				return;
			}

			if (Math.Abs(expressionLine - lastNullCheckLine) > 100)
			{
				return;
			}

			if (GetContainingMethod(expression) != GetContainingMethod(lastNullCheck))
			{
				return;
			}

			// Both nodes are attached, and the messages take the use line before the check line;
			// branchesMode selects the branch-specific texts.
			results.AppendError(this, new List<SyntaxNode>() { expression, lastNullCheck },
				String.Format(branchesMode ? AnalyzerResources.V3125BranchesMessage : AnalyzerResources.V3125Message, expressionLine, lastNullCheckLine),
				String.Format(branchesMode ? AnalyzerResources.V3125BranchesVerboseMessage : AnalyzerResources.V3125VerboseMessage, expression.GetNormalizedText(), expressionLine, lastNullCheckLine)
			);

			// The new entry is last in the list; it is compared with every earlier one.
			var errorInfo = results.ListErrorInfo.Last();

			bool fl = false;

			foreach (var info in results.ListErrorInfo)
			{
				if (info == errorInfo)
				{
					break;
				}

				// Entries with positions match on the first or the last position; entries without
				// positions match on line number.
				bool flag = info.Positions.Any() ? info.Positions.FirstOrDefault() == errorInfo.Positions.FirstOrDefault() ||
				                                 info.Positions.LastOrDefault() == errorInfo.Positions.LastOrDefault() : info.LineNumber == errorInfo.LineNumber;

				if (info.FileName == errorInfo.FileName && flag &&
					info.ErrorCode == errorInfo.ErrorCode)
				{
					// Both messages are cut at the offset where "was used" ends in the earlier
					// message, and equal prefixes mark a duplicate.
					var currentInfoMessageSub = info.Message.Substring(0, info.Message.IndexOf("was used") + "was used".Length);
					var errorInfoMessageSub = errorInfo.Message.Substring(0, info.Message.IndexOf("was used") + "was used".Length);

					if (currentInfoMessageSub == errorInfoMessageSub)
					{
						fl = true;
					}
				}
			}

			if (fl)
			{
				// Only the entry just appended is removed.
				results.ListErrorInfo.RemoveAt(results.ListErrorInfo.Count - 1);
			}
		}

		public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			MemberAccessExpressionSyntax node, AnalysisResults results)
		{
			// Accesses that the model classes as nullable members or extension methods are not
			// checked.
			if (model.IsNullableMemberOrExtensionMethod(node))
			{
				return;
			}

			var lastNullCheck = GetLastNullCheck(model, visitInfo.ParentContainer, node.Expression);

			AddError(node.Expression, lastNullCheck, results);
		}

		public void VisitElementAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			ElementAccessExpressionSyntax node, AnalysisResults results)
		{
			var lastNullCheck = GetLastNullCheck(model, visitInfo.ParentContainer, node.Expression);

			AddError(node.Expression, lastNullCheck, results);
		}

		/// <summary>
		/// A foreach source is checked like a dereference.
		/// </summary>
		public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node,
			AnalysisResults results)
		{
			var lastNullCheck = GetLastNullCheck(model, visitInfo.ParentContainer, node.Expression);

			AddError(node.Expression, lastNullCheck, results);
		}

		public void VisitForEachVariableStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node,
			AnalysisResults results)
		{
			var lastNullCheck = GetLastNullCheck(model, visitInfo.ParentContainer, node.Expression);

			AddError(node.Expression, lastNullCheck, results);
		}

		/// <summary>
		/// Scans the member and element accesses in branchNode against the values in
		/// branchContainer. One is reported only when the predicate places its last null check in
		/// the sibling branch, the value is not known non-null, no enclosing frame listed it as
		/// non-null, and no jump block covers it.
		/// </summary>
		private void ProcessBranches(SemanticModelAdapter model, VirtualValuesContainer branchContainer,
																	VisitInfo visitInfo, AnalysisResults results, SyntaxNode branchNode,
																	Func<SyntaxNode, bool> getIsLastNullCheckInsideBranch,
																	IEnumerable<(SyntaxNode jumpNode, VirtualValuesContainer jumpVirtualValues)> jumpBlocks)
		{
			foreach (var access in branchNode.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>())
			{
				if (model.IsNullableMemberOrExtensionMethod(access))
				{
					continue;
				}

				var expression = access.Expression;
				var lastNullCheck = GetLastNullCheck(model, visitInfo.ParentContainer, expression, false);

				var referenceVariable = VirtualValuesUtils
					.GetReferenceVirtualValue(model, branchContainer, expression, true,
						visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

				// The predicate receives the last null check, which can be null.
				if (!getIsLastNullCheckInsideBranch(lastNullCheck))
				{
					continue;
				}

				if (referenceVariable.State == VirtualState.Set &&
					referenceVariable.IsNull == false)
				{
					continue;
				}

				if (_nonNullAccesses.Any(accesses => accesses.branchStement.Contains(expression)
													 && accesses.nonNullAccesses.Any(node => node == expression)))
				{
					continue;
				}

				// An access is skipped when it lies inside a jump block whose recorded values hold
				// a matching reference whose last null check is in that same block.
				if (jumpBlocks.Any((jumpCatch) => jumpCatch.jumpNode.Contains(expression) &&
						  jumpCatch.jumpVirtualValues.ReferenceVariables
							  .Where(referenceVariable =>
									   referenceVariable.Value.LastNullCheck != null &&
									   jumpCatch.jumpNode.Contains(referenceVariable.Value.LastNullCheck)
								 ).Any((referenceVariable) =>
										 VirtualValuesUtils.AreNodesEqual(
											model, referenceVariable.Node, expression))))
				{
					continue;
				}

				AddError(expression, lastNullCheck, results, true);
			}

			// Element accesses follow the same filters, without the nullable-member exception.
			foreach (var access in branchNode.DescendantNodesAndSelf().OfType<ElementAccessExpressionSyntax>())
			{
				var expression = access.Expression;
				var lastNullCheck = GetLastNullCheck(model, visitInfo.ParentContainer, expression, false);

				var referenceVariable = VirtualValuesUtils
					.GetReferenceVirtualValue(model, branchContainer, expression, true,
						visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

				if (!getIsLastNullCheckInsideBranch(lastNullCheck))
				{
					continue;
				}

				if (referenceVariable.State == VirtualState.Set &&
					referenceVariable.IsNull == false)
				{
					continue;
				}

				if (_nonNullAccesses.Any(accesses => accesses.branchStement.Contains(expression)
													 && accesses.nonNullAccesses.Any(node =>
														 node == expression)))
				{
					continue;
				}

				if (jumpBlocks.Any((jumpCatch) => jumpCatch.jumpNode.Contains(expression) &&
				   jumpCatch.jumpVirtualValues.ReferenceVariables
					   .Where(referenceVariable =>
								referenceVariable.Value.LastNullCheck != null &&
								jumpCatch.jumpNode.Contains(referenceVariable.Value.LastNullCheck)
						  ).Any((referenceVariable) =>
								  VirtualValuesUtils.AreNodesEqual(
									 model, referenceVariable.Node, expression))))
				{
					continue;
				}

				AddError(expression, lastNullCheck, results, true);
			}
		}

		public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
		{
			// The handler runs after the whole if, including its else, has been visited.
			_branchStatements.Push(node);
			_nonNullAccesses.Push((node, new List<SyntaxNode>()));
			visitInfo.AfterNodeVisit += IfStatement_AfterBlockVisit;
		}

		private void IfStatement_AfterBlockVisit(object? sender, AfterBlockVisitEventArgs e)
		{
			try
			{
				// Popping first lets the finally block see whether this was the outermost branch
				// statement.
				_branchStatements.Pop();

				var model = e.Model;
				var node = (IfStatementSyntax)e.Node;
				var visitInfo = (IfVisitInfo)e.VisitInfo;
				var results = e.Results;

				// Without an else there is no second branch to compare.
				if (node.Else is null || node.Else.Statement is null)
				{
					return;
				}

				// True when the null-check node lies inside the then-statement, so else-branch
				// accesses are matched against checks made in the then-branch, using the
				// when-false values.
				bool GetFalseGuardedLastNullCheck(SyntaxNode? lastAccessNode)
				{
					var conditional = node.Statement;

					while (lastAccessNode != null)
					{
						if (lastAccessNode == conditional)
						{
							return true;
						}

						lastAccessNode = lastAccessNode.Parent;
					}

					return false;
				}

				ProcessBranches(model, visitInfo.WhenFalseVirtualValues, visitInfo, results,
							node.Else.Statement, GetFalseGuardedLastNullCheck, _jumpBlocks.ToList());
			}
			finally
			{
				// Frames on _nonNullAccesses are never popped one by one; they and _jumpBlocks are
				// emptied only after the outermost if or switch finishes.
				if (_branchStatements.Any() is false)
				{
					_jumpBlocks.Clear();
					_nonNullAccesses.Clear();
				}
			}
		}

		public void VisitSwitchStatement(SemanticModelAdapter model, VisitInfo visitInfo, SwitchStatementSyntax node, AnalysisResults results)
		{
			_branchStatements.Push(node);

			_nonNullAccesses.Push((node, new List<SyntaxNode> ()));

      visitInfo.AfterNodeVisit += SwitchStatement_AfterBlockVisit;
		}

		private void SwitchStatement_AfterBlockVisit(object? sender, AfterBlockVisitEventArgs e)
		{
			try
			{
				_branchStatements.Pop();

				var model = e.Model;
				var node = (SwitchStatementSyntax)e.Node;
				var visitInfo = (SwitchVisitInfo)e.VisitInfo;

				// Switches with more than 20 sections are skipped; the pairwise loop below would
				// already run 190 rescans for 20 sections.
				if (visitInfo.CaseContainers.Count > 20)
				{
					return;
				}

				var results = e.Results;

				// Sorting by descending line puts the last section in the source first.
				var sectionNumbers = visitInfo.CaseContainers.OrderByDescending(kvp => kvp.Key.GetLineNumber()).ToList();

				for (var i = 0; i < sectionNumbers.Count; i++)
				{
					var section = sectionNumbers[i];
					var containerList = new List<VirtualValuesContainer>();
					containerList.AddRange(section.Value.mustExecuteContainers);
					containerList.AddRange(section.Value.mayExecuteContainers);
					// The section's must-execute and may-execute containers are merged into one
					// set of values for the rescan.
					var mergedContainer = VirtualValuesUtils.MergeMultipleContainers(containerList,
						model, true, false, false);

					for (var j = i + 1; j < sectionNumbers.Count; j++)
					{
						var higherSection = sectionNumbers[j];

						bool LastAccessIsInDeclarationOrParent(SyntaxNode lastAccessNode)
						{
							return higherSection.Key.Contains(lastAccessNode);
						}
						ProcessBranches(model, mergedContainer, visitInfo, results,
							section.Key, LastAccessIsInDeclarationOrParent, _jumpBlocks.ToList());
					}
				}
			}
			finally
			{
				if (_branchStatements.Any() is false)
				{
					_jumpBlocks.Clear();
					_nonNullAccesses.Clear();
				}
			}
		}

		public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += Block_AfterBlockVisit;
		}

		private void Block_AfterBlockVisit(object? sender, AfterBlockVisitEventArgs e)
		{
			// Only catch-clause bodies that the model classes as jump statements are recorded,
			// with their final virtual values.
			if (e.Node.Parent.IsKind(SyntaxKind.CatchClause) &&
				e.Model.IsJumpStatement((BlockSyntax)e.Node, VirtualValuesUtils.JumpKind.AllJumps))
			{
				_jumpBlocks.Push(((BlockSyntax)e.Node, e.VisitInfo.VirtualValues));
			}
		}

		public void VisitSwitchSection(SemanticModelAdapter model, VisitInfo visitInfo, SwitchSectionSyntax node,
			AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += SwitchSection_AfterBlockVisit;
		}

		private void SwitchSection_AfterBlockVisit(object? sender, AfterBlockVisitEventArgs e)
		{
			var statement = ((SwitchSectionSyntax)e.Node).Statements.LastOrDefault();

			// A section whose last statement is a jump other than break is recorded, together with
			// the values at its end.
			if ((statement is not null && statement.Kind() != SyntaxKind.BreakStatement) &&
				e.Model.IsJumpStatement(statement, VirtualValuesUtils.JumpKind.AllJumps))
			{
				_jumpBlocks.Push((e.Node, e.VisitInfo.VirtualValues));
			}
		}
	}
}
