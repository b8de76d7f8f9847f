/*
 * Finds the VirtualValuesContainer holding the analysis state at a syntax node by matching its
 * enclosing statements against the entries of a VisitInfoContainer. GetVirtualValuesContainer
 * picks a start entry, and FindVisitInfo walks forward from it to a branch, loop, try, lambda or
 * block entry whose container is returned. Catch clauses get a per-clause cached clone of their
 * try's container. Create selects loop-header finders, and ContainerVirtualValuesFinder returns
 * one fixed container.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues {
	public class VirtualValuesFinder {
		public SemanticModelAdapter Model { get; }
		public VisitInfoContainer VisitInfoContainer { get; }
		CancellationToken _cancellationToken;

		public VirtualValuesFinder(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer, CancellationToken cancellationToken = default) {
			Model = model;
			VisitInfoContainer = visitInfoContainer;
			_cancellationToken = cancellationToken;
		}

		/// <summary>
		/// A null result from the VirtualValuesUtils factories becomes an
		/// InvalidOperationException.
		/// </summary>
		public static VirtualValuesFinder Create(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer, SyntaxNode node, CancellationToken cancellationToken) {
			VirtualValuesFinder finder;
			if (node.IsInsideForDeclaration()) {
				finder = VirtualValuesUtils.CreateForVirtualValuesFinder(model, visitInfoContainer, node, cancellationToken);
			}
			else if (node.IsInsideForEachExpression()) {
				finder = VirtualValuesUtils.CreateForEachVirtualValuesFinder(model, visitInfoContainer, node, cancellationToken);
			}
			else if (node.IsInsideWhileCondition()) {
				finder = VirtualValuesUtils.CreateWhileVirtualValuesFinder(model, visitInfoContainer, node, cancellationToken);
			}
			else if (node.IsInsideDoWhileCondition()) {
				finder = VirtualValuesUtils.CreateDoWhileVirtualValuesFinder(model, visitInfoContainer, node, cancellationToken);
			}
			else {
				return new VirtualValuesFinder(model, visitInfoContainer, cancellationToken);
			}
			if (finder == null) {
				throw new InvalidOperationException("Unable to create VirtualValuesFinder.");
			}
			return finder;
		}

		/// <summary>
		/// Depends on the enumeration order of VisitInfoContainer. From startFrom on, an if, else,
		/// switch, when or lambda entry is returned at once. Otherwise a Block entry just before
		/// the current one is returned, then a loop or try entry. The result is null when startFrom
		/// is absent or nothing matches.
		/// </summary>
		VisitInfo FindVisitInfo(VisitInfo startFrom) {
			var found = false;
			VisitInfo nextValue = null;

			foreach (var visitInfo in VisitInfoContainer) {
				if (!found) {
					found = Object.ReferenceEquals(visitInfo, startFrom);
				}

				//We need first visit info that is after node.
				if (!found) {
					nextValue = visitInfo;
					continue;
				}

				var kind = visitInfo.Node.Kind();

				if (kind == SyntaxKind.IfStatement ||
					kind == SyntaxKind.ElseClause ||
					kind == SyntaxKind.SwitchExpressionArm ||
					kind == SyntaxKind.SwitchSection ||
					kind == SyntaxKind.SwitchStatement ||
					kind == SyntaxKind.WhenClause ||
					kind.IsLambda())
					return visitInfo;

				if (nextValue != null && nextValue.Node.Kind() == SyntaxKind.Block) {
					return nextValue;
				}
				if (kind == SyntaxKind.ForStatement ||
					kind == SyntaxKind.ForEachStatement ||
					kind == SyntaxKind.ForEachVariableStatement ||
					kind == SyntaxKind.WhileStatement ||
					kind == SyntaxKind.DoStatement ||
					kind == SyntaxKind.TryStatement) {
					return visitInfo;
				}

				nextValue = visitInfo;
			}
			return null;
		}

		public VirtualValuesContainer GetCatchClauseVirtualValuesContainer(CatchClauseSyntax catchClause) {
			var tryVisitInfo = FindTryVisitInfo(catchClause);

			if (tryVisitInfo?.CatchContainers.ContainsKey(catchClause) == true)
				return tryVisitInfo.CatchContainers[catchClause];

			// With no try entry an empty container is returned and not cached.
			var clonedContainer = tryVisitInfo?.VirtualValues.Clone(false) ?? new VirtualValuesContainer();
			tryVisitInfo?.CatchContainers.Add(catchClause, clonedContainer);
			return clonedContainer;
		}

		/// <summary>
		/// Matches the node itself, or its nearest enclosing try, by reference; null when no entry
		/// matches or the match is not a TryVisitInfo.
		/// </summary>
		public TryVisitInfo FindTryVisitInfo(SyntaxNode node) {
			SyntaxNode tryNode = null;

			if(node.IsKind(SyntaxKind.TryStatement))
				tryNode = node;
			else {
				for(var parent = node.Parent ; parent != null ; parent = parent.Parent) {
					if(parent.IsKind(SyntaxKind.TryStatement)) {
						tryNode = parent;
						break;
					}
				}
			}

			TryVisitInfo tryVisitInfo = null;

			foreach(var visitInfo in VisitInfoContainer)
				if(Object.ReferenceEquals(visitInfo.Node, tryNode)) {
					tryVisitInfo = visitInfo as TryVisitInfo;
					break;
				}

			if(tryVisitInfo is null)
				return null;

			return tryVisitInfo;
		}

		/// <summary>
		/// The node is the start entry unless it sits in an if condition, then the if's parent is.
		/// The scan stops at the first Block, lambda or switch entry and defaults to the first
		/// entry, so the container must not be empty.
		/// </summary>
		[DebuggerStepThrough]
		public virtual VirtualValuesContainer GetVirtualValuesContainer(SyntaxNode node) {
			var stopNode = node;
			var currentNode = node;
			for (var parent = node.Parent; parent != null; parent = parent.Parent) {
				var kind = parent.Kind();
				if (kind == SyntaxKind.Block || kind == SyntaxKind.SwitchStatement) {
					break;
				}
				//Check if we are in the condition of if statement.
				if (kind == SyntaxKind.IfStatement) {
					var ifStatement = parent as IfStatementSyntax;
					if (ifStatement != null && ifStatement.Condition == currentNode) {
						stopNode = parent.Parent;
						break;
					}
				}
				currentNode = parent;
			}
			var visitInfo = VisitInfoContainer.First();
			foreach (var vi in VisitInfoContainer) {
				if(Object.ReferenceEquals(vi.Node, stopNode)) {
					visitInfo = vi;
					break;
				}
				var kind = vi.Node.Kind();
				if (kind == SyntaxKind.Block || kind.IsLambda()) {
					break;
				}
				if (kind == SyntaxKind.SwitchStatement) {
					break;
				}
			}
			var nextVisitInfo = FindVisitInfo(visitInfo);
			if(nextVisitInfo is null) {
				return new VirtualValuesContainer();
			}
			// The entry enumerated right after an else clause is cast to IfVisitInfo, and its
			// WhenFalseVirtualValues become the else branch's state.
			if (nextVisitInfo.Node.IsKind(SyntaxKind.ElseClause)) {
				var enumerator = VisitInfoContainer.GetEnumerator();
				while (enumerator.MoveNext()) {
					if (Object.ReferenceEquals(enumerator.Current, nextVisitInfo)) {
						break;
					}
				}
				enumerator.MoveNext();
				var ifVisitInfo = (IfVisitInfo)enumerator.Current;
				nextVisitInfo.VirtualValues = ifVisitInfo.WhenFalseVirtualValues;
			}
			// Created lazily and stored, so later lookups reaching this entry share one container.
			if (nextVisitInfo.VirtualValues is null) {
				nextVisitInfo.VirtualValues = new VirtualValuesContainer();
			}
			return nextVisitInfo.VirtualValues;
		}
	}

	/// <summary>
	/// Built with no VisitInfoContainer; this override never consults one.
	/// </summary>
	public class ContainerVirtualValuesFinder : VirtualValuesFinder {
		VirtualValuesContainer Container { get; set; }
		public ContainerVirtualValuesFinder(SemanticModelAdapter model, VirtualValuesContainer container) 
			: base(model, null) {
			Container = container;
		}
		public override VirtualValuesContainer GetVirtualValuesContainer(SyntaxNode node) {
			return Container;
		}
	}
}
