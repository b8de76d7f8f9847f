/*
 * Forwards to CSharpSyntaxWalker's default traversal, with one private method per syntax node
 * type, so other code in this class can request the stock descent into a node's children. Each
 * method makes a base call, which C# binds non-virtually: it runs the walker's own implementation
 * even where this class overrides the same Visit method, whereas calling that Visit method
 * directly would dispatch back to the override. The walker's default then visits each child in
 * source order through Visit, which dispatches virtually, so any overrides still run for
 * descendants. The methods hold no state and need no call order. DebuggerHidden keeps the debugger
 * from stopping in or stepping into these one-line forwards.
 */
using System;
using System.Diagnostics;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    public partial class CSharpRulesWalker : CSharpSyntaxWalker, IDisposable
    {	
		/// <summary>
		/// A `base` keyword node has no child nodes, so this forward reaches only its token, and
		/// only when the walker depth includes tokens.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitBaseExpression(BaseExpressionSyntax node)
		{
			base.VisitBaseExpression(node);
		}
		/// <summary>
		/// Covers the list after the colon in a type declaration, such as `: Base, IFoo`, and
		/// visits each entry's type in turn.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitBaseList(BaseListSyntax node)
		{
			base.VisitBaseList(node);
		}
		/// <summary>
		/// The left operand is visited before the right, so for `a + b * c` the `a` subtree is
		/// finished before the nested `b * c` expression is entered.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitBinaryExpression(BinaryExpressionSyntax node)
		{
			base.VisitBinaryExpression(node);
		}
		/// <summary>
		/// Statements are visited top to bottom. An empty `{ }` has no child nodes, so nothing is
		/// dispatched.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitBlock(BlockSyntax node)
		{
			base.VisitBlock(node);
		}
		/// <summary>
		/// Handles the square-bracket arguments of an element access such as `x[i, j]`, visiting
		/// each argument as its own node.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitBracketedArgumentList(BracketedArgumentListSyntax node)
		{
			base.VisitBracketedArgumentList(node);
		}
		/// <summary>
		/// Handles square-bracket parameters, as on an indexer `this[int i]`.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitBracketedParameterList(BracketedParameterListSyntax node)
		{
			base.VisitBracketedParameterList(node);
		}
		/// <summary>
		/// A leaf statement whose only content is tokens, so no further node visits follow.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitBreakStatement(BreakStatementSyntax node)
		{
			base.VisitBreakStatement(node);
		}
		/// <summary>
		/// For `case 1:` the value expression is visited. Pattern case labels are a separate node
		/// type and never arrive here.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitCaseSwitchLabel(CaseSwitchLabelSyntax node)
		{
			base.VisitCaseSwitchLabel(node);
		}
		/// <summary>
		/// For `(int)x` the type is visited before the operand, following source order.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitCastExpression(CastExpressionSyntax node)
		{
			base.VisitCastExpression(node);
		}
		/// <summary>
		/// The declaration and the filter are optional and the block is not, so a bare `catch { }`
		/// visits only the block.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitCatchClause(CatchClauseSyntax node)
		{
			base.VisitCatchClause(node);
		}
		/// <summary>
		/// The `(Exception e)` part. The variable name is a token, so the type is the only child
		/// node.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitCatchDeclaration(CatchDeclarationSyntax node)
		{
			base.VisitCatchDeclaration(node);
		}
		[DebuggerHidden]
		private void BaseVisitCatchFilterClause(CatchFilterClauseSyntax node)
		{
			base.VisitCatchFilterClause(node);
		}
		/// <summary>
		/// Handles the `checked(expr)` expression form. The statement form goes through a separate
		/// method.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitCheckedExpression(CheckedExpressionSyntax node)
		{
			base.VisitCheckedExpression(node);
		}
		/// <summary>
		/// Handles the `checked { ... }` statement form, whose block is its only child node.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitCheckedStatement(CheckedStatementSyntax node)
		{
			base.VisitCheckedStatement(node);
		}
		/// <summary>
		/// Walks attributes, type parameters, base list, constraints and members in source order.
		/// Nested classes come back through virtual dispatch.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitClassDeclaration(ClassDeclarationSyntax node)
		{
			base.VisitClassDeclaration(node);
		}
		/// <summary>
		/// For `where T : class` or `where T : struct` there are only tokens below this node.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitClassOrStructConstraint(ClassOrStructConstraintSyntax node)
		{
			base.VisitClassOrStructConstraint(node);
		}
		/// <summary>
		/// Visits the root of a tree, so forwarding here walks the whole file: externs, usings,
		/// attributes and members.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitCompilationUnit(CompilationUnitSyntax node)
		{
			base.VisitCompilationUnit(node);
		}
		/// <summary>
		/// For `a?.b`, `a` is visited first, then the `.b` part, which contains the member binding
		/// node.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
		{
			base.VisitConditionalAccessExpression(node);
		}
		/// <summary>
		/// Visits the condition, then the true branch, then the false branch.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitConditionalExpression(ConditionalExpressionSyntax node)
		{
			base.VisitConditionalExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitConstructorConstraint(ConstructorConstraintSyntax node)
		{
			base.VisitConstructorConstraint(node);
		}
		/// <summary>
		/// The constructor initializer precedes the body in source order, so `: base(x)` is visited
		/// before any statement.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitConstructorDeclaration(ConstructorDeclarationSyntax node)
		{
			base.VisitConstructorDeclaration(node);
		}
		/// <summary>
		/// Handles `: base(...)` or `: this(...)`. Its argument list is the child that gets
		/// visited.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitConstructorInitializer(ConstructorInitializerSyntax node)
		{
			base.VisitConstructorInitializer(node);
		}
		[DebuggerHidden]
		private void BaseVisitContinueStatement(ContinueStatementSyntax node)
		{
			base.VisitContinueStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitConversionOperatorDeclaration(ConversionOperatorDeclarationSyntax node)
		{
			base.VisitConversionOperatorDeclaration(node);
		}
		/// <summary>
		/// Cref nodes sit inside documentation comments, so they are reached only when the walker
		/// depth is StructuredTrivia.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitConversionOperatorMemberCref(ConversionOperatorMemberCrefSyntax node)
		{
			base.VisitConversionOperatorMemberCref(node);
		}
		[DebuggerHidden]
		private void BaseVisitCrefBracketedParameterList(CrefBracketedParameterListSyntax node)
		{
			base.VisitCrefBracketedParameterList(node);
		}
		[DebuggerHidden]
		private void BaseVisitCrefParameter(CrefParameterSyntax node)
		{
			base.VisitCrefParameter(node);
		}
		[DebuggerHidden]
		private void BaseVisitCrefParameterList(CrefParameterListSyntax node)
		{
			base.VisitCrefParameterList(node);
		}
		/// <summary>
		/// Handles `default(T)`, whose type is its child. A bare `default` literal is a literal
		/// expression and does not come here.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitDefaultExpression(DefaultExpressionSyntax node)
		{
			base.VisitDefaultExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitDefaultSwitchLabel(DefaultSwitchLabelSyntax node)
		{
			base.VisitDefaultSwitchLabel(node);
		}
		/// <summary>
		/// Directive trivia is descended into only when the walker depth is StructuredTrivia. At
		/// shallower depths this method is never reached.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitDefineDirectiveTrivia(DefineDirectiveTriviaSyntax node)
		{
			base.VisitDefineDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitDelegateDeclaration(DelegateDeclarationSyntax node)
		{
			base.VisitDelegateDeclaration(node);
		}
		[DebuggerHidden]
		private void BaseVisitDestructorDeclaration(DestructorDeclarationSyntax node)
		{
			base.VisitDestructorDeclaration(node);
		}
		/// <summary>
		/// Handles the structured trivia of a `///` comment. Its XML nodes and crefs are visited
		/// beneath it at StructuredTrivia depth.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitDocumentationCommentTrivia(DocumentationCommentTriviaSyntax node)
		{
			base.VisitDocumentationCommentTrivia(node);
		}
		/// <summary>
		/// For `do ... while (cond);` the body is visited before the condition, matching source
		/// order.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitDoStatement(DoStatementSyntax node)
		{
			base.VisitDoStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitElementAccessExpression(ElementAccessExpressionSyntax node)
		{
			base.VisitElementAccessExpression(node);
		}
		/// <summary>
		/// Handles `?[i]` inside a conditional access. The accessed value is not a child here; it
		/// belongs to the enclosing conditional access.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitElementBindingExpression(ElementBindingExpressionSyntax node)
		{
			base.VisitElementBindingExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitElifDirectiveTrivia(ElifDirectiveTriviaSyntax node)
		{
			base.VisitElifDirectiveTrivia(node);
		}
		/// <summary>
		/// For `else if`, the child is another if statement, so an `else if` chain nests one level
		/// deeper per branch.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitElseClause(ElseClauseSyntax node)
		{
			base.VisitElseClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitElseDirectiveTrivia(ElseDirectiveTriviaSyntax node)
		{
			base.VisitElseDirectiveTrivia(node);
		}
		/// <summary>
		/// A lone `;` has no child nodes.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitEmptyStatement(EmptyStatementSyntax node)
		{
			base.VisitEmptyStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitEndIfDirectiveTrivia(EndIfDirectiveTriviaSyntax node)
		{
			base.VisitEndIfDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitEndRegionDirectiveTrivia(EndRegionDirectiveTriviaSyntax node)
		{
			base.VisitEndRegionDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitEnumDeclaration(EnumDeclarationSyntax node)
		{
			base.VisitEnumDeclaration(node);
		}
		/// <summary>
		/// A member written as `A = 1` has an equals-value clause as its child, while a bare `A`
		/// has none.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitEnumMemberDeclaration(EnumMemberDeclarationSyntax node)
		{
			base.VisitEnumMemberDeclaration(node);
		}
		/// <summary>
		/// Handles the `= value` part of fields, locals, parameter defaults and enum members. Its
		/// expression is the only child node.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitEqualsValueClause(EqualsValueClauseSyntax node)
		{
			base.VisitEqualsValueClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitErrorDirectiveTrivia(ErrorDirectiveTriviaSyntax node)
		{
			base.VisitErrorDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitEventDeclaration(EventDeclarationSyntax node)
		{
			base.VisitEventDeclaration(node);
		}
		/// <summary>
		/// Handles `event Handler E;`, whose variable declaration holds the type and declarators
		/// that get visited.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitEventFieldDeclaration(EventFieldDeclarationSyntax node)
		{
			base.VisitEventFieldDeclaration(node);
		}
		[DebuggerHidden]
		private void BaseVisitExplicitInterfaceSpecifier(ExplicitInterfaceSpecifierSyntax node)
		{
			base.VisitExplicitInterfaceSpecifier(node);
		}
		[DebuggerHidden]
		private void BaseVisitExpressionStatement(ExpressionStatementSyntax node)
		{
			base.VisitExpressionStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitExternAliasDirective(ExternAliasDirectiveSyntax node)
		{
			base.VisitExternAliasDirective(node);
		}
		[DebuggerHidden]
		private void BaseVisitFieldDeclaration(FieldDeclarationSyntax node)
		{
			base.VisitFieldDeclaration(node);
		}
		[DebuggerHidden]
		private void BaseVisitFinallyClause(FinallyClauseSyntax node)
		{
			base.VisitFinallyClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitFixedStatement(FixedStatementSyntax node)
		{
			base.VisitFixedStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitForEachStatement(ForEachStatementSyntax node)
		{
			base.VisitForEachStatement(node);
		}
		/// <summary>
		/// Handles the deconstructing form, `foreach (var (a, b) in xs)`. The plain form goes
		/// through the preceding method.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitForEachVariableStatement(ForEachVariableStatementSyntax node)
		{
			base.VisitForEachVariableStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitForStatement(ForStatementSyntax node)
		{
			base.VisitForStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitFromClause(FromClauseSyntax node)
		{
			base.VisitFromClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitGenericName(GenericNameSyntax node)
		{
			base.VisitGenericName(node);
		}
		/// <summary>
		/// Wraps a statement written directly at file level. The statement inside is the single
		/// child.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitGlobalStatement(GlobalStatementSyntax node)
		{
			base.VisitGlobalStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitGotoStatement(GotoStatementSyntax node)
		{
			base.VisitGotoStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitGroupClause(GroupClauseSyntax node)
		{
			base.VisitGroupClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitIdentifierName(IdentifierNameSyntax node)
		{
			base.VisitIdentifierName(node);
		}
		[DebuggerHidden]
		private void BaseVisitIfDirectiveTrivia(IfDirectiveTriviaSyntax node)
		{
			base.VisitIfDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitIfStatement(IfStatementSyntax node)
		{
			base.VisitIfStatement(node);
		}
		/// <summary>
		/// Handles `new[] { 1, 2 }`. The initializer is the child, and the element type comes from
		/// it rather than from a type node.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitImplicitArrayCreationExpression(ImplicitArrayCreationExpressionSyntax node)
		{
			base.VisitImplicitArrayCreationExpression(node);
		}
		/// <summary>
		/// Handles `[0] = x` inside an object initializer, which has arguments but no target
		/// expression.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitImplicitElementAccess(ImplicitElementAccessSyntax node)
		{
			base.VisitImplicitElementAccess(node);
		}
		/// <summary>
		/// The parser produces this node for malformed member text. It may have few or no child
		/// nodes.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitIncompleteMember(IncompleteMemberSyntax node)
		{
			base.VisitIncompleteMember(node);
		}
		[DebuggerHidden]
		private void BaseVisitIndexerDeclaration(IndexerDeclarationSyntax node)
		{
			base.VisitIndexerDeclaration(node);
		}
		[DebuggerHidden]
		private void BaseVisitIndexerMemberCref(IndexerMemberCrefSyntax node)
		{
			base.VisitIndexerMemberCref(node);
		}
		[DebuggerHidden]
		private void BaseVisitInitializerExpression(InitializerExpressionSyntax node)
		{
			base.VisitInitializerExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitInterfaceDeclaration(InterfaceDeclarationSyntax node)
		{
			base.VisitInterfaceDeclaration(node);
		}
		/// <summary>
		/// Visits the string's contents in order as alternating text and interpolation nodes.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitInterpolatedStringExpression(InterpolatedStringExpressionSyntax node)
		{
			base.VisitInterpolatedStringExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitInterpolatedStringText(InterpolatedStringTextSyntax node)
		{
			base.VisitInterpolatedStringText(node);
		}
		[DebuggerHidden]
		private void BaseVisitInterpolation(InterpolationSyntax node)
		{
			base.VisitInterpolation(node);
		}
		/// <summary>
		/// Handles the `,10` part of `{x,10}`, whose width expression is visited.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitInterpolationAlignmentClause(InterpolationAlignmentClauseSyntax node)
		{
			base.VisitInterpolationAlignmentClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitInterpolationFormatClause(InterpolationFormatClauseSyntax node)
		{
			base.VisitInterpolationFormatClause(node);
		}
		/// <summary>
		/// The callee expression is visited before the argument list.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitInvocationExpression(InvocationExpressionSyntax node)
		{
			base.VisitInvocationExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitJoinClause(JoinClauseSyntax node)
		{
			base.VisitJoinClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitJoinIntoClause(JoinIntoClauseSyntax node)
		{
			base.VisitJoinIntoClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitLabeledStatement(LabeledStatementSyntax node)
		{
			base.VisitLabeledStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitLetClause(LetClauseSyntax node)
		{
			base.VisitLetClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitLineDirectiveTrivia(LineDirectiveTriviaSyntax node)
		{
			base.VisitLineDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitLiteralExpression(LiteralExpressionSyntax node)
		{
			base.VisitLiteralExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitLocalDeclarationStatement(LocalDeclarationStatementSyntax node)
		{
			base.VisitLocalDeclarationStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitLockStatement(LockStatementSyntax node)
		{
			base.VisitLockStatement(node);
		}
		/// <summary>
		/// A local function's parameters, body or expression body are visited like a method's.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
		{
			base.VisitLocalFunctionStatement(node);
		}
		[DebuggerHidden]
		private void BaseVisitMakeRefExpression(MakeRefExpressionSyntax node)
		{
			base.VisitMakeRefExpression(node);
		}
		/// <summary>
		/// For `a.b.c` the outer node's left child is `a.b`, so the deepest prefix is visited
		/// first.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitMemberAccessExpression(MemberAccessExpressionSyntax node)
		{
			base.VisitMemberAccessExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitMemberBindingExpression(MemberBindingExpressionSyntax node)
		{
			base.VisitMemberBindingExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitMethodDeclaration(MethodDeclarationSyntax node)
		{
			base.VisitMethodDeclaration(node);
		}
		/// <summary>
		/// Handles `name:` in a named argument. Only its identifier name is visited.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitNameColon(NameColonSyntax node)
		{
			base.VisitNameColon(node);
		}
		/// <summary>
		/// Handles `Name =`, as in an anonymous object member or an attribute argument.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitNameEquals(NameEqualsSyntax node)
		{
			base.VisitNameEquals(node);
		}
		[DebuggerHidden]
		private void BaseVisitNameMemberCref(NameMemberCrefSyntax node)
		{
			base.VisitNameMemberCref(node);
		}
		[DebuggerHidden]
		private void BaseVisitNamespaceDeclaration(NamespaceDeclarationSyntax node)
		{
			base.VisitNamespaceDeclaration(node);
		}
		[DebuggerHidden]
		private void BaseVisitNullableType(NullableTypeSyntax node)
		{
			base.VisitNullableType(node);
		}
		[DebuggerHidden]
		private void BaseVisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
		{
			base.VisitObjectCreationExpression(node);
		}
		/// <summary>
		/// Fills the empty size slot in `new int[]`. It has no child nodes.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitOmittedArraySizeExpression(OmittedArraySizeExpressionSyntax node)
		{
			base.VisitOmittedArraySizeExpression(node);
		}
		/// <summary>
		/// Fills the empty slot in `typeof(Dictionary&lt;,&gt;)`, giving one node per slot, so that
		/// example yields two.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitOmittedTypeArgument(OmittedTypeArgumentSyntax node)
		{
			base.VisitOmittedTypeArgument(node);
		}
		[DebuggerHidden]
		private void BaseVisitOperatorDeclaration(OperatorDeclarationSyntax node)
		{
			base.VisitOperatorDeclaration(node);
		}
		[DebuggerHidden]
		private void BaseVisitOperatorMemberCref(OperatorMemberCrefSyntax node)
		{
			base.VisitOperatorMemberCref(node);
		}
		[DebuggerHidden]
		private void BaseVisitOrderByClause(OrderByClauseSyntax node)
		{
			base.VisitOrderByClause(node);
		}
		[DebuggerHidden]
		private void BaseVisitOrdering(OrderingSyntax node)
		{
			base.VisitOrdering(node);
		}
		[DebuggerHidden]
		private void BaseVisitParameter(ParameterSyntax node)
		{
			base.VisitParameter(node);
		}
		[DebuggerHidden]
		private void BaseVisitParameterList(ParameterListSyntax node)
		{
			base.VisitParameterList(node);
		}
		/// <summary>
		/// Parentheses add one level of nesting around the inner expression.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
		{
			base.VisitParenthesizedExpression(node);
		}
		/// <summary>
		/// The parameter list is visited before the body.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
		{
			base.VisitParenthesizedLambdaExpression(node);
		}
		[DebuggerHidden]
		private void BaseVisitPointerType(PointerTypeSyntax node)
		{
			base.VisitPointerType(node);
		}
		[DebuggerHidden]
		private void BaseVisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
		{
			base.VisitPostfixUnaryExpression(node);
		}
		/// <summary>
		/// Like the other directives, this is reached only at StructuredTrivia depth.
		/// </summary>
		[DebuggerHidden]
		private void BaseVisitPragmaChecksumDirectiveTrivia(PragmaChecksumDirectiveTriviaSyntax node)
		{
			base.VisitPragmaChecksumDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitPragmaWarningDirectiveTrivia(PragmaWarningDirectiveTriviaSyntax node)
		{
			base.VisitPragmaWarningDirectiveTrivia(node);
		}
		[DebuggerHidden]
		private void BaseVisitPredefinedType(PredefinedTypeSyntax node)
		{
			base.VisitPredefinedType(node);
		}
	}
}
