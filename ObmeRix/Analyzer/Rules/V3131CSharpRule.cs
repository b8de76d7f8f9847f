/*
 * Reports an `as` expression or cast that sits in the true branch of an if statement or
 * conditional expression whose condition tests the same operand with `is` against an unrelated
 * type. Both visitor entry points feed ApplyLogic, which pulls the operand and target type out
 * through one of two extractors and then calls TryCheckIfExpression to find the nearest guarding
 * condition and compare its `is` types. Only then is a message built and appended. Results pass
 * between the helpers through ref parameters, and the class keeps no state between calls.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3131CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule, IVisitCastExpressionRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => "V3131";

        public uint Level => 1;

        public uint CWEId => 704;

        /// <summary>
        /// The `as` extractor is tried first and the cast extractor second; a node of neither kind,
        /// or one whose target type does not resolve, yields no result. typeCast ends up holding an
        /// `is` type from the condition, not the cast's own type.
        /// </summary>
        private void ApplyLogic(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node, AnalysisResults results)
        {
            var varNode = default(ExpressionSyntax);
            var varType = default(ITypeSymbol);
            var typeCast = default(ITypeSymbol);
            var cast = CastType.None;

            if (!TryExtractFromAsExpression(model, node, ref varNode, ref varType, ref cast))
                if (!TryExtractFromCastExpression(model, node, ref varNode, ref varType, ref cast))
                    return;

            if (!TryCheckIfExpression(model, cast, varNode, varType, ref typeCast))
                return;

            // Some type symbols, such as array types, have an empty Name, so their display string
            // is used instead.
            var castTypeName = typeCast.Name == string.Empty ? typeCast.ToString() : typeCast.Name;
            var varTypeName = varType.Name == string.Empty ? varType.ToString() : varType.Name;

            var message = string.Format(AnalyzerResources.V3131Message, castTypeName, varTypeName);
            var verboseMessage = string.Format(AnalyzerResources.V3131VerboseMessage, varNode.GetNormalizedText(), castTypeName, varTypeName);

            results.AppendError(this, node, message, verboseMessage);
        }

        /// <summary>
        /// For `x as T` the left operand is the value and the right operand is the target type;
        /// Implicitly makes TryCheckIfExpression accept subtyping in either direction.
        /// </summary>
        private bool TryExtractFromAsExpression(SemanticModelAdapter model, ExpressionSyntax expression,
            ref ExpressionSyntax variable, ref ITypeSymbol type, ref CastType cast)
        {
            if (!expression.IsKindEqual(SyntaxKind.AsExpression))
                return false;

            var binaryExpression = (BinaryExpressionSyntax)expression;

            if ((type = model.GetTypeSymbol(binaryExpression.Right)) is null)
                return false;

            variable = binaryExpression.Left;
            cast = CastType.Implicitly;
            return true;
        }

        /// <summary>
        /// For `(T)x` the marker is Explicitly, so only an `is` type deriving from T cancels the
        /// report later.
        /// </summary>
        private bool TryExtractFromCastExpression(SemanticModelAdapter model, ExpressionSyntax expression,
            ref ExpressionSyntax variable, ref ITypeSymbol type, ref CastType cast)
        {
            if (!expression.IsKindEqual(SyntaxKind.CastExpression))
                return false;

            var castExpression = (CastExpressionSyntax)expression;

            if ((type = model.GetTypeSymbol(castExpression.Type)) is null)
                return false;

            variable = castExpression.Expression;
            cast = CastType.Explicitly;
            return true;
        }

        /// <summary>
        /// `node` always holds the child of the current ancestor, so reaching an if shows whether
        /// the cast lies directly in its true branch. Example: `if (o is A) { var b = (B)o; }`
        /// climbs to the Block (blocksCount 1, node = Block), then to the IfStatement, whose
        /// Statement is that Block, so the check passes.
        /// </summary>
        private bool TryCheckIfExpression(SemanticModelAdapter model, CastType cast, ExpressionSyntax variable, ITypeSymbol castType, ref ITypeSymbol ifType)
        {
            var node = (SyntaxNode)variable;
            var container = default(SyntaxNode);
            var condition = default(ExpressionSyntax);
            var blocksCount = 0;

            foreach (var ancestor in variable.Ancestors())
            {
                if (ancestor is BlockSyntax)
                {
                    ++blocksCount;
                    node = ancestor;
                    continue;
                }

                // Climbing stops at switches, do and while loops, lambdas, anonymous methods or
                // objects and class or struct declarations, and the operand is then left
                // unreported.
                if (ancestor.IsKindEqual(SyntaxKind.SwitchStatement, SyntaxKind.DoStatement,
                    SyntaxKind.WhileStatement, SyntaxKind.ClassDeclaration,
                    SyntaxKind.StructDeclaration, SyntaxKind.ParenthesizedLambdaExpression,
                    SyntaxKind.SimpleLambdaExpression, SyntaxKind.AnonymousObjectCreationExpression,
                    SyntaxKind.AnonymousMethodExpression))
                    return false;

                if (ancestor is IfStatementSyntax || ancestor is ConditionalExpressionSyntax)
                {
                    // Only the true branch counts; a cast in the else branch or in the condition
                    // leaves container unequal to node.
                    container = (SyntaxNode)(ancestor as IfStatementSyntax)?.Statement ?? (ancestor as ConditionalExpressionSyntax)?.WhenTrue;
                    condition = (ancestor as IfStatementSyntax)?.Condition ?? (ancestor as ConditionalExpressionSyntax)?.Condition;

                    if (container != node)
                        return false;

                    if (IsVariableAssigned(model, container, variable))
                        return false;

                    // Only the nearest enclosing if or conditional is examined; any outer one is
                    // ignored.
                    break;
                }

                node = ancestor;
            }

            if (container == null)
                return false;

            // More than one block between the cast and the if, for example a nested bare block,
            // suppresses the report.
            if (blocksCount > 1)
                return false;

            // Gathers `is` type tests on the same operand anywhere in the condition, skipping any
            // that has a logical-not ancestor. Pattern forms are not binary expressions and are
            // not collected.
            var conditionItems = condition?.DescendantNodesAndSelf()
                .OfType<BinaryExpressionSyntax>()
                .Where(x => !x.Ancestors(true).Any(y => y.IsKindEqual(SyntaxKind.LogicalNotExpression)))
                .Where(x => x.IsKind(SyntaxKind.IsExpression) && CompareVariables(model, variable, x.Left))
                .Select(x => model.GetTypeSymbol(x.Right));

            if (conditionItems is null || !conditionItems.Any())
                return false;

            // Each collected type is checked in turn, and any match cancels the whole report.
            // Example: `if (o is string) { var n = (int)o; }` gives string against int, which are
            // neither equal nor subtypes, so ifType becomes string and an error follows.
            foreach (var type in conditionItems)
            {
                if (CompareTypes(model, type, castType))
                    return false;

                if (cast == CastType.Implicitly)
                {
                    if (type.IsSubclassOf(model, castType) ||
                        castType.IsSubclassOf(model, type))
                        return false;
                }
                if (cast == CastType.Explicitly && type.IsSubclassOf(model, castType))
                    return false;

                ifType = type;
            }

            return true;
        }

        /// <summary>
        /// Walks the branch's direct children in order until it reaches the one holding the
        /// operand. An earlier child that assigns the variable, or passes it with a ref, out or in
        /// keyword, makes this true. Example: `o = new B();` before `(B)o` returns true, so nothing
        /// is reported.
        /// </summary>
        private bool IsVariableAssigned(SemanticModelAdapter model, SyntaxNode container, ExpressionSyntax variable)
        {
            foreach (var child in container.ChildNodes())
            {
                if (child == variable || child.Contains(variable)) return false;
                if (child.DescendantNodesAndSelf().Any(x =>
                {
                    if (x is AssignmentExpressionSyntax assignment)
                        return assignment.Left.DescendantNodesAndSelf()
                            .Any(y => CompareVariables(model, variable, y as ExpressionSyntax));

                    if (x is InvocationExpressionSyntax invocation)
                        return invocation.ArgumentList.Arguments
                            .Any(y => !string.IsNullOrEmpty(y.RefOrOutKeyword.Text) && CompareVariables(model,
                            variable, y.Expression));

                    return false;
                })) return true;
            }

            return false;
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; to T on both sides, so `is int?` against `(int)` counts as
        /// equal. System.Array also matches an array of object.
        /// </summary>
        private bool CompareTypes(SemanticModelAdapter model, ITypeSymbol type1, ITypeSymbol type2)
        {
            if (type1 is INamedTypeSymbol && type1.OriginalDefinition?.FullName().StartsWith("System.Nullable<",
                StringComparison.InvariantCulture) == true)
                type1 = ((INamedTypeSymbol)type1).TypeArguments.FirstOrDefault();

            if (type2 is INamedTypeSymbol && type2.OriginalDefinition?.FullName().StartsWith("System.Nullable<",
                StringComparison.InvariantCulture) == true)
                type2 = ((INamedTypeSymbol)type2).TypeArguments.FirstOrDefault();

            if (type1 is null || type2 is null)
                return false;

            var name1 = type1.FullName();
            var name2 = type2.FullName();

            Func<string, ITypeSymbol, bool> CompareArrays = (main, sub) =>
               main.Equals(typeof(Array).FullName) && ((sub as IArrayTypeSymbol)?.ElementType.FullName()
               .Equals(typeof(object).FullName, StringComparison.InvariantCulture) ?? false);

            // Matches when `main` explicitly implements an IConvertible To method taking an
            // IFormatProvider whose return type's full name equals `sub`.
            Func<ITypeSymbol, string, bool> CompareIConvertible = (main, sub) =>
               main.GetMembers().OfType<IMethodSymbol>().Where(x => x.MethodKind == MethodKind.ExplicitInterfaceImplementation)
               .Where(x => x.Name.StartsWith(typeof(IConvertible).FullName + ".To", StringComparison.InvariantCulture))
               .Where(x => x.Parameters.FirstOrDefault()?.Type.FullName().Equals(
                   typeof(IFormatProvider).FullName, StringComparison.InvariantCulture) ?? false)
               .Any(x => sub.Equals(x.ReturnType?.FullName(), StringComparison.InvariantCulture));

            return name1.Equals(name2, StringComparison.InvariantCulture) ||
                CompareArrays(name1, type2) || CompareArrays(name2, type1) ||
                CompareIConvertible(type1, name2) || CompareIConvertible(type2, name1);
        }

        /// <summary>
        /// The same matching options apply to the `is` operands, the assignment targets and the ref
        /// arguments, so all three agree on what counts as the operand.
        /// </summary>
        private bool CompareVariables(SemanticModelAdapter model, ExpressionSyntax exp1, ExpressionSyntax exp2)
            => SyntaxNodeUtils.CompareExpressions(model, exp1, exp2,
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareStructCast |
                SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess);

        /// <summary>
        /// Called for every binary expression; kinds other than `as` fail both extractors and
        /// return without a result.
        /// </summary>
        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
            => ApplyLogic(model, visitInfo, node, results);

        public void VisitCastExpression(SemanticModelAdapter model, VisitInfo visitInfo, CastExpressionSyntax node, AnalysisResults results)
            => ApplyLogic(model, visitInfo, node, results);

        /// <summary>
        /// None is only the starting value in ApplyLogic; each successful extractor replaces it
        /// before TryCheckIfExpression reads it.
        /// </summary>
        public enum CastType
        {
            None,
            Explicitly,
            Implicitly
        }
    }
}
