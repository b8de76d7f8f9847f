/*
 * Overrides Roslyn `CSharpSyntaxWalker` visit methods for nodes from destructors through foreach
 * loops. Each one hands `CommonVisit` three things: the rule interface type, a lambda that calls
 * that interface's method with `Model`, the visit info, the node and `Result`, and a lambda that
 * continues the base traversal into the node's children. Loops, element access and expression
 * statements also pass before and after handlers for virtual-value processing. The before handler
 * returns a tuple of one container and a list, either of which may be null; the after handler
 * receives containers. For do and foreach loops, the container made in the before handler is kept
 * in a local that the after handler reads, so the after step relies on the before step having run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
	public partial class CSharpRulesWalker : CSharpSyntaxWalker, IDisposable
	{
		#region implementing Visit*() methods

		public override void VisitDestructorDeclaration(DestructorDeclarationSyntax node)
		{
			// An unsafe modifier makes the override return before `CommonVisit`, so no rule sees
			// the destructor and its body is not walked; the event and field overrides below make
			// the same check.
			if (node.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
				return;

			// The rule is cast with `as`, so a rule that does not implement
			// `IVisitDestructorDeclarationRule` would give null here; the interface type passed
			// first is what `CommonVisit` receives alongside it.
			CommonVisit(typeof(IVisitDestructorDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitDestructorDeclarationRule).VisitDestructorDeclaration(Model, visitInfo, node, Result),
				() => base.VisitDestructorDeclaration(node));
		}

		/// <summary>
		/// A plain `CSharpSyntaxWalker` reaches documentation comments and directives such as
		/// `#elif`, `#else` and `#endif` only when its depth is
		/// `SyntaxWalkerDepth.StructuredTrivia`, so these overrides depend on how the walker was
		/// constructed.
		/// </summary>
		public override void VisitDocumentationCommentTrivia(DocumentationCommentTriviaSyntax node)
		{
			CommonVisit(typeof(IVisitDocumentationCommentTriviaRule), node,
				(rule, visitInfo) => (rule as IVisitDocumentationCommentTriviaRule).VisitDocumentationCommentTrivia(Model, visitInfo, node, Result),
				() => base.VisitDocumentationCommentTrivia(node));
		}

		public override void VisitDoStatement(DoStatementSyntax node)
		{
			// Starts null and is assigned only inside the before handler; the after lambda closes
			// over this same variable, so it sees whatever `BeforeProcessDoWhile` produced.
			VirtualValuesContainer doWhileContainer = null;

			CommonVisit(typeof(IVisitDoStatementRule), node,
				(rule, visitInfo) => (rule as IVisitDoStatementRule).VisitDoStatement(Model, visitInfo, node, Result),
				() => base.VisitDoStatement(node),
				beforeVirtualValuesProcessHandler: () =>
				{
					VirtualValuesProcessor.BeforeProcessDoWhile(node, out doWhileContainer);
					// The do-loop container is returned as the tuple's first item with no list;
					// the cast on null gives `Tuple.Create` a type to infer for the second item.
					return Tuple.Create(doWhileContainer, (List<VirtualValuesContainer>)null);
				},
				afterVirtualValuesProcessHandler: containers =>
				{
					// Reads the captured local rather than the `containers` argument, pairing this
					// node with the exact container its own before step created.
					VirtualValuesProcessor.AfterProcessDoWhile(node, doWhileContainer);
				});
		}

		public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
		{
			CommonVisit(typeof(IVisitElementAccessExpressionRule), node,
				(rule, visitInfo) => (rule as IVisitElementAccessExpressionRule).VisitElementAccessExpression(Model, visitInfo, node, Result),
				() => base.VisitElementAccessExpression(node),
				beforeVirtualValuesProcessHandler: () =>
				{
					// Nothing is prepared ahead of element access, so both tuple items are null;
					// the explicit type arguments are needed because `Tuple.Create` cannot infer
					// types from null literals.
					return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null);
				},
				afterVirtualValuesProcessHandler: containers =>
				{
					// Only the after step does work for element access, and it is keyed by the
					// node alone.
					VirtualValuesProcessor.AfterProcessElementAccessExpression(node);
				});
		}

		public override void VisitElementBindingExpression(ElementBindingExpressionSyntax node)
		{
			CommonVisit(typeof(IVisitElementBindingExpressionRule), node,
				(rule, visitInfo) => (rule as IVisitElementBindingExpressionRule).VisitElementBindingExpression(Model, visitInfo, node, Result),
				() => base.VisitElementBindingExpression(node));
		}

		public override void VisitElifDirectiveTrivia(ElifDirectiveTriviaSyntax node)
		{
			CommonVisit(typeof(IVisitElifDirectiveTriviaRule), node,
				(rule, visitInfo) => (rule as IVisitElifDirectiveTriviaRule).VisitElifDirectiveTrivia(Model, visitInfo, node, Result),
				() => base.VisitElifDirectiveTrivia(node));
		}

		public override void VisitElseClause(ElseClauseSyntax node)
		{
			CommonVisit(typeof(IVisitElseClauseRule), node,
				(rule, visitInfo) => (rule as IVisitElseClauseRule).VisitElseClause(Model, visitInfo, node, Result),
				() => base.VisitElseClause(node));
		}

		public override void VisitElseDirectiveTrivia(ElseDirectiveTriviaSyntax node)
		{
			CommonVisit(typeof(IVisitElseDirectiveTriviaRule), node,
				(rule, visitInfo) => (rule as IVisitElseDirectiveTriviaRule).VisitElseDirectiveTrivia(Model, visitInfo, node, Result),
				() => base.VisitElseDirectiveTrivia(node));
		}

		public override void VisitEmptyStatement(EmptyStatementSyntax node)
		{
			CommonVisit(typeof(IVisitEmptyStatementRule), node,
				(rule, visitInfo) => (rule as IVisitEmptyStatementRule).VisitEmptyStatement(Model, visitInfo, node, Result),
				() => base.VisitEmptyStatement(node));
		}

		public override void VisitEndIfDirectiveTrivia(EndIfDirectiveTriviaSyntax node)
		{
			CommonVisit(typeof(IVisitEndIfDirectiveTriviaRule), node,
				(rule, visitInfo) => (rule as IVisitEndIfDirectiveTriviaRule).VisitEndIfDirectiveTrivia(Model, visitInfo, node, Result),
				() => base.VisitEndIfDirectiveTrivia(node));
		}

		public override void VisitEndRegionDirectiveTrivia(EndRegionDirectiveTriviaSyntax node)
		{
			CommonVisit(typeof(IVisitEndRegionDirectiveTriviaRule), node,
				(rule, visitInfo) => (rule as IVisitEndRegionDirectiveTriviaRule).VisitEndRegionDirectiveTrivia(Model, visitInfo, node, Result),
				() => base.VisitEndRegionDirectiveTrivia(node));
		}

		public override void VisitEnumDeclaration(EnumDeclarationSyntax node)
		{
			CommonVisit(typeof(IVisitEnumDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitEnumDeclarationRule).VisitEnumDeclaration(Model, visitInfo, node, Result),
				() => base.VisitEnumDeclaration(node));
		}

		public override void VisitEnumMemberDeclaration(EnumMemberDeclarationSyntax node)
		{
			CommonVisit(typeof(IVisitEnumMemberDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitEnumMemberDeclarationRule).VisitEnumMemberDeclaration(Model, visitInfo, node, Result),
				() => base.VisitEnumMemberDeclaration(node));
		}

		public override void VisitEqualsValueClause(EqualsValueClauseSyntax node)
		{
			CommonVisit(typeof(IVisitEqualsValueClauseRule), node,
				(rule, visitInfo) => (rule as IVisitEqualsValueClauseRule).VisitEqualsValueClause(Model, visitInfo, node, Result),
				() => base.VisitEqualsValueClause(node));
		}

		public override void VisitErrorDirectiveTrivia(ErrorDirectiveTriviaSyntax node)
		{
			CommonVisit(typeof(IVisitErrorDirectiveTriviaRule), node,
				(rule, visitInfo) => (rule as IVisitErrorDirectiveTriviaRule).VisitErrorDirectiveTrivia(Model, visitInfo, node, Result),
				() => base.VisitErrorDirectiveTrivia(node));
		}

		public override void VisitEventDeclaration(EventDeclarationSyntax node)
		{
			// Same early exit as for destructors: an unsafe event declaration, including its
			// accessors, is neither checked by rules nor walked.
			if (node.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
				return;

			CommonVisit(typeof(IVisitEventDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitEventDeclarationRule).VisitEventDeclaration(Model, visitInfo, node, Result),
				() => base.VisitEventDeclaration(node));
		}

		public override void VisitEventFieldDeclaration(EventFieldDeclarationSyntax node)
		{
			CommonVisit(typeof(IVisitEventFieldDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitEventFieldDeclarationRule).VisitEventFieldDeclaration(Model, visitInfo, node, Result),
				() => base.VisitEventFieldDeclaration(node));
		}

		public override void VisitExplicitInterfaceSpecifier(ExplicitInterfaceSpecifierSyntax node)
		{
			CommonVisit(typeof(IVisitExplicitInterfaceSpecifierRule), node,
				(rule, visitInfo) => (rule as IVisitExplicitInterfaceSpecifierRule).VisitExplicitInterfaceSpecifier(Model, visitInfo, node, Result),
				() => base.VisitExplicitInterfaceSpecifier(node));
		}

		/// <summary>
		/// Protected virtual, so a derived walker can replace what follows an expression statement;
		/// by default it passes the node to `VirtualValuesProcessor`.
		/// </summary>
		protected virtual void AfterProcessExpressionStatement(ExpressionStatementSyntax node)
		{
			VirtualValuesProcessor.AfterProcessExpressionStatement(node);
		}

		public override void VisitExpressionStatement(ExpressionStatementSyntax node)
		{
			CommonVisit(typeof(IVisitExpressionStatementRule), node,
				(rule, visitInfo) => (rule as IVisitExpressionStatementRule).VisitExpressionStatement(Model, visitInfo, node, Result),
				() => base.VisitExpressionStatement(node),
				beforeVirtualValuesProcessHandler: () =>
				{
					// As with element access, nothing is prepared before an expression statement,
					// and both tuple items are null.
					return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null);
				},
				afterVirtualValuesProcessHandler: containers =>
				{
					// Goes through the virtual method rather than calling `VirtualValuesProcessor`
					// directly, so an override of `AfterProcessExpressionStatement` takes effect
					// here.
					AfterProcessExpressionStatement(node);
				});
		}

		public override void VisitExternAliasDirective(ExternAliasDirectiveSyntax node)
		{
			CommonVisit(typeof(IVisitExternAliasDirectiveRule), node,
				(rule, visitInfo) => (rule as IVisitExternAliasDirectiveRule).VisitExternAliasDirective(Model, visitInfo, node, Result),
				() => base.VisitExternAliasDirective(node));
		}

		public override void VisitFieldDeclaration(FieldDeclarationSyntax node)
		{
			// The modifier belongs to the whole declaration, so every variable declared in an
			// unsafe field statement, for example both `a` and `b` in `unsafe int* a, b;`, is
			// skipped together.
			if (node.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
				return;

			CommonVisit(typeof(IVisitFieldDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitFieldDeclarationRule).VisitFieldDeclaration(Model, visitInfo, node, Result),
				() => base.VisitFieldDeclaration(node));
		}

		public override void VisitFinallyClause(FinallyClauseSyntax node)
		{
			CommonVisit(typeof(IVisitFinallyClauseRule), node,
				(rule, visitInfo) => (rule as IVisitFinallyClauseRule).VisitFinallyClause(Model, visitInfo, node, Result),
				() => base.VisitFinallyClause(node));
		}

		public override void VisitFixedStatement(FixedStatementSyntax node)
		{
			CommonVisit(typeof(IVisitFixedStatementRule), node,
				(rule, visitInfo) => (rule as IVisitFixedStatementRule).VisitFixedStatement(Model, visitInfo, node, Result),
				() => base.VisitFixedStatement(node));
		}

		public override void VisitForEachStatement(ForEachStatementSyntax node)
		{
			// Like the do-loop local: set by `BeforeProcessForEach` and read later by the after
			// handler through the closure.
			VirtualValuesContainer forEachContainer = null;

			// Unlike the do-loop override, this one also passes a `VisibleVariablesContainer`
			// built with the loop node as both constructor arguments.
			CommonVisit(typeof(IVisitForEachStatementRule), node,
				(rule, visitInfo) => (rule as IVisitForEachStatementRule).VisitForEachStatement(Model, visitInfo, node, Result),
				() => base.VisitForEachStatement(node),
				beforeVirtualValuesProcessHandler: () =>
				{
					VirtualValuesProcessor.BeforeProcessForEach(node, out forEachContainer);
					return Tuple.Create(forEachContainer, (List<VirtualValuesContainer>)null);
				},
				afterVirtualValuesProcessHandler: containers =>
				{
					VirtualValuesProcessor.AfterProcessForEach(node, forEachContainer);
				},
				visibleVariablesContainer: new VisibleVariablesContainer(node, node));
		}

		/// <summary>
		/// Handles the deconstructing form, for example `foreach (var (k, v) in pairs)`, which
		/// Roslyn represents as a separate node type from the plain foreach.
		/// </summary>
		public override void VisitForEachVariableStatement(ForEachVariableStatementSyntax node)
		{
			VirtualValuesContainer forEachContainer = null;

			CommonVisit(typeof(IVisitForEachVariableStatementRule), node,
				(rule, visitInfo) => (rule as IVisitForEachVariableStatementRule).VisitForEachVariableStatement(Model, visitInfo, node, Result),
				() => base.VisitForEachVariableStatement(node),
				beforeVirtualValuesProcessHandler: () =>
				{
					// Calls the same `BeforeProcessForEach` and `AfterProcessForEach` names as the
					// plain foreach override, passing this node with its own captured container.
					VirtualValuesProcessor.BeforeProcessForEach(node, out forEachContainer);
					return Tuple.Create(forEachContainer, (List<VirtualValuesContainer>)null);
				},
				afterVirtualValuesProcessHandler: containers =>
				{
					VirtualValuesProcessor.AfterProcessForEach(node, forEachContainer);
				},
				visibleVariablesContainer: new VisibleVariablesContainer(node, node));
		}
		#endregion // implementing Visit*() methods
	}
}
