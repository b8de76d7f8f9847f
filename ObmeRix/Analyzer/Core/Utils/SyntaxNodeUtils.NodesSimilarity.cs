/*
 * Decides whether two syntax nodes denote the same variable or, more loosely, similar expressions,
 * for use by analyzer rules. AreNodesTheSameVariable starts with cheap structural answers:
 * this/base pairs, statements and the identical instance. It then rejects node-kind pairings that
 * cannot match, compares bare names and consults a result cache on the SemanticModelAdapter. After
 * that it strips wrappers according to the option flags, settles declarator-versus-identifier
 * pairs through symbols and recurses into prefix unary operands, before handing the rest to
 * AreNodesTheSameVariable_Internal. Results are cached only when no annotation dictionaries carry
 * entries, and CheckNodesSimilarity layers a constant-value check in front of the whole
 * comparison.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using ExpressionSyntaxExt = Microsoft.CodeAnalysis.CSharp.Syntax.ExpressionSyntax;
using ParameterSyntaxExt = Microsoft.CodeAnalysis.CSharp.Syntax.ParameterSyntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Semantic check that a declarator and an identifier refer to the same definition: both
        /// symbols are looked up, a kind mismatch between two resolved symbols fails at once, and
        /// the final answer is an invariant-culture equality of the cached name strings of their
        /// original definitions, with a null or empty string on either side giving false.
        /// </summary>
        private static bool IsOriginalDefinitionsEquals(SemanticModelAdapter model, VariableDeclaratorSyntax declarator, IdentifierNameSyntax identifier)
        {
            // Either node missing means nothing can be compared, so the answer is false rather
            // than an exception.
            if (declarator is null || identifier is null) return false;

            var identifierSymbol = model.GetSymbol(identifier);
            var declaratorSymbol = model.GetSymbol(declarator);

            if (identifierSymbol is not null && declaratorSymbol is not null)
            {
                if (identifierSymbol.Kind != declaratorSymbol.Kind) return false;
            }

            if (identifierSymbol is not null && identifierSymbol.Kind == SymbolKind.Local)
            {
                // For a local whose declaration starts after the identifier's position, the
                // identifier is a textually earlier use, and the pair is rejected unless
                // IsCaptured reports the local as captured.
                if (declarator.SpanStart > identifier.SpanStart && !IsCaptured(model, identifier, identifierSymbol)) return false;
            }

            // OriginalDefinition makes a constructed generic symbol compare by its generic
            // definition, so two different instantiations produce the same name string.
            var declaratorName = SymbolNameCache.GetCachedSymbolString(declaratorSymbol?.OriginalDefinition);
            var identifierName = SymbolNameCache.GetCachedSymbolString(identifierSymbol?.OriginalDefinition);
            if (string.IsNullOrEmpty(declaratorName) || string.IsNullOrEmpty(identifierName)) return false;

            return declaratorName.Equals(identifierName, StringComparison.InvariantCulture);
        }

        /// <summary>
        /// fastCalculation stays true while the answer comes from the quick checks or the cache,
        /// and becomes false once option-driven unwrapping and deep comparison begin. Annotation
        /// dictionaries disable the name precheck, the cache lookup and cache writes.
        /// appendResultToCache only controls writing.
        /// </summary>
        public static bool AreNodesTheSameVariable(this SemanticModelAdapter model, SyntaxNode val1, SyntaxNode val2, out bool fastCalculation,
            NodesComparrisonOptions options = NodesComparrisonOptions.CompareByValueAlways,
            Dictionary<SyntaxNode, NodeComparisonAnnotation>? val1Annotations = null,
            Dictionary<SyntaxNode, NodeComparisonAnnotation>? val2Annotations = null,
            bool appendResultToCache = true)
        {
            fastCalculation = true;
            if (val1 is ThisExpressionSyntax && val2 is ThisExpressionSyntax)
                return true;
            if (val1 is BaseExpressionSyntax && val2 is BaseExpressionSyntax)
                return true;
            // A statement is never treated as a variable, even when both sides are statements.
            if (val1 is StatementSyntax || val2 is StatementSyntax)
                return false;

            // The same node instance counts as a match unless either annotation map marks some
            // node with SkipNodeInConditionalAccessComparrison; in that case the pair falls
            // through to the full comparison instead.
            if (val1 == val2) // link to single node case
            {
                if ((val1Annotations is null || !val1Annotations.Any(annotation => annotation.Value == NodeComparisonAnnotation.SkipNodeInConditionalAccessComparrison))
                    && (val2Annotations is null || !val2Annotations.Any(annotation => annotation.Value == NodeComparisonAnnotation.SkipNodeInConditionalAccessComparrison)))
                    return true;
            }

            // Stores the result keyed only by the two nodes and the options, so results computed
            // with non-empty annotations are not stored, because the key could not tell them
            // apart.
            bool AppendCache(bool calculatedValue)
            {
                if (appendResultToCache && (val1Annotations is null || !val1Annotations.Any()) && (val2Annotations is null || !val2Annotations.Any()))
                    model.SetCachedAreNodesTheSameVariable(val1, val2, options, calculatedValue);
                return calculatedValue;
            }

            // Quick rejection by name: peels assignment to its left side, prefix/postfix to the
            // operand, invocation to the callee (only when both sides are invocations), member
            // access to its Name, element access to its target, then compares the identifier
            // texts. With a.x = 1 against b.x++, both reduce to x, so the names are not different
            // and full comparison continues.
            bool AreNamesOfVarsDifferent(SyntaxNode lhs, SyntaxNode rhs)
            {
                if (lhs is AssignmentExpressionSyntax asng1)
                    lhs = asng1.Left;
                if (rhs is AssignmentExpressionSyntax asng2)
                    rhs = asng2.Left;

                if (lhs is PrefixUnaryExpressionSyntax un11)
                    lhs = un11.Operand;
                if (rhs is PrefixUnaryExpressionSyntax un21)
                    rhs = un21.Operand;

                if (lhs is PostfixUnaryExpressionSyntax un12)
                    lhs = un12.Operand;
                if (rhs is PostfixUnaryExpressionSyntax un22)
                    rhs = un22.Operand;

                if (lhs is InvocationExpressionSyntax inv1 && rhs is InvocationExpressionSyntax inv2)
                {
                    lhs = inv1.Expression;
                    rhs = inv2.Expression;
                }

                if (lhs is MemberAccessExpressionSyntax memb1)
                    lhs = memb1.Name;
                if (rhs is MemberAccessExpressionSyntax memb2)
                    rhs = memb2.Name;

                // Element access is peeled after member access, so a.b[0] reduces to a.b, which
                // has no single identifier; the names then count as undetermined and this helper
                // returns false.
                if (lhs is ElementAccessExpressionSyntax elem1)
                    lhs = elem1.Expression;
                if (rhs is ElementAccessExpressionSyntax elem2)
                    rhs = elem2.Expression;

                SyntaxToken lhsVaName = default;
                SyntaxToken rhsVaName = default;
                if (lhs is IdentifierNameSyntax to11)
                    lhsVaName = to11.Identifier;
                else if (lhs is ParameterSyntaxExt to12)
                    lhsVaName = to12.Identifier;
                else if (lhs is VariableDeclaratorSyntax to13)
                    lhsVaName = to13.Identifier;
                else if (lhs is SingleVariableDesignationSyntax to14)
                    lhsVaName = to14.Identifier;

                if (rhs is IdentifierNameSyntax to21)
                    rhsVaName = to21.Identifier;
                else if (rhs is ParameterSyntax to22)
                    rhsVaName = to22.Identifier;
                else if (rhs is VariableDeclaratorSyntax to23)
                    rhsVaName = to23.Identifier;
                else if (rhs is SingleVariableDesignationSyntax to24)
                    rhsVaName = to24.Identifier;

                // True only when both names were found and differ; an unknown name on either side
                // is never treated as proof of difference.
                if (lhsVaName != default && rhsVaName != default)
                    return !string.Equals(lhsVaName.ValueText, rhsVaName.ValueText);

                return false;
            }

            // Returns true when the pairing of node kinds alone shows the nodes cannot be the same
            // variable, so the caller can answer false without semantic work.
            bool IsSenselessComparison(SyntaxNode lhs, SyntaxNode rhs)
            {
                var leftSide = lhs.Kind();
                var rightSide = rhs.Kind();

                // If either node is one of these compound or structural constructs, the pair is
                // not rejected here and is left to the later, full comparison.
                if (IsEitherOfKind(leftSide, rightSide, SyntaxKind.ArrowExpressionClause) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ThrowExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.QueryExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.CaseSwitchLabel) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.CasePatternSwitchLabel) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.SwitchExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.CheckedExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.EqualsValueClause) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.Argument) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ArgumentList) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.IsPatternExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ExplicitInterfaceSpecifier) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.AnonymousMethodExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ElseClause) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.ParameterList) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.VariableDeclaration) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.ObjectCreationExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.DefaultExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.SimpleLambdaExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ParenthesizedLambdaExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.ConditionalExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ArrayType) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.ArrayRankSpecifier) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.OmittedArraySizeExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.RefType) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.RefTypeExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.ArrayCreationExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ImplicitArrayCreationExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.AwaitExpression) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.CatchClause) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.CatchFilterClause) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.SwitchSection) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.FinallyClause) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.DefaultSwitchLabel) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.RecursivePattern) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.InterpolatedStringExpression) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.WhenClause) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.DiscardDesignation) ||
                    IsEitherOfKind(leftSide, rightSide, SyntaxKind.DiscardPattern) || IsEitherOfKind(leftSide, rightSide, SyntaxKind.ParenthesizedVariableDesignation)
                )
                {
                    return false;
                }

                // Exactly one side being this or base is a mismatch; two this/base nodes are not
                // rejected here.
                if ((leftSide == SyntaxKind.ThisExpression || leftSide == SyntaxKind.BaseExpression) &&
                    (rightSide != SyntaxKind.ThisExpression && rightSide != SyntaxKind.BaseExpression) ||
                    (rightSide == SyntaxKind.ThisExpression || rightSide == SyntaxKind.BaseExpression) &&
                    (leftSide != SyntaxKind.ThisExpression && leftSide != SyntaxKind.BaseExpression))
                    return true;

                // An element access can only match another element access or a conditional access,
                // such as x?[i]; the invocation rule below follows the same pattern.
                if (leftSide == SyntaxKind.ElementAccessExpression && rightSide != SyntaxKind.ElementAccessExpression && rightSide != SyntaxKind.ConditionalAccessExpression ||
                    rightSide == SyntaxKind.ElementAccessExpression && leftSide != SyntaxKind.ElementAccessExpression && leftSide != SyntaxKind.ConditionalAccessExpression)
                    return true;
                if (leftSide == SyntaxKind.InvocationExpression && rightSide != SyntaxKind.InvocationExpression && rightSide != SyntaxKind.ConditionalAccessExpression ||
                    rightSide == SyntaxKind.InvocationExpression && leftSide != SyntaxKind.InvocationExpression && leftSide != SyntaxKind.ConditionalAccessExpression)
                    return true;
                // A predefined type, a generic name or a typeof expression on exactly one side
                // cannot equal the other side.
                if (leftSide == SyntaxKind.PredefinedType && rightSide != SyntaxKind.PredefinedType ||
                    rightSide == SyntaxKind.PredefinedType && leftSide != SyntaxKind.PredefinedType)
                    return true;
                if (leftSide == SyntaxKind.GenericName && rightSide != SyntaxKind.GenericName ||
                    rightSide == SyntaxKind.GenericName && leftSide != SyntaxKind.GenericName)
                    return true;
                if (leftSide == SyntaxKind.TypeOfExpression && rightSide != SyntaxKind.TypeOfExpression ||
                    rightSide == SyntaxKind.TypeOfExpression && leftSide != SyntaxKind.TypeOfExpression)
                    return true;

                if (IsOnlyOneOfType<InitializerExpressionSyntax>(lhs, rhs) || IsOnlyOneOfType<BinaryExpressionSyntax>(lhs, rhs) ||
                    IsOnlyOneOfType<LiteralExpressionSyntax>(lhs, rhs) || IsOnlyOneOfType<AssignmentExpressionSyntax>(lhs, rhs))
                    return true;

                // The var keyword of a declaration is an identifier node but names no variable, so
                // it never matches.
                if (lhs is IdentifierNameSyntax { Parent.RawKind: (int)SyntaxKind.VariableDeclaration } id && id.Identifier.ValueText.Equals("var") ||
                    rhs is IdentifierNameSyntax { Parent.RawKind: (int)SyntaxKind.VariableDeclaration } id1 && id1.Identifier.ValueText.Equals("var"))
                    return true;

                return false;
            }

            // Past this point both nodes are non-null, as the helpers called below dereference
            // them.
            if (val1 is null || val2 is null)
                return false;

            // node11 and node21 feed only the prechecks; val1 and val2 stay untouched for the
            // cache lookup and the option-driven unwrapping.
            var node11 = val1.SkipParenthesizeAndCast();
            var node21 = val2.SkipParenthesizeAndCast();

            if (IsSenselessComparison(node11, node21))
                return false;

            bool hasAnnotations = val1Annotations is not null && val1Annotations.Any() || val2Annotations is not null && val2Annotations.Any();
            // With annotations present the name shortcut and the cache are skipped, since
            // annotations can change the outcome for the same pair of nodes.
            if (!hasAnnotations)
            {
                if (AreNamesOfVarsDifferent(node11, node21))
                    return false;

                // A cache hit returns with fastCalculation still true.
                var res1 = model.GetCachedAreNodesTheSameVariable(val1, val2, options);
                if (res1.HasValue)
                    return res1.Value;
            }

            fastCalculation = false;

            // Each enabled option removes one wrapper per side, in a fixed order: logical not
            // first, then prefix operations, then postfix operations, each operand also losing its
            // parentheses.
            if (val1.IsKind(SyntaxKind.LogicalNotExpression) && AreEqual(options, NodesComparrisonOptions.IgnoreLogicalNot))
                val1 = (val1 as PrefixUnaryExpressionSyntax)?.Operand.SkipParenthesize();
            if (val2.IsKind(SyntaxKind.LogicalNotExpression) && AreEqual(options, NodesComparrisonOptions.IgnoreLogicalNot))
                val2 = (val2 as PrefixUnaryExpressionSyntax)?.Operand.SkipParenthesize();
            if (val1.IsPrefixOperation() && AreEqual(options, NodesComparrisonOptions.IgnorePrefix))
                val1 = (val1 as PrefixUnaryExpressionSyntax)?.Operand.SkipParenthesize();
            if (val2.IsPrefixOperation() && AreEqual(options, NodesComparrisonOptions.IgnorePrefix))
                val2 = (val2 as PrefixUnaryExpressionSyntax)?.Operand.SkipParenthesize();
            if (val1.IsPostfixOperation() && AreEqual(options, NodesComparrisonOptions.IgnorePostfix))
                val1 = (val1 as PostfixUnaryExpressionSyntax)?.Operand.SkipParenthesize();
            if (val2.IsPostfixOperation() && AreEqual(options, NodesComparrisonOptions.IgnorePostfix))
                val2 = (val2 as PostfixUnaryExpressionSyntax)?.Operand.SkipParenthesize();

            // Parentheses are always unwrapped; casts, as-casts and element access are added to
            // the set only when their options are enabled.
            var wrappingExpr = WrappingExpressions.Parenthesize;
            if (AreEqual(options, NodesComparrisonOptions.IgnoreCast)) wrappingExpr |= WrappingExpressions.Cast;
            if (AreEqual(options, NodesComparrisonOptions.IgnoreCastAs)) wrappingExpr |= WrappingExpressions.CastAs;
            if (AreEqual(options, NodesComparrisonOptions.IgnoreElementAccess)) wrappingExpr |= WrappingExpressions.ElementAccess;
            // If one of node is wrapped in parentheses, which are not important in checking, then these parentheses will be removed before comparison
            val1 = (val1 as ExpressionSyntaxExt)?.RetrieveExpression(wrappingExpr) ?? val1;
            // Non-expression nodes such as declarators are not ExpressionSyntax, so the ??
            // fallback keeps them unchanged.
            val2 = (val2 as ExpressionSyntaxExt)?.RetrieveExpression(wrappingExpr) ?? val2;

            // A declarator and an identifier never match structurally, so with this option the
            // pair is settled through symbols in either order, and the result is cached.
            if (AreEqual(options, NodesComparrisonOptions.CompareIdentifierForVarDeclarator))
            {
                if (val1 is VariableDeclaratorSyntax varDec && val2 is IdentifierNameSyntax identifier)
                    return AppendCache(IsOriginalDefinitionsEquals(model, varDec as VariableDeclaratorSyntax,
                                                                          identifier as IdentifierNameSyntax));
                if (val2 is VariableDeclaratorSyntax varDec1 && val1 is IdentifierNameSyntax identifier1)
                    return AppendCache(IsOriginalDefinitionsEquals(model, varDec1 as VariableDeclaratorSyntax,
                                                                          identifier1 as IdentifierNameSyntax));
            }

            // Prefix unary expressions not flagged by IsPrefixOperation match when their operator
            // tokens are equal and their operands match recursively. The recursive call gets the
            // same options but no annotations, so it may cache the operand pair itself, while this
            // outer result is not cached.
            if (val1 is PrefixUnaryExpressionSyntax leftSideNode && val2 is PrefixUnaryExpressionSyntax rightSideNode &&
                !leftSideNode.IsPrefixOperation() && !rightSideNode.IsPrefixOperation())
            {
                return leftSideNode.OperatorToken.IsOperatorEqual(rightSideNode.OperatorToken) &&
                       AreNodesTheSameVariable(model,
                                               leftSideNode.Operand.SkipParenthesize(),
                                               rightSideNode.Operand.SkipParenthesize(),
                                               out _,
                                               options
                                               );
            }
            // Any prefix unary expression still present here has no counterpart on the other side,
            // so the pair fails.
            if (val1 is PrefixUnaryExpressionSyntax || val2 is PrefixUnaryExpressionSyntax)
                return AppendCache(false);

            // All remaining pairs go to the detailed comparison, which still receives the
            // annotations; the result is cached subject to the rules in AppendCache.
            return AppendCache(AreNodesTheSameVariable_Internal(model, val1, val2, options, val1Annotations, val2Annotations));
        }

        /// <summary>
        /// Broader similarity test: the same instance always matches, two nodes with equal constant
        /// values match even when their syntax differs, and otherwise the answer comes from the
        /// AreNodesTheSameVariable overload that takes the options.
        /// </summary>
        public static bool CheckNodesSimilarity(SemanticModelAdapter model, SyntaxNode val1, SyntaxNode val2,
                                                NodesComparrisonOptions options = NodesComparrisonOptions.CompareByValueAlways)
        {
            // Unlike AreNodesTheSameVariable, a null here is rejected before any identity check.
            if (val1 is null || val2 is null)
                return false;

            if (val1 == val2)
                return true;

            if (AreConstantNodesEqual(model, val1, val2, options))
                return true;

            return AreNodesTheSameVariable(model, val1, val2, options);
        }
    }
}
