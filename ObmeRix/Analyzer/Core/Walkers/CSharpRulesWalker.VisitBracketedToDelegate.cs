/*
 * Each override hands one kind of Roslyn syntax node to CommonVisit. It passes the rule interface
 * for that node kind, a lambda that casts a rule to that interface and calls its matching method
 * with Model, the visit info, the node and Result, and a lambda that continues the default walk
 * into the node's children. Break and continue statements, constructor declarations and
 * conditional access expressions also pass callbacks that call VirtualValuesProcessor. Catch
 * clauses, classes and constructors also pass a VisibleVariablesContainer built from the nodes
 * whose names they declare. Class, constructor and delegate declarations marked unsafe return
 * before CommonVisit, so no rule sees them and their children are not walked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
	public partial class CSharpRulesWalker : CSharpSyntaxWalker, IDisposable
	{
		public override void VisitBracketedParameterList(BracketedParameterListSyntax node) {
			// The type passed first must match the interface the lambda casts to, because the `as`
			// cast gives null for any rule that does not implement it; keep the two in step when
			// adding or editing an override.
			CommonVisit(typeof(IVisitBracketedParameterListRule), node,
				(rule, visitInfo) => (rule as IVisitBracketedParameterListRule).VisitBracketedParameterList(Model, visitInfo, node, Result),
				() => { base.VisitBracketedParameterList(node); });
		}

		public override void VisitBreakStatement(BreakStatementSyntax node) {
			CommonVisit(typeof(IVisitBreakStatementRule), node,
				(rule, visitInfo) => (rule as IVisitBreakStatementRule).VisitBreakStatement(Model, visitInfo, node, Result),
				() => { base.VisitBreakStatement(node); },
				() => {
					// The break node goes to VirtualValuesProcessor in the before-callback, and no
					// containers are handed back.
					VirtualValuesProcessor.ProcessBreakStatement(node);
					// The type arguments are spelled out because Tuple.Create cannot infer item
					// types from two null literals.
					return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null);
				});
		}

		public override void VisitCaseSwitchLabel(CaseSwitchLabelSyntax node) {
			CommonVisit(typeof(IVisitCaseSwitchLabelRule), node,
				(rule, visitInfo) => (rule as IVisitCaseSwitchLabelRule).VisitCaseSwitchLabel(Model, visitInfo, node, Result),
				() => { base.VisitCaseSwitchLabel(node); });
		}

		public override void VisitCastExpression(CastExpressionSyntax node) {
			CommonVisit(typeof(IVisitCastExpressionRule), node,
				(rule, visitInfo) => (rule as IVisitCastExpressionRule).VisitCastExpression(Model, visitInfo, node, Result),
				() => { base.VisitCastExpression(node); });
		}

		public override void VisitCatchClause(CatchClauseSyntax node) {
			// A container is made only when the catch names its exception. Bare `catch` has a null
			// Declaration, and `catch (IOException)` has an empty identifier, so both get null.
			// `catch (IOException e)` gets a container over its declaration.
			CommonVisit(
				typeof(IVisitCatchClauseRule),
				node,
				(rule, visitInfo) => (rule as IVisitCatchClauseRule).VisitCatchClause(Model, visitInfo, node, Result),
				() => { base.VisitCatchClause(node); },
				visibleVariablesContainer: string.IsNullOrEmpty(node.Declaration?.Identifier.Text)
					? null
					: new VisibleVariablesContainer(node, new SyntaxNode[] { node.Declaration })
			);
		}

		public override void VisitCatchDeclaration(CatchDeclarationSyntax node) {
			CommonVisit(typeof(IVisitCatchDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitCatchDeclarationRule).VisitCatchDeclaration(Model, visitInfo, node, Result),
				() => { base.VisitCatchDeclaration(node); });
		}

		public override void VisitCatchFilterClause(CatchFilterClauseSyntax node) {
			CommonVisit(typeof(IVisitCatchFilterClauseRule), node,
				(rule, visitInfo) => (rule as IVisitCatchFilterClauseRule).VisitCatchFilterClause(Model, visitInfo, node, Result),
				() => { base.VisitCatchFilterClause(node); });
		}

		public override void VisitCheckedExpression(CheckedExpressionSyntax node) {
			CommonVisit(typeof(IVisitCheckedExpressionRule), node,
				(rule, visitInfo) => (rule as IVisitCheckedExpressionRule).VisitCheckedExpression(Model, visitInfo, node, Result),
				() => { base.VisitCheckedExpression(node); });
		}

		public override void VisitCheckedStatement(CheckedStatementSyntax node) {
			CommonVisit(typeof(IVisitCheckedStatementRule), node,
				(rule, visitInfo) => (rule as IVisitCheckedStatementRule).VisitCheckedStatement(Model, visitInfo, node, Result),
				() => { base.VisitCheckedStatement(node); });
		}

		public override void VisitClassDeclaration(ClassDeclarationSyntax node) {
			// An unsafe class is skipped whole: rules, nested members and the default walk all
			// stop here.
			if (node.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword))) {
				return;
			}
			// This collects grandchildren of the class, such as the parts under each member, base
			// list or type parameter list. The query is lazy, so Any() below enumerates it, and
			// the container receives the unevaluated query.
			var invokeMethods = node.ChildNodes()
				.SelectMany((x) => x.ChildNodes())
				.Where((x) => x != null);
			
			// For `class A {}` the class has no child nodes, so the query is empty and no
			// container is passed.
			CommonVisit(typeof(IVisitClassDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitClassDeclarationRule).VisitClassDeclaration(Model, visitInfo, node, Result),
				() => { base.VisitClassDeclaration(node); },
				visibleVariablesContainer: !invokeMethods.Any()
					? null
					: new VisibleVariablesContainer(node, invokeMethods)
			);
		}

		public override void VisitClassOrStructConstraint(ClassOrStructConstraintSyntax node) {
			CommonVisit(typeof(IVisitClassOrStructConstraintRule), node,
				(rule, visitInfo) => (rule as IVisitClassOrStructConstraintRule).VisitClassOrStructConstraint(Model, visitInfo, node, Result),
				() => { base.VisitClassOrStructConstraint(node); });
		}

		public override void VisitCompilationUnit(CompilationUnitSyntax node) {
			CommonVisit(typeof(IVisitCompilationUnitRule), node,
				(rule, visitInfo) => (rule as IVisitCompilationUnitRule).VisitCompilationUnit(Model, visitInfo, node, Result),
				() => { base.VisitCompilationUnit(node); });
		}

		public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node) {
			// The before-callback does nothing and returns a pair of nulls; it fills that
			// positional slot so the after-callback can follow it.
			CommonVisit(typeof(IVisitConditionalAccessExpressionRule), node,
				(rule, visitInfo) => (rule as IVisitConditionalAccessExpressionRule).VisitConditionalAccessExpression(Model, visitInfo, node, Result),
				() => { base.VisitConditionalAccessExpression(node); },
				() => Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null),
				(containers) => {
					// The containers argument given to this callback is not read; only the node
					// goes to VirtualValuesProcessor.
					VirtualValuesProcessor.AfterProcessConditionalAccessExpression(node);
				});
		}

		public override void VisitConditionalExpression(ConditionalExpressionSyntax node) {
			CommonVisit(typeof(IVisitConditionalExpressionRule), node,
				(rule, visitInfo) => (rule as IVisitConditionalExpressionRule).VisitConditionalExpression(Model, visitInfo, node, Result),
				() => { base.VisitConditionalExpression(node); });
		}

		public override void VisitConstructorConstraint(ConstructorConstraintSyntax node) {
			CommonVisit(typeof(IVisitConstructorConstraintRule), node,
				(rule, visitInfo) => (rule as IVisitConstructorConstraintRule).VisitConstructorConstraint(Model, visitInfo, node, Result),
				() => { base.VisitConstructorConstraint(node); });
		}

		public override void VisitConstructorDeclaration(ConstructorDeclarationSyntax node) {
			// Unsafe constructors are skipped like unsafe classes: no rule calls and no walk into
			// the body.
			if (node.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword))) {
				return;
			}
			
			// The parameters become the constructor's visible variables. ParameterList?.Parameters
			// is a nullable struct, so the check is null only when the parameter list is missing,
			// and `A()` with an empty list still gets a container.
			CommonVisit(
				typeof(IVisitConstructorDeclarationRule),
				node,
				(rule, visitInfo) => (rule as IVisitConstructorDeclarationRule).VisitConstructorDeclaration(Model,
					visitInfo, node, Result),
				() => { base.VisitConstructorDeclaration(node); },
				() => {
					// VirtualValuesProcessor supplies the switch values container through the out
					// parameter, and it becomes the first tuple item.
					VirtualValuesProcessor.BeforeProcessConstructorDeclaration(node,
						out var switchValuesContainer);
					// The `null as List<VirtualValuesContainer>` cast gives the second item a
					// type, so Tuple.Create can infer both type arguments.
					return Tuple.Create(switchValuesContainer, null as List<VirtualValuesContainer>);
				},
				visibleVariablesContainer: node.ParameterList?.Parameters == null
					? null
					: new VisibleVariablesContainer(node, node.ParameterList.Parameters)
			);
		}

		public override void VisitConstructorInitializer(ConstructorInitializerSyntax node) {
			CommonVisit(typeof(IVisitConstructorInitializerRule), node,
				(rule, visitInfo) => (rule as IVisitConstructorInitializerRule).VisitConstructorInitializer(Model, visitInfo, node, Result),
				() => { base.VisitConstructorInitializer(node); });
		}

		public override void VisitContinueStatement(ContinueStatementSyntax node) {
			CommonVisit(typeof(IVisitContinueStatementRule), node,
				(rule, visitInfo) => (rule as IVisitContinueStatementRule).VisitContinueStatement(Model, visitInfo, node, Result),
				() => { base.VisitContinueStatement(node); },
				() => {
					// This mirrors the break handling: the processor receives the node, and the
					// callback returns two typed nulls.
					VirtualValuesProcessor.ProcessContinueStatement(node);
					return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null);
				});
		}

		public override void VisitConversionOperatorDeclaration(ConversionOperatorDeclarationSyntax node) {
			CommonVisit(typeof(IVisitConversionOperatorDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitConversionOperatorDeclarationRule).VisitConversionOperatorDeclaration(Model, visitInfo, node, Result),
				() => { base.VisitConversionOperatorDeclaration(node); });
		}

		/// <summary>
		/// Cref nodes live inside documentation comment trivia, which a CSharpSyntaxWalker visits
		/// only when built with SyntaxWalkerDepth.StructuredTrivia or deeper.
		/// </summary>
		public override void VisitConversionOperatorMemberCref(ConversionOperatorMemberCrefSyntax node) {
			CommonVisit(typeof(IVisitConversionOperatorMemberCrefRule), node,
				(rule, visitInfo) => (rule as IVisitConversionOperatorMemberCrefRule).VisitConversionOperatorMemberCref(Model, visitInfo, node, Result),
				() => { base.VisitConversionOperatorMemberCref(node); });
		}

		public override void VisitCrefBracketedParameterList(CrefBracketedParameterListSyntax node) {
			CommonVisit(typeof(IVisitCrefBracketedParameterListRule), node,
				(rule, visitInfo) => (rule as IVisitCrefBracketedParameterListRule).VisitCrefBracketedParameterList(Model, visitInfo, node, Result),
				() => { base.VisitCrefBracketedParameterList(node); });
		}

		public override void VisitCrefParameter(CrefParameterSyntax node) {
			CommonVisit(typeof(IVisitCrefParameterRule), node,
				(rule, visitInfo) => (rule as IVisitCrefParameterRule).VisitCrefParameter(Model, visitInfo, node, Result),
				() => { base.VisitCrefParameter(node); });
		}

		public override void VisitCrefParameterList(CrefParameterListSyntax node) {
			CommonVisit(typeof(IVisitCrefParameterListRule), node,
				(rule, visitInfo) => (rule as IVisitCrefParameterListRule).VisitCrefParameterList(Model, visitInfo, node, Result),
				() => { base.VisitCrefParameterList(node); });
		}

		public override void VisitDefaultExpression(DefaultExpressionSyntax node) {
			CommonVisit(typeof(IVisitDefaultExpressionRule), node,
				(rule, visitInfo) => (rule as IVisitDefaultExpressionRule).VisitDefaultExpression(Model, visitInfo, node, Result),
				() => { base.VisitDefaultExpression(node); });
		}

		public override void VisitDefaultSwitchLabel(DefaultSwitchLabelSyntax node) {
			CommonVisit(typeof(IVisitDefaultSwitchLabelRule), node,
				(rule, visitInfo) => (rule as IVisitDefaultSwitchLabelRule).VisitDefaultSwitchLabel(Model, visitInfo, node, Result),
				() => { base.VisitDefaultSwitchLabel(node); });
		}

		/// <summary>
		/// Like cref nodes, this directive is structured trivia and is reached only at
		/// StructuredTrivia depth.
		/// </summary>
		public override void VisitDefineDirectiveTrivia(DefineDirectiveTriviaSyntax node) {
			CommonVisit(typeof(IVisitDefineDirectiveTriviaRule), node,
				(rule, visitInfo) => (rule as IVisitDefineDirectiveTriviaRule).VisitDefineDirectiveTrivia(Model, visitInfo, node, Result),
				() => { base.VisitDefineDirectiveTrivia(node); });
		}

		public override void VisitDelegateDeclaration(DelegateDeclarationSyntax node) {
			// As with classes and constructors, an unsafe delegate gets no rule calls and no walk
			// into its return type or parameter list.
			if (node.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword))) {
				return;
			}
			
			CommonVisit(typeof(IVisitDelegateDeclarationRule), node,
				(rule, visitInfo) => (rule as IVisitDelegateDeclarationRule).VisitDelegateDeclaration(Model, visitInfo, node, Result),
				() => { base.VisitDelegateDeclaration(node); });
		}
	}
}
