/*
 * Detects a variable, array element or member whose assigned value is replaced by a later
 * assignment before anything reads it. Each method-like body, including lambdas, accessors and
 * local functions, gets a fresh V3008CSharpRuleInfo kept in the visitor's tag, and later hooks
 * reach it through GetLastTag. Assignments and declarators are recorded as pending. Reads, calls,
 * branches and jumps remove or clear pending entries. An assignment whose target is still pending
 * queues an ErrorBox. Switch sections and try statements get child infos seeded from the enclosing
 * one, and handlers subscribed to AfterNodeVisit merge their results back. The queued pairs are
 * filtered and reported once the body's visit ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// The class has one visit hook per syntax kind that can assign, read or redirect control flow.
	/// Several hooks also subscribe a handler to visitInfo.AfterNodeVisit, which receives the same
	/// node back through AfterBlockVisitEventArgs when its visit ends.
	/// </summary>
	public class V3008CSharpRule : ISingleErrorCodeRule,
									  IVisitAssignmentExpressionRule,
									  IVisitVariableDeclaratorRule,
									  IVisitMethodDeclarationRule,
									  IVisitConstructorDeclarationRule,
									  IVisitDestructorDeclarationRule,
									  IVisitAccessorDeclarationRule,
									  IVisitElseClauseRule,
									  IVisitSwitchStatementRule,
									  IVisitSwitchSectionRule,
									  IVisitReturnStatementRule,
									  IVisitYieldStatementRule,
									  IVisitBreakStatementRule,
									  IVisitContinueStatementRule,
									  IVisitGotoStatementRule,
									  IVisitLabeledStatementRule,
									  IVisitLockStatementRule,
									  IVisitThrowStatementRule,
									  IVisitTryStatementRule,
									  IVisitAwaitExpressionRule,
									  IVisitCatchClauseRule,
									  IVisitArgumentRule,
									  IVisitWhileStatementRule,
									  IVisitDoStatementRule,
									  IVisitInvocationExpressionRule,
									  IVisitForEachStatementRule,
									  IVisitForStatementRule,
									  IVisitPostfixUnaryExpressionRule,
									  IVisitPrefixUnaryExpressionRule,
									  IVisitParenthesizedLambdaExpressionRule,
									  IVisitSimpleLambdaExpressionRule,
									  IVisitAnonymousMethodExpressionRule,
									  IVisitExpressionStatementRule,
									  IVisitOperatorDeclarationRule,
									  IVisitConversionOperatorDeclarationRule,
									  IVisitBinaryExpressionRule,
									  IVisitIfStatementRule,
									  IVisitBlockRule,
									  IVisitLocalFunctionStatementRule,
									  IVisitForEachVariableStatementRule
	{
		public const string errorCode = "V3008";

		// Comparison mode used only when ApplyRuleV3008 matches a new target against pending
		// assignments. Other comparisons in this class pass CompareIdentifierForVarDeclarator or
		// CompareByValueAlways explicitly.
		private const SyntaxNodeUtils.NodesComparrisonOptions options = SyntaxNodeUtils.NodesComparrisonOptions.None;

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => errorCode;

		// AdditionalStepsForIdentifier writes 3 here when an initialized declaration is
		// overwritten. Reported errors take their level from each ErrorBox instead.
		public uint Level { get; set; }

		// Set to true by CommonProcessingForMethod when the body contains #if directive trivia,
		// and reset to false when any method-like body finishes.
		public bool Disable { get; set; }

		public uint CWEId => 563;

		// Pairs the earlier node (Val1, an assignment target or a declarator) with the later
		// overwriting target (Val2) and the level to report. The after-method handler groups these
		// by Val1.
		private class ErrorBox
		{
			public SyntaxNode Val1 { get; }
			public SyntaxNode Val2 { get; }
			public uint Level { get; }

			public ErrorBox(SyntaxNode val1, SyntaxNode val2, uint level)
			{
				Val1 = val1;
				Val2 = val2;
				Level = level;
			}
		}

		// Descent filter for DescendantNodesAndSelf. It only decides whether a node's children are
		// searched; the node itself is still yielded. Children of bracketed argument lists and of
		// an assignment's right side are skipped. With `a[i] = f(b)`, the nodes `[i]` and `f(b)`
		// are yielded, but `i`, `f` and `b` are not.
		private static Func<SyntaxNode, bool> defaultFuncdescendIntoChildren = (syntaxNode) => !(syntaxNode is BracketedArgumentListSyntax) && (syntaxNode.Parent as AssignmentExpressionSyntax)?.Right != syntaxNode;

		// Tracking state for one scope: a method body, or an if, switch section or try that opens
		// its own scope. Every list holds syntax nodes, and entries are matched by reference or
		// through SyntaxNodeUtils comparisons.
		private class V3008CSharpRuleInfo
		{
			/// <summary>
			/// Declarators seen in this scope, including ones without an initializer. Only entries
			/// with a non-default initializer can produce an error in AdditionalStepsForIdentifier.
			/// A read of the variable removes its entry.
			/// </summary>
			public List<VariableDeclaratorSyntax> ListDeclarationIdentifier { get; }
			/// <summary>
			/// Pairs of reference-typed nodes linked by an assignment or initializer, where the
			/// second may be the same object as the first. The set is used to drop pending entries
			/// once both sides have been used.
			/// </summary>
			public HashSet<VariablesConnectionInfo> VariableConnections { get; }
			/// <summary>
			/// Assignment targets whose value has not yet been observed. A later assignment to a
			/// target still listed here queues an error.
			/// </summary>
			public List<SyntaxNode> ListAssignmentIdentifier { get; }
			/// <summary>
			/// Pending assignments copied from the enclosing scope when a switch section or try
			/// opens. They match in ApplyRuleV3008 only if they already have an error in
			/// TopErrorList.
			/// </summary>
			public List<SyntaxNode> TopAssignmentIdentifier { get; }
			public List<ErrorBox> ErrorList { get; set; }
			/// <summary>
			/// Errors copied from the enclosing scope alongside TopAssignmentIdentifier. They only
			/// serve as the check in ApplyRuleV3008 and are never reported from here.
			/// </summary>
			public List<ErrorBox> TopErrorList { get; set; }

			public V3008CSharpRuleInfo()
			{
				ListDeclarationIdentifier = new List<VariableDeclaratorSyntax>();
				VariableConnections = new HashSet<VariablesConnectionInfo>();
				ListAssignmentIdentifier = new List<SyntaxNode>();
				TopAssignmentIdentifier = new List<SyntaxNode>();
				ErrorList = new List<ErrorBox>();
				TopErrorList = new List<ErrorBox>();
			}
		}

		// One alias link between two nodes. Equality compares both nodes in order, so the HashSet
		// keeps one entry per ordered pair. The XOR hash puts (a, b) and (b, a) in the same
		// bucket, and Equals still tells them apart.
		private class VariablesConnectionInfo : IEquatable<VariablesConnectionInfo>
		{
			public SyntaxNode FirstVariable { get; }
			public SyntaxNode SecondVariable { get; }

			/// <summary>
			/// Each flag is set when its side is used as a call receiver, a property receiver or
			/// inside an argument. When both are set, ProcessIdentifierConnections removes the
			/// pending entries for the linked node.
			/// </summary>
			public bool FirstIsUsed { get; set; }
			public bool SecondIsUsed { get; set; }

			public VariablesConnectionInfo(SyntaxNode firstVariable, SyntaxNode secondVariable)
			{
				FirstVariable = firstVariable;
				SecondVariable = secondVariable;
			}

			public override bool Equals(object obj)
			{
				return obj is VariablesConnectionInfo variablesConnection && Equals(variablesConnection);
			}

			public override int GetHashCode()
			{
				return FirstVariable.GetHashCode() ^ SecondVariable.GetHashCode();
			}

			public bool Equals(VariablesConnectionInfo other)
			{
				return other.FirstVariable.Equals(FirstVariable) && other.SecondVariable.Equals(SecondVariable);
			}
		}

		// Each identifier, element access or member access inside an argument, including the
		// argument expression itself, counts as a read. Because isDescendantNodes is false, only
		// pending assignments that are that same variable as a whole are dropped here.
		public void VisitArgument(SemanticModelAdapter model, VisitInfo visitInfo, ArgumentSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			foreach (var dn in node.DescendantNodesAndSelf().Where(dn => dn is IdentifierNameSyntax || dn is ElementAccessExpressionSyntax || dn is MemberAccessExpressionSyntax))
				ExcludeIdentifiersAssigment(model, lastTag, dn, false);
		}

		// Unless every invoked method is reentrant per SyntaxNodeUtils, pending assignments to
		// non-locals are dropped, since the call can observe fields and properties. Then every
		// identifier or access below the invocation, not the invocation itself, counts as a read.
		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			ExcludeGlobalIdentifier(model, visitInfo, lastTag, new List<InvocationExpressionSyntax>() { node });

			foreach (var dn in node.DescendantNodes().Where(dn => dn is IdentifierNameSyntax || dn is ElementAccessExpressionSyntax || dn is MemberAccessExpressionSyntax))
				RemoveDeclarationAndAssignmentNodes(model, lastTag, dn);
		}

		// Declarators initialized with a ref expression are ignored entirely.
		public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			if (node.Initializer?.Value?.IsKind(SyntaxKind.RefExpression) == true)
				return;

			// The initializer is read at declaration time, unless it is a lambda or anonymous
			// method, whose body does not run here.
			if (node.Initializer != null && !(node.Initializer.Value is AnonymousFunctionExpressionSyntax))
				RemoveDeclarationAndAssignmentNodes(model, lastTag, node.Initializer, false);

			var value = node.Initializer?.Value;
			// This reads as "not a literal, or neither true nor false", because && binds tighter
			// than ||. `bool done = false;` is therefore not recorded, while `int n = 0;` is
			// recorded and later excused by IsInitializeDefault.
			if (!(value is LiteralExpressionSyntax)
				|| !value.IsKind(SyntaxKind.TrueLiteralExpression)
					&& !value.IsKind(SyntaxKind.FalseLiteralExpression)
			)
			{
				// The declarator's parent is the declaration, and its parent is checked for a for
				// statement. So `int i = 0` in `for (int i = 0; ...)` is never recorded.
				var parent = node.ParentSkippingParenthesized();
				if (!(parent?.ParentSkippingParenthesized() is ForStatementSyntax))
					lastTag.ListDeclarationIdentifier.Add(node);
			}

			// Alias links are built only after the initializer has been visited, so reads inside
			// it are processed first.
			if (node.Initializer != null)
				visitInfo.AfterNodeVisit += AfterVisitVariableDeclarator;
		}

		// Links the declarator to each node its reference-typed initializer may share an object
		// with. For `var list = holder.Items;`, the set gains (list, holder.Items) and (list,
		// holder).
		private void AfterVisitVariableDeclarator(object sender, AfterBlockVisitEventArgs e)
		{
			var model = e.Model;
			var node = (VariableDeclaratorSyntax)e.Node;
			var info = GetLastTag(e.VisitInfo);
			if (info == null)
				return;

			var possibleVariables = GetPossibleConnectedNodes(model, node.Initializer.Value);
			foreach (var possibleVariable in possibleVariables)
				info.VariableConnections.Add(new VariablesConnectionInfo(node, possibleVariable));
		}

		// Walks leftward through a call and member chain, yielding each reference-typed,
		// non-string link except invocations. It stops at an invocation annotated as returning a
		// new, non-internal value, at a value type, string or unknown type, or when the chain
		// ends. For `a.b.Get()`, the call is skipped, then `a.b` and `a` are yielded, provided
		// each is a reference type.
		private IEnumerable<ExpressionSyntax> GetPossibleConnectedNodes(SemanticModelAdapter model, ExpressionSyntax expression)
		{
			while (expression != null)
			{
				var invocationExpression = expression as InvocationExpressionSyntax;
				if (invocationExpression != null)
				{
					var newValueFlags = model.CheckMethodAnnotation(
						invocationExpression,
						(CSharpMethodAnnotation annotation) => annotation.IsReturnsNewValue && !annotation.IsReturnsInternal
					);
					if (newValueFlags)
						yield break;
				}

				var type = model.GetTypeSymbol(expression);
				if (type == null || !type.IsReferenceType || type.SpecialType == SpecialType.System_String)
					yield break;

				if (!expression.IsKind(SyntaxKind.InvocationExpression))
					yield return expression;

				expression = GetExpressionFromInvokeExpression(expression);
			}
		}

		// Steps from a call or member access to its receiver. A call also skips its method name:
		// `x.Foo()` gives `x`, while `Foo()` gives null because a bare identifier has no receiver.
		private static ExpressionSyntax GetExpressionFromInvokeExpression(ExpressionSyntax expression)
		{
			switch (expression)
			{
				case InvocationExpressionSyntax invocationExpression:
					return GetExpressionFromInvokeExpression(invocationExpression.Expression);
				case MemberAccessExpressionSyntax memberAccess:
					return memberAccess.Expression;
				default:
					return null;
			}
		}

		// Constructors, destructors, methods, operators, lambdas, anonymous methods, accessors and
		// local functions each open a fresh scope through CommonProcessingForMethod.
		public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitDestructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, DestructorDeclarationSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitOperatorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, OperatorDeclarationSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitConversionOperatorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConversionOperatorDeclarationSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitSimpleLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, SimpleLambdaExpressionSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitAnonymousMethodExpression(SemanticModelAdapter model, VisitInfo visitInfo, AnonymousMethodExpressionSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitAccessorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, AccessorDeclarationSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			// The condition is evaluated before either branch, so every variable it names counts
			// as read.
			RemoveDeclarationAndAssignmentNodes(
				model,
				lastTag,
				node.Condition.SkipParenthesize()
			);

			// For an if that AlwaysReturn reports as always returning, the whole statement counts
			// as reads in the enclosing scope. The if then gets its own info, so assignments
			// inside it are tracked apart from the outer ones.
			if (StatementSyntaxExtension.AlwaysReturn(node))
			{
				RemoveDeclarationAndAssignmentNodes(model, lastTag, node, true);
				visitInfo.Tag.Set(this, new V3008CSharpRuleInfo());
				visitInfo.AfterNodeVisit += VisitInfo_AfterIfStatementVisit;
			}
		}

		// Merges the if statement's own info, read from its tag, into the info GetLastTag returns.
		// Pending assignments to non-locals are dropped afterwards even when either info is null,
		// because that helper ignores null.
		private void VisitInfo_AfterIfStatementVisit(object sender, AfterBlockVisitEventArgs e)
		{
			var curInfo = GetLastTag(e.VisitInfo);
			var ifInfo = e.VisitInfo.Tag.Get<V3008CSharpRuleInfo>(this);
			if (ifInfo != null && curInfo != null)
				curInfo.ErrorList.AddRange(ifInfo.ErrorList);
			RemoveAssignmentGlobalIdentifier(e.Model, e.VisitInfo, curInfo);
		}

		// A then-branch may not run, so anything named in it is treated as read in the enclosing
		// scope. With `x = 1; if (c) x = 2;`, the first assignment is dropped rather than flagged.
		// Assignment right sides and indexers are not descended into.
		public void VisitExpressionStatement(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionStatementSyntax node, AnalysisResults results)
			=> RemoveDeclarationForIfStatementSyntax(model, GetLastTag(visitInfo), node);

		public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
			=> RemoveDeclarationForIfStatementSyntax(model, GetLastTag(visitInfo), node);

		private void RemoveDeclarationForIfStatementSyntax(SemanticModelAdapter model, V3008CSharpRuleInfo info, StatementSyntax node)
		{
			if (info == null)
				return;

			if (node.Parent is IfStatementSyntax)
				RemoveDeclarationAndAssignmentNodes(model, info, node, true, defaultFuncdescendIntoChildren);
		}

		// Same reasoning as the then-branch: anything the else branch names is no longer pending
		// outside it.
		public void VisitElseClause(SemanticModelAdapter model, VisitInfo visitInfo, ElseClauseSyntax node, AnalysisResults results)
			=> RemoveDeclarationAndAssignmentNodes(model, GetLastTag(visitInfo), node, true, defaultFuncdescendIntoChildren);

		// Loops are scanned before and again after the body is visited. A value assigned at the
		// end of an iteration can be read at the start of the next one, so `while (c) { Use(x); x
		// = 1; }` leaves no pending x.
		public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += AfterVisitBlockCycle;
			RemoveDeclarationAndAssignmentNodes(model, GetLastTag(visitInfo), node, true, defaultFuncdescendIntoChildren);
		}

		public void VisitForEachVariableStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += AfterVisitBlockCycle;
			RemoveDeclarationAndAssignmentNodes(model, GetLastTag(visitInfo), node, true, defaultFuncdescendIntoChildren);
		}

		public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += AfterVisitBlockCycle;
			RemoveDeclarationAndAssignmentNodes(model, GetLastTag(visitInfo), node, true, defaultFuncdescendIntoChildren);
		}

		// The switch expression is evaluated once, before any section, and counts as a read.
		public void VisitSwitchStatement(SemanticModelAdapter model, VisitInfo visitInfo, SwitchStatementSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			RemoveDeclarationAndAssignmentNodes(
				model,
				lastTag,
				node.Expression.SkipParenthesize()
			);
		}

		// Each section gets its own info, seeded with the enclosing pending assignments and
		// errors. The Where filters skip nodes already copied by reference. The whole section is
		// first scanned as reads against the enclosing info, so nothing named inside it stays
		// pending outside.
		public void VisitSwitchSection(SemanticModelAdapter model, VisitInfo visitInfo, SwitchSectionSyntax node, AnalysisResults results)
		{
			var lastInfo = GetLastTag(visitInfo);
			var newInfo = new V3008CSharpRuleInfo();
			if (lastInfo != null)
			{
				newInfo.TopAssignmentIdentifier.AddRange(lastInfo.ListAssignmentIdentifier);
				newInfo.TopAssignmentIdentifier.AddRange(lastInfo.TopAssignmentIdentifier.Where(ta => !newInfo.TopAssignmentIdentifier.Contains(ta)));

				newInfo.TopErrorList.AddRange(lastInfo.ErrorList);
				newInfo.TopErrorList.AddRange(lastInfo.TopErrorList.Where(err => !newInfo.TopErrorList.Contains(err)));
			}

			RemoveDeclarationAndAssignmentNodes(model, lastInfo, node, true, defaultFuncdescendIntoChildren);
			visitInfo.Tag.Set(this, newInfo);
			visitInfo.AfterNodeVisit += VisitInfo_AfterSwitchBlockVisit;
		}

		// Shared by switch sections and try statements. It appends the child scope's pending
		// assignments and queued errors to the info GetLastTag returns, so they can still pair
		// with later assignments or be reported.
		private void VisitInfo_AfterSwitchBlockVisit(object sender, AfterBlockVisitEventArgs e)
		{
			var oldInfo = GetLastTag(e.VisitInfo);
			var curInfo = e.VisitInfo.Tag.Get<V3008CSharpRuleInfo>(this);
			if (curInfo != null && oldInfo != null)
			{
				oldInfo.ListAssignmentIdentifier.AddRange(curInfo.ListAssignmentIdentifier);
				oldInfo.ErrorList.AddRange(curInfo.ErrorList);
			}
		}

		// The returned expression counts as a read. After the statement, pending assignments to
		// non-locals are dropped, because their values stay visible after the method leaves.
		public void VisitReturnStatement(SemanticModelAdapter model, VisitInfo visitInfo, ReturnStatementSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			RemoveDeclarationAndAssignmentNodes(model, lastTag, node, true, defaultFuncdescendIntoChildren);
			visitInfo.AfterNodeVisit += AfterReturnBlockVisit;
		}

		// A yield statement is handled like return: its expression is read, and non-local pending
		// assignments are dropped after it.
		public void VisitYieldStatement(SemanticModelAdapter model, VisitInfo visitInfo, YieldStatementSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			RemoveDeclarationAndAssignmentNodes(model, lastTag, node, true, defaultFuncdescendIntoChildren);
			visitInfo.AfterNodeVisit += AfterReturnBlockVisit;
		}

		private void AfterReturnBlockVisit(object sender, AfterBlockVisitEventArgs e)
		{
			var info = GetLastTag(e.VisitInfo);
			if (info == null)
				return;

			RemoveAssignmentGlobalIdentifier(e.Model, e.VisitInfo, info);
		}

		// A break that ends a switch section is ignored, since sections already have their own
		// scope. Any other break jumps out of a loop, so all pending tracking in the current scope
		// is cleared.
		public void VisitBreakStatement(SemanticModelAdapter model, VisitInfo visitInfo, BreakStatementSyntax node, AnalysisResults results)
		{
			if (node.ParentSkippingBlock() is SwitchSectionSyntax)
				return;
			ClearListIdentifiers(GetLastTag(visitInfo));
		}

		// Continue, goto, labels, throw and catch all make control reach code out of textual
		// order, so pending lists and connections are cleared. Queued errors are kept.
		public void VisitContinueStatement(SemanticModelAdapter model, VisitInfo visitInfo, ContinueStatementSyntax node, AnalysisResults results)
			=> ClearListIdentifiers(GetLastTag(visitInfo));

		public void VisitGotoStatement(SemanticModelAdapter model, VisitInfo visitInfo, GotoStatementSyntax node, AnalysisResults results)
			=> ClearListIdentifiers(GetLastTag(visitInfo));

		public void VisitLabeledStatement(SemanticModelAdapter model, VisitInfo visitInfo, LabeledStatementSyntax node, AnalysisResults results)
			=> ClearListIdentifiers(GetLastTag(visitInfo));

		// Inside a lock, other threads may observe fields, so pending non-local assignments are
		// dropped.
		public void VisitLockStatement(SemanticModelAdapter model, VisitInfo visitInfo, LockStatementSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			RemoveAssignmentGlobalIdentifier(model, visitInfo, lastTag);
		}

		public void VisitThrowStatement(SemanticModelAdapter model, VisitInfo visitInfo, ThrowStatementSyntax node, AnalysisResults results)
			=> ClearListIdentifiers(GetLastTag(visitInfo));

		// A try is seeded from the enclosing scope like a switch section, and merged back by the
		// same after-visit handler.
		public void VisitTryStatement(SemanticModelAdapter model, VisitInfo visitInfo, TryStatementSyntax node, AnalysisResults results)
		{
			var lastInfo = GetLastTag(visitInfo);
			var newInfo = new V3008CSharpRuleInfo();
			if (lastInfo != null)
			{
				newInfo.TopAssignmentIdentifier.AddRange(lastInfo.ListAssignmentIdentifier);
				newInfo.TopAssignmentIdentifier.AddRange(lastInfo.TopAssignmentIdentifier.Where(ta => !newInfo.TopAssignmentIdentifier.Contains(ta)));

				newInfo.TopErrorList.AddRange(lastInfo.ErrorList);
				newInfo.TopErrorList.AddRange(lastInfo.TopErrorList.Where(err => !newInfo.TopErrorList.Contains(err)));
			}

			RemoveDeclarationAndAssignmentNodes(model, lastInfo, node, true, defaultFuncdescendIntoChildren);
			visitInfo.Tag.Set(this, newInfo);
			visitInfo.AfterNodeVisit += VisitInfo_AfterSwitchBlockVisit;
		}

		public void VisitCatchClause(SemanticModelAdapter model, VisitInfo visitInfo, CatchClauseSyntax node, AnalysisResults results)
			=> ClearListIdentifiers(GetLastTag(visitInfo));

		public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += AfterVisitBlockCycle;
			RemoveDeclarationAndAssignmentNodes(model, GetLastTag(visitInfo), node, true, defaultFuncdescendIntoChildren);
		}

		public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += AfterVisitBlockCycle;
			RemoveDeclarationAndAssignmentNodes(model, GetLastTag(visitInfo), node, true);
		}

		// Only operators that IsBoolOperation or IsBitwiseOperation accept make their operands
		// count as reads here.
		public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
		{
			if (node.OperatorToken.IsBoolOperation() || node.OperatorToken.IsBitwiseOperation())
			{
				var lastTag = GetLastTag(visitInfo);
				if (lastTag == null)
					return;
				RemoveDeclarationAndAssignmentNodes(model, lastTag, node, true, defaultFuncdescendIntoChildren);
			}
		}

		// `x++` and `++x` read their operand, so a pending `x = 0` before them is dropped. An
		// index changed this way also drops pending element accesses such as `arr[i]`.
		public void VisitPostfixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, PostfixUnaryExpressionSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;
			RemoveDeclarationAndAssignmentNodes(model, lastTag, node.Operand, true);
		}

		public void VisitPrefixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, PrefixUnaryExpressionSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;
			RemoveDeclarationAndAssignmentNodes(model, lastTag, node.Operand, true);
		}

		// Handles one assignment: first its reads, then the duplicate check, then recording the
		// target, then alias links after the visit. Ref assignments are skipped entirely.
		public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
		{
			var info = GetLastTag(visitInfo);
			if (info == null ||
				node.Right.IsKind(SyntaxKind.RefExpression))
				return;

			// The right side is read before the target is written, so `x = x + 1` drops a pending
			// `x = 0` before the check runs. An assignment written directly as an if condition has
			// its whole text scanned instead.
			if (node.ParentSkippingParenthesized() is IfStatementSyntax)
				RemoveDeclarationAndAssignmentNodes(model, info, node, true, defaultFuncdescendIntoChildren);
			else
				RemoveDeclarationAndAssignmentNodes(model, info, node.Right, false);
			// Calls on the right side that are not reentrant can observe fields, so they drop
			// pending non-local assignments.
			ExcludeGlobalIdentifier(model, visitInfo, info, node.Right.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>());
			// A plain identifier now refers to a new object, so its old alias links are discarded.
			if (node.Left.IsKind(SyntaxKind.IdentifierName))
				RemoveConnectionsForNode(model, info, node.Left);

			ApplyRuleV3008(model, info, node);

			// A setter of a non-trivial property of this class, as judged by IsMemberThisClass and
			// TypeUtils, may read other state, so pending non-local assignments are dropped.
			var expressionRemoveAssignmentMember = node.Left.SkipParenthesize();
			if (model.TryGetSymbol(expressionRemoveAssignmentMember, out IPropertySymbol propertySymbol) &&
				expressionRemoveAssignmentMember.IsMemberThisClass(model, false) &&
				TypeUtils.IsTrivialProperty(model, propertySymbol) == false)
			{
				RemoveAssignmentGlobalIdentifier(model, visitInfo, info);
			}

			visitInfo.AfterNodeVisit += AfterVisitAssignment;
		}

		// After the assignment is visited, links the target to each node the right side may alias.
		// Both sides must be reference types other than string. For `a = b.c;`, the set gains (a,
		// b.c) and (a, b).
		private void AfterVisitAssignment(object sender, AfterBlockVisitEventArgs e)
		{
			var node = (AssignmentExpressionSyntax)e.Node;
			var model = e.Model;
			var info = GetLastTag(e.VisitInfo);
			if (info == null)
				return;

			var type = model.GetTypeSymbol(node.Left);
			if (type == null || !type.IsReferenceType || type.SpecialType == SpecialType.System_String)
				return;

			type = model.GetTypeSymbol(node.Right);
			if (type == null || !type.IsReferenceType || type.SpecialType == SpecialType.System_String)
				return;

			if (node.Right is InvocationExpressionSyntax invocationExpression)
			{
				var newValueFlags = model.CheckMethodAnnotation(
					invocationExpression,
					(CSharpMethodAnnotation annotation) => annotation.IsReturnsNewValue && !annotation.IsReturnsInternal
				);
				if (newValueFlags)
					return;
			}

			var possibleVariables = GetPossibleConnectedNodes(model, node.Right);
			foreach (var possibleVariable in possibleVariables)
				info.VariableConnections.Add(new VariablesConnectionInfo(node.Left, possibleVariable));
		}

		public void VisitAwaitExpression(SemanticModelAdapter model, VisitInfo visitInfo, AwaitExpressionSyntax node, AnalysisResults results)
		{
			var lastTag = GetLastTag(visitInfo);
			if (lastTag == null)
				return;

			RemoveDeclarationAndAssignmentNodes(model, lastTag, node, true);
		}

		public void VisitLocalFunctionStatement(SemanticModelAdapter model, VisitInfo visitInfo, LocalFunctionStatementSyntax node, AnalysisResults results)
			=> CommonProcessingForMethod(visitInfo, node);

		// Removes every connection in which either side is the same variable as the target.
		private void RemoveConnectionsForNode(SemanticModelAdapter model, V3008CSharpRuleInfo info, SyntaxNode targetVariableNode)
			=> info.VariableConnections.RemoveWhere(connection => ConnectionTargetNodeComparator(model, connection, targetVariableNode));

		private static bool ConnectionTargetNodeComparator(SemanticModelAdapter model, VariablesConnectionInfo connection, SyntaxNode targetVariableNode)
		{
			if (SyntaxNodeUtils.AreNodesTheSameVariable(
					model, 
					connection.FirstVariable, 
					targetVariableNode, 
					SyntaxNodeUtils.NodesComparrisonOptions.CompareIdentifierForVarDeclarator
				))
				return true;

			if (SyntaxNodeUtils.AreNodesTheSameVariable(
					model, 
					connection.SecondVariable, 
					targetVariableNode, 
					SyntaxNodeUtils.NodesComparrisonOptions.CompareIdentifierForVarDeclarator
				))
				return true;

			return false;
		}

		// Core check. It looks for a pending earlier assignment to the same target and queues an
		// ErrorBox if one exists. Otherwise it records the target as pending.
		private void ApplyRuleV3008(SemanticModelAdapter model, V3008CSharpRuleInfo info, AssignmentExpressionSyntax node)
		{
			// `??=` only assigns when the target is null, so it never overwrites a value and is
			// skipped.
			if (node.IsKind(SyntaxKind.CoalesceAssignmentExpression))
				return;

			var left = node.Left.SkipParenthesize();

			SyntaxNode oldNodeAssignmentIdentifier = null;
			// The duplicate search runs only for operators that IsAssignmentOperation rejects. The
			// others go straight to recording.
			if (!node.OperatorToken.IsAssignmentOperation())
			{
				// Chained assignments such as `a = b = 1` skip the search. The ancestor walk stops
				// at the nearest lambda or local function, so an assignment inside a lambda body
				// is not treated as nested.
				var isInsideAnotherAssignment = node
					.Ancestors()
					.TakeWhile(
						anc => !(anc is AnonymousFunctionExpressionSyntax) && !(anc is LocalFunctionStatementSyntax)
					)
					.Any(n => n is AssignmentExpressionSyntax);

				if (!isInsideAnotherAssignment)
				{
					// A pending assignment inherited from the enclosing scope is reused only if it
					// already appears as Val1 of an inherited error. Otherwise the scope's own
					// pending list is searched.
					oldNodeAssignmentIdentifier = info
						.TopAssignmentIdentifier
						.FirstOrDefault(
							identifier => SyntaxNodeUtils.AreNodesTheSameVariable(
								model,
								identifier,
								left,
								options
							)
						);

					if (oldNodeAssignmentIdentifier != null &&
						!info.TopErrorList.Any(err => err.Val1 == oldNodeAssignmentIdentifier))
					{
						oldNodeAssignmentIdentifier = null;
					}

					oldNodeAssignmentIdentifier = oldNodeAssignmentIdentifier ?? info
						.ListAssignmentIdentifier
						.FirstOrDefault(
							identifier => SyntaxNodeUtils.AreNodesTheSameVariable(
								model,
								identifier,
								left,
								options
							)
						);

					if (oldNodeAssignmentIdentifier != null)
					{
						// The function returns without recording the new target, so the earlier
						// node stays pending as Val1 for any further pair.
						info.ErrorList.Add(
							new ErrorBox(
								oldNodeAssignmentIdentifier, 
								left, 
								GetLevelToPropety(model, oldNodeAssignmentIdentifier, left)
							)
						);
						return;
					}
				}
			}

			var right = node.Right.SkipParenthesize();
			// Member and element targets first have their own parts, such as `a` in `a.b`, scanned
			// as reads. Non-trivial properties are not recorded, since their setters may have
			// effects.
			switch (left)
			{
				case MemberAccessExpressionSyntax memberAccessExpression:
					RemoveDeclarationAndAssignmentNodes(model, info, memberAccessExpression, true);
					if (model.TryGetSymbol(memberAccessExpression, out IPropertySymbol propertySymbol) &&
						TypeUtils.IsTrivialProperty(model, propertySymbol) == false)
					{
						break;
					}
					if (!IgnoreAddListAssignment(model, left, right))
						info.ListAssignmentIdentifier.Add(memberAccessExpression);
					break;
				case IdentifierNameSyntax assignmentIdentifier:
					// A returned declarator means an initialized declaration is being overwritten.
					// It is not reported when the assignment sits inside a variable declarator,
					// such as `var y = x = 5`, checked up to the nearest lambda or local function.
					var checkError = AdditionalStepsForIdentifier(model, info, assignmentIdentifier, node);
					if (checkError != null &&
						!node
							.Ancestors(true)
							.TakeWhile(anc => 
								!(anc is AnonymousFunctionExpressionSyntax) &&
								!(anc is LocalFunctionStatementSyntax)
							)
							.Any(n => n is VariableDeclaratorSyntax))
					{
						info.ErrorList.Add(new ErrorBox(checkError, left, 3));
					}
					break;
				case ElementAccessExpressionSyntax elementAccessExpression:
					RemoveDeclarationAndAssignmentNodes(model, info, elementAccessExpression, true);
					if (!IgnoreAddListAssignment(model, left, right))
						info.ListAssignmentIdentifier.Add(elementAccessExpression);
					break;
			}
		}

		// Decides which targets are never recorded as pending. These are assignments written
		// directly in a for header, such as `i = next` in the incrementor, assignments of null,
		// and targets whose access chain includes a property annotated with AllowReassignment. A
		// null left or right returns false.
		private static bool IgnoreAddListAssignment(SemanticModelAdapter model, ExpressionSyntax left, ExpressionSyntax right)
		{
			if (left is null || right is null)
				return false;
			// Partial exclusion 'for' cycle.
			if (left.ParentSkippingParenthesized()?.ParentSkippingParenthesized() is ForStatementSyntax)
				return true;
			if (right.IsKind(SyntaxKind.NullLiteralExpression))
				return true;

			bool isLeftVarProperty(ExpressionSyntax exp) =>
				model.CheckPropertyAnnotation(
					model.GetSymbol(exp) as IPropertySymbol,
					(CSharpPropertyAnnotation propAnotation) => propAnotation.AllowReassignment == true
				);

			// Partial class property exclusion.
			if (left.GetAllExpressions().Any(isLeftVarProperty))
				return true;

			return false;
		}

		// Chooses the reported level, 2 or 3. The bool case gives 3 when both assignments set a
		// bool from a literal in the same block and at least one statement lies between them. For
		// example, `f = true; Work(); f = false;` has indices 0 and 2, and 0 + 1 < 2.
		private uint GetLevelToPropety(SemanticModelAdapter model, SyntaxNode exp1, ExpressionSyntax exp2)
		{
			var ex1Parent = exp1.ParentFirstBlock();
			// Partial sample do-while
			if (exp1.ParentFirstBlock() == exp2.ParentFirstBlock() &&
				model.GetTypeSymbol(exp1)?.FullName() == typeof(bool).FullName &&
				model.GetTypeSymbol(exp2)?.FullName() == typeof(bool).FullName &&
				exp1.Parent is AssignmentExpressionSyntax assignmentExp1 &&
				assignmentExp1.Right.IsKindEqual(SyntaxKind.TrueLiteralExpression, SyntaxKind.FalseLiteralExpression) &&
				exp2.Parent is AssignmentExpressionSyntax assignmentExp2 &&
				assignmentExp2.Right.IsKindEqual(SyntaxKind.TrueLiteralExpression, SyntaxKind.FalseLiteralExpression))
			{
				var exChildList = ex1Parent.ChildNodes().ToList();
				if (exChildList.IndexOf(exp1.Parent.Parent) + 1 < exChildList.IndexOf(exp2.Parent.Parent))
					return 3;
			}

			// A non-property target gives 3 only when its token name is "result" in any letter
			// case, and 2 otherwise. A property with no declaring syntax in source, other than an
			// element access, gives 3.
			var symbol = model.GetSymbol(exp2);
			if (symbol?.Kind != SymbolKind.Property)
			{
				var identifierStr = exp2.GetTokenName();
				if (identifierStr?.ToString().ToLowerInvariant() != "result")
					return 2;
				else
					return 3;
			}

			var comparingDeclaringSyntax = symbol.DeclaringSyntaxReferences;
			if (comparingDeclaringSyntax.Count() == 0 && !(exp2 is ElementAccessExpressionSyntax))
				return 3;
			return 2;
		}

		// For an identifier target, it returns the declarator whose initializer is being
		// overwritten, or null after recording the target as pending. `int n = Compute(); n = 5;`
		// returns the declarator.
		private SyntaxNode AdditionalStepsForIdentifier(SemanticModelAdapter model, V3008CSharpRuleInfo info, IdentifierNameSyntax assignmentIdentifier, AssignmentExpressionSyntax node)
		{
			var declarationIdentifier = info.ListDeclarationIdentifier.FirstOrDefault(
					ldi => SyntaxNodeUtils.CheckNodesSimilarity(model,
						ldi,
						assignmentIdentifier,
						SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways));
			// Default-looking initializers are excused, so `int n = 0; n = 5;` is not flagged. The
			// operator rule is the same as in ApplyRuleV3008.
			if (declarationIdentifier?.Initializer != null
				&& !IsInitializeDefault(model, declarationIdentifier)
				&& !node.OperatorToken.IsAssignmentOperation())
			{
				Level = 3;
				return declarationIdentifier;
			}
			else
				RemoveDeclarationAndAssignmentNodes(model, info, node, true);

			var symbol = model.GetSymbol(assignmentIdentifier);
			// A property reached through a chain containing an AllowReassignment property is never
			// recorded.
			var oldOnAssignmentParameter = symbol?.Kind == SymbolKind.Property &&
						assignmentIdentifier
						.GetAllExpressions()
						.Any(
							exp => model.CheckPropertyAnnotation(
								model.GetSymbol(exp) as IPropertySymbol,
								(CSharpPropertyAnnotation propAnotation) => propAnotation.AllowReassignment == true
							)
						);

			if (oldOnAssignmentParameter)
				return null;

			// Add expression to assignment list if not in node with initializer
			if (!assignmentIdentifier
					.Ancestors(true)
					.Any(parent => parent is InitializerExpressionSyntax) &&
				// skip non-trivial properties.
				!(symbol is IPropertySymbol propertySymbol &&
				TypeUtils.IsTrivialProperty(model, propertySymbol) == false))
			{
				if (!IgnoreAddListAssignment(
					model,
					node.Left.SkipParenthesize(),
					node.Right.SkipParenthesize()))
				{
					info.ListAssignmentIdentifier.Add(assignmentIdentifier);
				}
			}

			return null;
		}

		// Treats as default: a `default` expression, and a member access whose name is Zero or
		// Empty in any letter case, such as `string.Empty`. It also accepts a literal whose
		// constant is the default value, prints as "-1", or is the empty string.
		private bool IsInitializeDefault(SemanticModelAdapter model, VariableDeclaratorSyntax variableDeclarator)
		{
			if (variableDeclarator.Initializer.Value is DefaultExpressionSyntax)
				return true;

			object convalue = model.GetConstantValue(variableDeclarator.Initializer.Value).Value;
			var str = (variableDeclarator.Initializer.Value as MemberAccessExpressionSyntax)?.Name.ToString();
			return (str != null && (str.ToLower() == "zero" || str.ToLower() == "empty")) || variableDeclarator.Initializer.Value.IsLiteralExpression() && (convalue.IsEqualsDefault()
				|| convalue.ToString() == "-1" || convalue.Equals(""));
		}

		// Forgets all pending declarators, assignments and alias links after a jump. ErrorList is
		// kept, so pairs queued before the jump are still reported.
		private void ClearListIdentifiers(V3008CSharpRuleInfo info)
		{
			if (info == null)
				return;
			info.ListDeclarationIdentifier.Clear();
			info.ListAssignmentIdentifier.Clear();
			info.VariableConnections.Clear();
		}

		// Treats every identifier, element access and member access under the node, including the
		// node itself, as a read, following the optional descent filter. The Name of a member
		// access is excluded on its own, so `a.b` yields `a.b` and `a` but not `b`. A null info is
		// tolerated by both callees.
		private void RemoveDeclarationAndAssignmentNodes(SemanticModelAdapter model, V3008CSharpRuleInfo info, SyntaxNode node, bool isExcludeElementAccessWithIndex = true, Func<SyntaxNode, bool> descendIntoChildren = null)
		{
			var identifiers = node
				.DescendantNodesAndSelf(descendIntoChildren)
				.Where(dn =>
					((dn as IdentifierNameSyntax) is IdentifierNameSyntax ins &&
					(ins.Parent as MemberAccessExpressionSyntax)?.Name != ins) ||
					(dn is ElementAccessExpressionSyntax) ||
					(dn is MemberAccessExpressionSyntax)
				);
			foreach (var dInformation in identifiers)
			{
				ExcludeIdentifiersAssigment(model, info, dInformation, true);
				// Exclude identifier if it mentions in list access assignments with another identifier index.
				if (isExcludeElementAccessWithIndex == true)
					ExcludeIdentifiersMentioningIdentifierAsArgument(model, info, dInformation);
			}
		}

		// Applies one read. A local or parameter loses its declarator entry, alias links are
		// updated, and then pending assignments are dropped.
		private void ExcludeIdentifiersAssigment(SemanticModelAdapter model, V3008CSharpRuleInfo info, SyntaxNode childNode, bool isDescendantNodes = false)
		{
			if (info == null)
				return;

			var modelSymbol = model.GetSymbol(childNode);
			if (modelSymbol?.Kind == SymbolKind.Local || modelSymbol?.Kind == SymbolKind.Parameter)
				info.ListDeclarationIdentifier.RemoveAll(di => SyntaxNodeUtils.CheckNodesSimilarity(model, di, childNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways));

			ProcessIdentifierConnections(model, info, childNode);

			// In descendant mode, reading `a` also drops pending `a.b = 1` or `a[0] = 1`, because
			// any part of the pending node may match. Otherwise only a pending entry that is the
			// same variable as a whole is dropped.
			if (isDescendantNodes == true)
				info.ListAssignmentIdentifier.RemoveAll(ai =>
				{
					return ai.DescendantNodesAndSelf().Any(
						dn => SyntaxNodeUtils.AreNodesTheSameVariable(
							model,
							dn,
							childNode
						)
					);
				});
			else
				info.ListAssignmentIdentifier.RemoveAll(ai
					=> SyntaxNodeUtils.AreNodesTheSameVariable(
						model,
						ai,
						childNode));
		}

		// Marks alias links as used when the node is used, and drops the linked node's pending
		// entries once both sides of a link have been used.
		private void ProcessIdentifierConnections(SemanticModelAdapter model, V3008CSharpRuleInfo info, SyntaxNode nodeToCheck)
		{
			// A use counts when the node is the receiver of a call or property, the receiver of a
			// `?.` call, or lies in an argument that UpToKind finds before reaching a block or
			// method.
			bool IsCallerOrArgument(SemanticModelAdapter d, SyntaxNode node)
			{
				if (node.Parent is MemberAccessExpressionSyntax memberAccess && memberAccess.Expression == node)
				{
					if (memberAccess.Parent.IsKind(SyntaxKind.InvocationExpression))
						return true;
					var identifierKind = d.GetSymbol(memberAccess)?.Kind;
					if (identifierKind == SymbolKind.Property)
						return true;
				}
				if (node.Parent is ConditionalAccessExpressionSyntax ternaryAccess && ternaryAccess.Expression == node &&
					ternaryAccess.WhenNotNull is InvocationExpressionSyntax)
				{
					return true;
				}
				var argument = node.UpToKind(SyntaxKind.Argument, SyntaxKind.Block, SyntaxKind.MethodDeclaration);
				if (argument?.IsKind(SyntaxKind.Argument) == true)
					return true;

				return false;
			}

			if (!IsCallerOrArgument(model, nodeToCheck))
				return;

			var connections = FindConnectionsForNode(nodeToCheck, model, info);
			foreach (var (connection, isFirstVariable) in connections)
			{
				SyntaxNode connectedNode;
				if (isFirstVariable == true)
				{
					connectedNode = connection.SecondVariable;
					connection.FirstIsUsed = true;
				}
				else
				{
					connectedNode = connection.FirstVariable;
					connection.SecondIsUsed = true;
				}
				// Example: after `var list = holder.Items;`, calling `list.Add(v)` marks the list
				// side, and `Print(holder)` then marks the other side of (list, holder). Only then
				// are list's pending entries removed.
				if (connection.FirstIsUsed && connection.SecondIsUsed)
				{
					info.ListDeclarationIdentifier.RemoveAll(node
						=> ConnectedNodeComparator(model, node, connectedNode));
					info.ListAssignmentIdentifier.RemoveAll(node
						=> ConnectedNodeComparator(model, node, connectedNode));
				}
			}
		}

		// Reduces the pending node with GetLowestDescendantByAccess before comparing. The option
		// lets a declarator stored in a connection match identifiers.
		internal static bool ConnectedNodeComparator(SemanticModelAdapter model, SyntaxNode node, SyntaxNode connectedNode)
			=> SyntaxNodeUtils.AreNodesTheSameVariable(
				model,
				node.GetLowestDescendantByAccess(),
				connectedNode,
				SyntaxNodeUtils.NodesComparrisonOptions.CompareIdentifierForVarDeclarator
			);

		// Lazily yields each connection touching the node and which side matched. A connection
		// whose two sides both match is yielded once, as its first side.
		private IEnumerable<(VariablesConnectionInfo, bool)> FindConnectionsForNode(SyntaxNode node, SemanticModelAdapter model, V3008CSharpRuleInfo info)
		{
			foreach (var connection in info.VariableConnections)
			{
				if (SyntaxNodeUtils.AreNodesTheSameVariable(model, connection.FirstVariable, node, SyntaxNodeUtils.NodesComparrisonOptions.CompareIdentifierForVarDeclarator))
					yield return (connection, true);
				else if (SyntaxNodeUtils.AreNodesTheSameVariable(model, connection.SecondVariable, node, SyntaxNodeUtils.NodesComparrisonOptions.CompareIdentifierForVarDeclarator))
					yield return (connection, false);
			}
		}

		// Drops pending element accesses whose index arguments name the given variable, since the
		// same text then addresses another element.
		private void ExcludeIdentifiersMentioningIdentifierAsArgument(SemanticModelAdapter model, V3008CSharpRuleInfo info, SyntaxNode Identifier)
		{
			info?.ListAssignmentIdentifier.RemoveAll(ai =>
			{
				if (!(ai is ElementAccessExpressionSyntax eaes))
					return false;
				return eaes.ArgumentList.Arguments.Any(arg => arg.Expression.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().Any(localIdentifier => SyntaxNodeUtils.AreNodesTheSameVariable(model, localIdentifier, Identifier)));
			}
			);
		}

		// The second loop scan, after the body is visited. It does not apply the index exclusion
		// and uses the same descent filter as the first scan.
		private void AfterVisitBlockCycle(object sender, AfterBlockVisitEventArgs e)
			=> RemoveDeclarationAndAssignmentNodes(e.Model, GetLastTag(e.VisitInfo), e.Node, false, defaultFuncdescendIntoChildren);

		// Subscribes the end-of-body handler, installs a fresh info in this node's tag, then
		// clears whatever info GetLastTag returns.
		private void CommonProcessingForMethod(VisitInfo visitInfo, SyntaxNode node)
		{
			visitInfo.AfterNodeVisit += VisitMethodDeclaration_AfterBlockVisit;
			visitInfo.Tag.Set(this, new V3008CSharpRuleInfo());
			ClearListIdentifiers(GetLastTag(visitInfo));

			Disable = node.DescendantTrivia().Any(dt => dt.IsKind(SyntaxKind.IfDirectiveTrivia));
		}

		// Reports the queued pairs for this body, read from the node's own tag, once its visit
		// ends.
		private void VisitMethodDeclaration_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
		{
			Disable = false;
			var info = (sender as VisitInfo).Tag.Get<V3008CSharpRuleInfo>(this);
			if (info == null)
				return;

			// Only pairs whose Val1 appears in exactly one ErrorBox are reported.
			foreach (var error in info.ErrorList.GroupBy(err => err.Val1).Where(errGroup => errGroup.Count() == 1).SelectMany(err => err))
			{
				// Partial excldue if node in 'try'.
				if (error.Val1.Ancestors(true).Any(x => x is TryStatementSyntax && ((TryStatementSyntax)x).Block?.Contains(error.Val1) == true &&
							error.Val2.Ancestors(true).Any(x => x is TryStatementSyntax && ((TryStatementSyntax)x).Finally?.Contains(error.Val2) == true)))
					continue;
				// Partial excldue if node in 'try'.
				if (error.Val1.Ancestors(true).Any(x => x is TryStatementSyntax && ((TryStatementSyntax)x).Finally?.Contains(error.Val1) == true &&
							error.Val2.Ancestors(true).Any(x => x is TryStatementSyntax && ((TryStatementSyntax)x).Block?.Contains(error.Val2) == true)))
					continue;

				var lineNumberV1 = error.Val1.GetLineNumber();
				var lineNumberV2 = error.Val2.GetLineNumber();
				var listSameLinePositions = string.Join(", ", new List<int>() { lineNumberV2, lineNumberV1 });

				e.Results.AppendError(
					this,
					new List<int>() { lineNumberV2, lineNumberV1 },
					string.Format(AnalyzerResources.V3008Message, (lineNumberV1 == lineNumberV2) ? lineNumberV1.ToString() : listSameLinePositions),
					string.Format(AnalyzerResources.V3008VerboseMessage, error.Val2.GetNormalizedText(), (lineNumberV1 == lineNumberV2) ? lineNumberV1.ToString() : listSameLinePositions),
					error.Level
				);
			}
		}

		// All returns true for an empty sequence, so an assignment with no calls on its right side
		// drops nothing here.
		private void ExcludeGlobalIdentifier(SemanticModelAdapter model, VisitInfo visitInfo, V3008CSharpRuleInfo info, IEnumerable<InvocationExpressionSyntax> InvocationExpressionSyntax)
		{
			if(InvocationExpressionSyntax.All(ies => SyntaxNodeUtils.IsReentrantMethod(model, ies) == true))
				return;

			RemoveAssignmentGlobalIdentifier(model, visitInfo, info);
		}

		// Drops pending assignments whose symbol is known and is not a local, such as fields,
		// properties and parameters. A node with no resolvable symbol is kept.
		private void RemoveAssignmentGlobalIdentifier(SemanticModelAdapter model, VisitInfo visitInfo, V3008CSharpRuleInfo info)
		{
			Func<SyntaxNode, bool> isAssignmentGlobalIdentifier = ai =>
			{
				var assignmentIdentifierSymbolKind = model.GetSymbol(ai.GetLowestDescendantByAccess())?.Kind;
				if (assignmentIdentifierSymbolKind != null && assignmentIdentifierSymbolKind != SymbolKind.Local)
					return true;
				return false;
			};

			if (info != null)
			{
				info.ListAssignmentIdentifier.RemoveAll(ai => isAssignmentGlobalIdentifier(ai));

				// Inherited entries are shared nodes, so they are removed by reference from both
				// lists of every info in ParentContainer, including the scope they were copied
				// from.
				var excludeAssignmentIdentifier = info.TopAssignmentIdentifier.Where(ai => isAssignmentGlobalIdentifier(ai)).ToList();
				foreach (var singleBlock in visitInfo.ParentContainer)
				{
					singleBlock.Tag.Get<V3008CSharpRuleInfo>(this)?.ListAssignmentIdentifier.RemoveAll(ai => excludeAssignmentIdentifier.Contains(ai));
					singleBlock.Tag.Get<V3008CSharpRuleInfo>(this)?.TopAssignmentIdentifier.RemoveAll(ai => excludeAssignmentIdentifier.Contains(ai));
				}
			}
		}

		// Every hook reaches state only through this call. A null result means no info exists yet,
		// and hooks either return early or pass it to helpers that ignore null.
		private V3008CSharpRuleInfo GetLastTag(VisitInfo visitInfo) => visitInfo.ParentContainer.GetLastTag<V3008CSharpRuleInfo>(this);
	}
}
