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
		/// <summary>
		/// Called when the visitor visits a ForStatementSyntax node.
		/// </summary>
		public override void VisitForStatement(ForStatementSyntax node)
		{
			// This is declared outside the lambdas because the after-step reads it directly
			// instead of taking it from the containers tuple. The before-step must run first and
			// assign it, or AfterProcessFor receives null.
			VirtualValuesContainer forContainer = null;
			
			// The last argument gives rules the loop's declared variables as visible. It is null
			// when the loop has no declaration, such as `for (;;)` or `for (i = 0; ...)`. It is
			// also null when the declaration has no variable list.
			CommonVisit(typeof(IVisitForStatementRule), node
				, (rule, visitInfo) => (rule as IVisitForStatementRule).VisitForStatement(Model, visitInfo, node, Result), () => base.VisitForStatement(node), () => 
					{
						// This must run before the loop parts are visited so the container exists
						// while the condition, body and incrementors are walked. AfterProcessFor
						// then gets the cancellation token, because handling the loop may take an
						// unbounded number of steps.
						VirtualValuesProcessor.BeforeProcessFor(node, out forContainer);
						// A for loop has no alternative branch, so the list slot stays null. The
						// after-step for this node never reads it.
						return Tuple.Create(forContainer, default(List<VirtualValuesContainer>));
					}, containers => VirtualValuesProcessor.AfterProcessFor(node, forContainer, TimeoutAndGlobalCancellationToken), node.Declaration?.Variables != null ? new VisibleVariablesContainer(node, node.Declaration.Variables) : null);
		}

		/// <summary>
		/// Called when the visitor visits a FromClauseSyntax node.
		/// </summary>
		public override void VisitFromClause(FromClauseSyntax node)
			=> CommonVisit(typeof(IVisitFromClauseRule), node
				, (rule, visitInfo) => (rule as IVisitFromClauseRule).VisitFromClause(Model, visitInfo, node, Result), () => base.VisitFromClause(node));

		/// <summary>
		/// Called when the visitor visits a GenericNameSyntax node.
		/// </summary>
		public override void VisitGenericName(GenericNameSyntax node)
			=> CommonVisit(typeof(IVisitGenericNameRule), node
				, (rule, visitInfo) => (rule as IVisitGenericNameRule).VisitGenericName(Model, visitInfo, node, Result), () => base.VisitGenericName(node));

		/// <summary>
		/// Called when the visitor visits a GlobalStatementSyntax node.
		/// </summary>
		public override void VisitGlobalStatement(GlobalStatementSyntax node)
			=> CommonVisit(typeof(IVisitGlobalStatementRule), node
				, (rule, visitInfo) => (rule as IVisitGlobalStatementRule).VisitGlobalStatement(Model, visitInfo, node, Result), () => base.VisitGlobalStatement(node));

		/// <summary>
		/// Called when the visitor visits a GotoStatementSyntax node.
		/// </summary>
		public override void VisitGotoStatement(GotoStatementSyntax node)
			=> CommonVisit(typeof(IVisitGotoStatementRule), node
				, (rule, visitInfo) => (rule as IVisitGotoStatementRule).VisitGotoStatement(Model, visitInfo, node, Result), () => base.VisitGotoStatement(node));

		/// <summary>
		/// Called when the visitor visits a GroupClauseSyntax node.
		/// </summary>
		public override void VisitGroupClause(GroupClauseSyntax node)
			=> CommonVisit(typeof(IVisitGroupClauseRule), node
				, (rule, visitInfo) => (rule as IVisitGroupClauseRule).VisitGroupClause(Model, visitInfo, node, Result), () => base.VisitGroupClause(node));

		/// <summary>
		/// Called when the visitor visits a IdentifierNameSyntax node.
		/// </summary>
		public override void VisitIdentifierName(IdentifierNameSyntax node)
			=> CommonVisit(typeof(IVisitIdentifierNameRule), node
				, (rule, visitInfo) => (rule as IVisitIdentifierNameRule).VisitIdentifierName(Model, visitInfo, node, Result), () => base.VisitIdentifierName(node));

		/// <summary>
		/// Called when the visitor visits a IfDirectiveTriviaSyntax node.
		/// </summary>
		public override void VisitIfDirectiveTrivia(IfDirectiveTriviaSyntax node)
			=> CommonVisit(typeof(IVisitIfDirectiveTriviaRule), node
				, (rule, visitInfo) => (rule as IVisitIfDirectiveTriviaRule).VisitIfDirectiveTrivia(Model, visitInfo, node, Result), () => base.VisitIfDirectiveTrivia(node));

		/// <summary>
		/// Called when the visitor visits a IfStatementSyntax node.
		/// </summary>
		public override void VisitIfStatement(IfStatementSyntax node)
			=> CommonVisit(typeof(IVisitIfStatementRule), node
				, (rule, visitInfo) => (rule as IVisitIfStatementRule).VisitIfStatement(Model, visitInfo, node, Result), () => base.VisitIfStatement(node),
					() => 
					{
						// The before-step splits tracking into separate containers for the true
						// branch and the else branch. The body is then visited with this state,
						// and AfterProcessIf later joins the two.
						VirtualValuesProcessor.BeforeProcessIf(node, out VirtualValuesContainer ifContainer, out VirtualValuesContainer elseContainer);
						// The else container always goes in the list, even when the statement has
						// no else clause, so the after-step can rely on the list having one
						// element.
						return Tuple.Create(ifContainer, new List<VirtualValuesContainer> { elseContainer });
					},
					containers => 
					{
						// AfterProcessIf reads the else container with First(), so the list built
						// in the before-step must keep exactly one element, the else container, at
						// the head. Item3 is whatever CommonVisit puts in the third slot; it is
						// passed through unchanged.
						VirtualValuesProcessor.AfterProcessIf(node, containers.Item1, containers.Item2.First(), containers.Item3);
					}
				);

		/// <summary>
		/// Called when the visitor visits a ImplicitArrayCreationExpressionSyntax node.
		/// </summary>
		public override void VisitImplicitArrayCreationExpression(ImplicitArrayCreationExpressionSyntax node)
			=> CommonVisit(typeof(IVisitImplicitArrayCreationExpressionRule), node
				, (rule, visitInfo) => (rule as IVisitImplicitArrayCreationExpressionRule).VisitImplicitArrayCreationExpression(Model, visitInfo, node, Result), () => base.VisitImplicitArrayCreationExpression(node));

		/// <summary>
		/// Called when the visitor visits a ImplicitElementAccessSyntax node.
		/// </summary>
		public override void VisitImplicitElementAccess(ImplicitElementAccessSyntax node)
			=> CommonVisit(typeof(IVisitImplicitElementAccessRule), node
				, (rule, visitInfo) => (rule as IVisitImplicitElementAccessRule).VisitImplicitElementAccess(Model, visitInfo, node, Result), () => base.VisitImplicitElementAccess(node));

		/// <summary>
		/// Called when the visitor visits a IncompleteMemberSyntax node.
		/// </summary>
		public override void VisitIncompleteMember(IncompleteMemberSyntax node)
			=> CommonVisit(typeof(IVisitIncompleteMemberRule), node
				, (rule, visitInfo) => (rule as IVisitIncompleteMemberRule).VisitIncompleteMember(Model, visitInfo, node, Result), () => base.VisitIncompleteMember(node));

		/// <summary>
		/// Called when the visitor visits a IndexerDeclarationSyntax node.
		/// </summary>
		public override void VisitIndexerDeclaration(IndexerDeclarationSyntax node)
		{
			// Unsafe indexers are skipped whole. No rule runs for them, no child node is visited
			// and no value tracking happens, because the return comes before CommonVisit.
			if (node.Modifiers.Any(m => m.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.UnsafeKeyword)))
				return;
			
			// This is reached only for indexers without the unsafe modifier, and it uses the
			// default dispatch with no value-tracking steps.
			CommonVisit(typeof(IVisitIndexerDeclarationRule), node
				, (rule, visitInfo) => (rule as IVisitIndexerDeclarationRule).VisitIndexerDeclaration(Model, visitInfo, node, Result), () => base.VisitIndexerDeclaration(node));
		}

		/// <summary>
		/// Called when the visitor visits a IndexerMemberCrefSyntax node.
		/// </summary>
		public override void VisitIndexerMemberCref(IndexerMemberCrefSyntax node)
			=> CommonVisit(typeof(IVisitIndexerMemberCrefRule), node
				, (rule, visitInfo) => (rule as IVisitIndexerMemberCrefRule).VisitIndexerMemberCref(Model, visitInfo, node, Result), () => base.VisitIndexerMemberCref(node));

		/// <summary>
		/// Called when the visitor visits a InitializerExpressionSyntax node.
		/// </summary>
		public override void VisitInitializerExpression(InitializerExpressionSyntax node)
			=> CommonVisit(typeof(IVisitInitializerExpressionRule), node
				, (rule, visitInfo) => (rule as IVisitInitializerExpressionRule).VisitInitializerExpression(Model, visitInfo, node, Result), () => base.VisitInitializerExpression(node));

		/// <summary>
		/// Called when the visitor visits a InterfaceDeclarationSyntax node.
		/// </summary>
		public override void VisitInterfaceDeclaration(InterfaceDeclarationSyntax node)
		{
			// This follows the same rule as indexers. An unsafe interface declaration and
			// everything nested in it are never walked, so rules on members inside it never fire.
			if (node.Modifiers.Any(m => m.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.UnsafeKeyword)))
				return;
			
			// This is reached only for interfaces without the unsafe modifier.
			CommonVisit(typeof(IVisitInterfaceDeclarationRule), node
				, (rule, visitInfo) => (rule as IVisitInterfaceDeclarationRule).VisitInterfaceDeclaration(Model, visitInfo, node, Result), () => base.VisitInterfaceDeclaration(node));
		}

		/// <summary>
		/// Called when the visitor visits a InterpolatedStringExpressionSyntax node.
		/// </summary>
		public override void VisitInterpolatedStringExpression(InterpolatedStringExpressionSyntax node)
			=> CommonVisit(typeof(IVisitInterpolatedStringExpressionRule), node
				, (rule, visitInfo) => (rule as IVisitInterpolatedStringExpressionRule).VisitInterpolatedStringExpression(Model, visitInfo, node, Result), () => base.VisitInterpolatedStringExpression(node));

		/// <summary>
		/// Called when the visitor visits a InterpolatedStringTextSyntax node.
		/// </summary>
		public override void VisitInterpolatedStringText(InterpolatedStringTextSyntax node)
			=> CommonVisit(typeof(IVisitInterpolatedStringTextRule), node
				, (rule, visitInfo) => (rule as IVisitInterpolatedStringTextRule).VisitInterpolatedStringText(Model, visitInfo, node, Result), () => base.VisitInterpolatedStringText(node));

		/// <summary>
		/// Called when the visitor visits a InterpolationSyntax node.
		/// </summary>
		public override void VisitInterpolation(InterpolationSyntax node)
			=> CommonVisit(typeof(IVisitInterpolationRule), node
				, (rule, visitInfo) => (rule as IVisitInterpolationRule).VisitInterpolation(Model, visitInfo, node, Result), () => base.VisitInterpolation(node));

		/// <summary>
		/// Called when the visitor visits a InterpolationAlignmentClauseSyntax node.
		/// </summary>
		public override void VisitInterpolationAlignmentClause(InterpolationAlignmentClauseSyntax node)
			=> CommonVisit(typeof(IVisitInterpolationAlignmentClauseRule), node
				, (rule, visitInfo) => (rule as IVisitInterpolationAlignmentClauseRule).VisitInterpolationAlignmentClause(Model, visitInfo, node, Result), () => base.VisitInterpolationAlignmentClause(node));

		/// <summary>
		/// Called when the visitor visits a InterpolationFormatClauseSyntax node.
		/// </summary>
		public override void VisitInterpolationFormatClause(InterpolationFormatClauseSyntax node)
			=> CommonVisit(typeof(IVisitInterpolationFormatClauseRule), node
				, (rule, visitInfo) => (rule as IVisitInterpolationFormatClauseRule).VisitInterpolationFormatClause(Model, visitInfo, node, Result), () => base.VisitInterpolationFormatClause(node));

		/// <summary>
		/// Called when the visitor visits a InvocationExpressionSyntax node.
		/// </summary>
		public override void VisitInvocationExpression(InvocationExpressionSyntax node)
			=> CommonVisit(typeof(IVisitInvocationExpressionRule), node
				, (rule, visitInfo) => (rule as IVisitInvocationExpressionRule).VisitInvocationExpression(Model, visitInfo, node, Result), () => base.VisitInvocationExpression(node), 
					() => Tuple.Create(default(VirtualValuesContainer), default(List<VirtualValuesContainer>)), 
					containers => VirtualValuesProcessor.AfterProcessInvocation(node, _calculateHaltReachability));

		/// <summary>
		/// Called when the visitor visits a JoinClauseSyntax node.
		/// </summary>
		public override void VisitJoinClause(JoinClauseSyntax node)
			=> CommonVisit(typeof(IVisitJoinClauseRule), node
				, (rule, visitInfo) => (rule as IVisitJoinClauseRule).VisitJoinClause(Model, visitInfo, node, Result), () => base.VisitJoinClause(node));

		/// <summary>
		/// Called when the visitor visits a JoinIntoClauseSyntax node.
		/// </summary>
		public override void VisitJoinIntoClause(JoinIntoClauseSyntax node)
			=> CommonVisit(typeof(IVisitJoinIntoClauseRule), node
				, (rule, visitInfo) => (rule as IVisitJoinIntoClauseRule).VisitJoinIntoClause(Model, visitInfo, node, Result), () => base.VisitJoinIntoClause(node));

		/// <summary>
		/// Called when the visitor visits a LabeledStatementSyntax node.
		/// </summary>
		public override void VisitLabeledStatement(LabeledStatementSyntax node)
			=> CommonVisit(typeof(IVisitLabeledStatementRule), node
				, (rule, visitInfo) => (rule as IVisitLabeledStatementRule).VisitLabeledStatement(Model, visitInfo, node, Result), () => base.VisitLabeledStatement(node),
					() => {
						// The label is recorded in the before-step, ahead of the labeled
						// statement's children. Tracking state is then tied to the label before
						// any goto inside that statement is walked. No after-step is given, so
						// nothing is merged when the statement ends.
						VirtualValuesProcessor.ProcessLabel(node);
						// Nothing needs to be handed to an after-step, so both slots are null.
						return Tuple.Create(default(VirtualValuesContainer), default(List<VirtualValuesContainer>));
					});

		/// <summary>
		/// Called when the visitor visits a LetClauseSyntax node.
		/// </summary>
		public override void VisitLetClause(LetClauseSyntax node)
			=> CommonVisit(typeof(IVisitLetClauseRule), node
				, (rule, visitInfo) => (rule as IVisitLetClauseRule).VisitLetClause(Model, visitInfo, node, Result), () => base.VisitLetClause(node));

		/// <summary>
		/// Called when the visitor visits a LineDirectiveTriviaSyntax node.
		/// </summary>
		public override void VisitLineDirectiveTrivia(LineDirectiveTriviaSyntax node)
			=> CommonVisit(typeof(IVisitLineDirectiveTriviaRule), node
				, (rule, visitInfo) => (rule as IVisitLineDirectiveTriviaRule).VisitLineDirectiveTrivia(Model, visitInfo, node, Result), () => base.VisitLineDirectiveTrivia(node));

		/// <summary>
		/// Called when the visitor visits a LiteralExpressionSyntax node.
		/// </summary>
		public override void VisitLiteralExpression(LiteralExpressionSyntax node)
			=> CommonVisit(typeof(IVisitLiteralExpressionRule), node
				, (rule, visitInfo) => (rule as IVisitLiteralExpressionRule).VisitLiteralExpression(Model, visitInfo, node, Result), () => base.VisitLiteralExpression(node));
	}
}
