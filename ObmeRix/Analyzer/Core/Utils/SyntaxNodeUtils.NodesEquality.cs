/*
 * Tests whether two syntax nodes, argument lists or symbols denote the same value or member, under
 * NodesComparrisonOptions flags that decide which kinds of constant may be matched by value.
 * Invocation, element-access and bracketed-argument comparisons first check their outer parts,
 * then pass each argument pair to CompareExpressions. For arguments, the flags are
 * CompareByExpressionValue, CompareLiteralByValue and CompareByValueRest, plus only the
 * IgnoreArguments bit of the caller's options. Nullable types and element-access argument lists go
 * to AreNodesTheSameVariable instead. Symbol comparisons fall back from EqualsSymbol to matching
 * names and FullName strings.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        #region helpmethods

        /// <summary>
        /// Gets a constant for each side, and the result is true only when both have one. The
        /// constants must then be equal and the options must allow value comparison for both nodes,
        /// either through CompareByValueAlways or through the per-node checks in compareByValue.
        /// </summary>
        public static bool AreConstantNodesEqual(SemanticModelAdapter model, SyntaxNode val1, SyntaxNode val2,
            NodesComparrisonOptions options = NodesComparrisonOptions.CompareByValueAlways)
        {
            var optionalLeft = model.GetConstantValue(val1);
            var optionalRight = model.GetConstantValue(val2);
            
            // Fallback for nodes with no compile-time constant: it treats a member access written
            // as string.Empty as the value "". Every other node gets an empty Optional.
            System.Func<SyntaxNode, Optional<object>> getValue = currentVal =>
            {
                if (currentVal is MemberAccessExpressionSyntax val)
                {
                    // ToLower makes String.Empty match too, so String.Empty against the literal ""
                    // can reach the value check.
                    if (val.Expression?.ToString().ToLower() == "string")
                    {
                        if (val.Name?.ToString() == "Empty")
                        {
                            return new Optional<object>(string.Empty);
                        }
                    }
                }

                return new Optional<object>();
            };

            // The fallback runs only for a side that has no constant of its own.
            optionalLeft = optionalLeft.HasValue ? optionalLeft : getValue(val1);
            optionalRight = optionalRight.HasValue ? optionalRight : getValue(val2);

            if (optionalLeft.HasValue && optionalRight.HasValue)
            {
                // A null left constant skips the options checks. The result is true only if the
                // right constant is null too, because == on object compares references.
                if (optionalLeft.Value == null)
                {
                    return optionalLeft.Value == optionalRight.Value;
                }

                // check two times: first one for val1, second one for val2. 
                System.Func<SyntaxNode, bool> compareByValue = currentVal =>
                {
                    // res collects one flag requirement for each kind of node found.
                    // valueWasReallyCompared records whether any kind matched at all.
                    var res = true;
                    var valueWasReallyCompared = false;
                    // Any node inside whose type is an enum means the options must allow enum
                    // comparison by value.
                    if (currentVal.DescendantNodesAndSelf().Any(n =>
                    {
                        var symbol = model.GetTypeSymbol(n);

                        if (symbol == null) 
                            return false;

                        return symbol.TypeKind == TypeKind.Enum;
                    }))
                    {
                        res &= AreEqual(options, NodesComparrisonOptions.CompareEnumsByValue);
                        valueWasReallyCompared = true;
                    }

                    // Any identifier or simple member access, such as a named constant, requires
                    // CompareConstByValue. For example, a node written as Limits.Max needs both
                    // this flag and, if its type is an enum, CompareEnumsByValue.
                    if (currentVal.DescendantNodesAndSelf().Any(n => n.IsKind(SyntaxKind.IdentifierName) || n.IsKind(SyntaxKind.SimpleMemberAccessExpression)))
                    {
                        res &= AreEqual(options, NodesComparrisonOptions.CompareConstByValue);
                        valueWasReallyCompared = true;
                    }

                    // A binary expression counts as compared even with no comparison operator; a +
                    // 1 sets valueWasReallyCompared without adding a requirement.
                    var expressions = currentVal.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>().ToList();
                    if (expressions.Count > 0)
                    {
                        valueWasReallyCompared = true;
                        if (expressions.Any(x => x.OperatorToken.IsKind(SyntaxKind.ExclamationEqualsToken) ||
                                                 x.OperatorToken.IsKind(SyntaxKind.GreaterThanToken) || 
                                                 x.OperatorToken.IsKind(SyntaxKind.GreaterThanEqualsToken) || 
                                                 x.OperatorToken.IsKind(SyntaxKind.LessThanToken) || 
                                                 x.OperatorToken.IsKind(SyntaxKind.LessThanEqualsToken) || 
                                                 x.OperatorToken.IsKind(SyntaxKind.EqualsEqualsToken)))
                        {
                            res &= AreEqual(options, NodesComparrisonOptions.CompareByExpressionValue);
                        }
                    }

                    // Literal nodes need CompareLiteralByValue. For example, 5 alone hits only
                    // this check, while x > 5 also hits the identifier and binary checks.
                    if (currentVal.DescendantNodesAndSelf().Any(n => n is LiteralExpressionSyntax))
                    {
                        res &= AreEqual(options, NodesComparrisonOptions.CompareLiteralByValue);
                        valueWasReallyCompared = true;
                    }

                    if (valueWasReallyCompared)
                    {
                        return res;
                    }

                    // A node of none of the kinds above, which matched no check, is allowed only
                    // under CompareByValueRest.
                    return AreEqual(options, NodesComparrisonOptions.CompareByValueRest);
                };

                // var < const
                // or
                // const === const
                if (AreEqual(options, NodesComparrisonOptions.CompareByValueAlways) || 
                    (compareByValue(val1) && compareByValue(val2)))
                {
                    // Equals on the boxed values compares by value, so 5 and 5 match while 5 and
                    // 5L do not, since their types differ.
                    return optionalLeft.Value.Equals(optionalRight.Value);
                }
            }

            return false;
        }

        /// <summary>
        /// The argument counts must match first, then the called expressions are compared with no
        /// options. IgnoreArguments stops there; otherwise each argument pair is compared in order,
        /// and the first mismatch decides.
        /// </summary>
        public static bool AreInvocationElementsEqual(this SemanticModelAdapter model, InvocationExpressionSyntax val1,
            InvocationExpressionSyntax val2,
            NodesComparrisonOptions options = NodesComparrisonOptions.CompareByValueAlways)
        {
            var arguments1 = val1.ArgumentList.Arguments;
            var arguments2 = val2.ArgumentList.Arguments;

            if (arguments1.Count != arguments2.Count)
            {
                return false;
            }

            // check equality for expressions without any arguments 
            var expression1 = val1.Expression.SkipParenthesize();
            var expression2 = val2.Expression.SkipParenthesize();
            // The callee is compared with NodesComparrisonOptions.None whatever options the caller
            // passed.
            var equal = CompareExpressions(model, expression1, expression2, NodesComparrisonOptions.None);
            if (!equal)
            {
                return false;
            }

            // ex. expression = .Call(SomeMethod()). Args are ().
            if (AreEqual(options, NodesComparrisonOptions.IgnoreArguments))
            {
                return true;
            }

            for (var i = 0; i < arguments1.Count; i++)
            {
                var arg1 = arguments1[i].Expression.SkipParenthesize();
                var arg2 = arguments2[i].Expression.SkipParenthesize();
                // The & is evaluated before |, so from the caller's options only the
                // IgnoreArguments bit is added to the three fixed flags. Nested invocations in
                // arguments inherit that bit.
                var equalArgs = CompareExpressions(
                    model,
                    arg1,
                    arg2,
                    NodesComparrisonOptions.CompareByExpressionValue |
                    NodesComparrisonOptions.CompareLiteralByValue |
                    NodesComparrisonOptions.CompareByValueRest | options & NodesComparrisonOptions.IgnoreArguments);

                if (!equalArgs)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The identifiers must match, then the type argument lists must have the same length and
        /// be pairwise equivalent under Roslyn's IsEquivalentTo. List&lt;int&gt; and
        /// List&lt;System.Int32&gt; therefore differ, since the check is syntactic.
        /// </summary>
        public static bool AreGenericElementsEqual(SemanticModelAdapter model, GenericNameSyntax val1,
            GenericNameSyntax val2, NodesComparrisonOptions options = NodesComparrisonOptions.CompareByValueAlways)
        {
            if (val1.Identifier.Value != val2.Identifier.Value)
            {
                return false;
            }

            var listSuffix1 = val1.TypeArgumentList.Arguments;
            var listSuffix2 = val2.TypeArgumentList.Arguments;

            if (listSuffix1.Count != listSuffix2.Count)
            {
                return false;
            }

            for (var i = 0; i < listSuffix1.Count; i++)
            {
                if (!listSuffix1[i].IsEquivalentTo(listSuffix2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool AreNullableTypeElementsEqual(SemanticModelAdapter model, NullableTypeSyntax val1,
            NullableTypeSyntax val2, NodesComparrisonOptions options = NodesComparrisonOptions.CompareByValueAlways)
        {
            // Compares int? against int? by passing only the two element types to
            // AreNodesTheSameVariable.
            return AreNodesTheSameVariable(model, val1.ElementType, val2.ElementType, options, null, null, true);
        }

        /// <summary>
        /// Compares two bracket lists such as [i, 0] by count, then pairwise unless IgnoreArguments
        /// applies. Two empty lists, or lists under IgnoreArguments, are equal once their counts
        /// match.
        /// </summary>
        private static bool AreBracketedArgumentListEqual(
            SemanticModelAdapter model,
            BracketedArgumentListSyntax argumentList1,
            BracketedArgumentListSyntax argumentList2,
            SyntaxNodeUtils.NodesComparrisonOptions options)
        {
            var arguments1 = argumentList1.Arguments;
            var arguments2 = argumentList2.Arguments;

            if (arguments1.Count != arguments2.Count)
            {
                return false;
            }

            if (!AreEqual(options, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreArguments))
            {
                for (var i = 0; i < arguments1.Count; i++)
                {
                    var arg1 = arguments1[i].Expression.SkipParenthesize();
                    var arg2 = arguments2[i].Expression.SkipParenthesize();
                    var equalArgs = SyntaxNodeUtils.CompareExpressions(
                        model,
                        arg1,
                        arg2,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue | 
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest | options & SyntaxNodeUtils.NodesComparrisonOptions.IgnoreArguments);

                    if (!equalArgs)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false whenever either node is null, including when both are. The text is trimmed
        /// only at the ends, so a+b and a + b are not equal.
        /// </summary>
        public static bool AreNodesTextEquals(SyntaxNode val1, SyntaxNode val2)
        {
            if (val1 == null || val2 == null)
                return false;
            
            return string.Equals(val1.ToString().Trim(), val2.ToString().Trim());
        }

        /// <summary>
        /// Lists pairs of comparison operators treated as opposite, each given in both orders so
        /// argument order does not matter. For example, &gt; with &lt;= is true, but &gt;= with
        /// &lt;= is false, as are &gt;= with == and &lt;= with ==.
        /// </summary>
        public static bool IsAntiOperations(SyntaxToken first, SyntaxToken second)
        {
            return first.IsKind(SyntaxKind.GreaterThanToken) && second.IsKind(SyntaxKind.LessThanToken)
                   || first.IsKind(SyntaxKind.LessThanToken) && second.IsKind(SyntaxKind.GreaterThanToken)
                   || first.IsKind(SyntaxKind.GreaterThanToken) && second.IsKind(SyntaxKind.LessThanEqualsToken)
                   || first.IsKind(SyntaxKind.LessThanToken) &&
                   second.IsKind(SyntaxKind.GreaterThanEqualsToken)
                   || first.IsKind(SyntaxKind.LessThanEqualsToken) &&
                   second.IsKind(SyntaxKind.GreaterThanToken)
                   || first.IsKind(SyntaxKind.GreaterThanEqualsToken) &&
                   second.IsKind(SyntaxKind.LessThanToken)
                   || first.IsKind(SyntaxKind.EqualsEqualsToken) && second.IsKind(SyntaxKind.ExclamationEqualsToken)
                   || first.IsKind(SyntaxKind.ExclamationEqualsToken) &&
                   second.IsKind(SyntaxKind.EqualsEqualsToken)
                   || first.IsKind(SyntaxKind.GreaterThanToken) && second.IsKind(SyntaxKind.EqualsEqualsToken)
                   || first.IsKind(SyntaxKind.EqualsEqualsToken) && second.IsKind(SyntaxKind.GreaterThanToken)
                   || first.IsKind(SyntaxKind.LessThanToken) && second.IsKind(SyntaxKind.EqualsEqualsToken)
                   || first.IsKind(SyntaxKind.EqualsEqualsToken) && second.IsKind(SyntaxKind.LessThanToken);
        }

        /// <summary>
        /// Symbols that EqualsSymbol accepts match at once. Otherwise the name, the return type and
        /// the ordered parameter types must all match by FullName; the containing type is not
        /// compared.
        /// </summary>
        public static bool EqualMethodSymbol(this IMethodSymbol ms1, IMethodSymbol ms2)
        {
            // For an extension method that is not static, the receiver type is put first, so it
            // lines up with a declaration whose first parameter is that receiver.
            List<ITypeSymbol> GetParamTypes(IMethodSymbol method)
            {
                var pTypes = new List<ITypeSymbol>();
                if (method.IsExtensionMethod && !method.IsStatic && method.ReceiverType != null)
                {
                    pTypes.Add(method.ReceiverType);
                }

                pTypes.AddRange(method.Parameters.Select(param => param.Type));

                return pTypes;
            }
            
            if (ms1.EqualsSymbol(ms2))
            {
                return true;
            }

            var p1 = GetParamTypes(ms1);
            var p2 = GetParamTypes(ms2);
            if (p1.Count != p2.Count) return false;

            if (ms1.ReturnType.FullName() != ms2.ReturnType.FullName())
            {
                return false;
            }

            for (var i = 0; i < p1.Count; i++)
            {
                if (p1[i].FullName() != p2[i].FullName())
                {
                    return false;
                }
            }

            return ms1.Name == ms2.Name;
        }

        /// <summary>
        /// Falls back from EqualsSymbol to matching by name, by the FullName of the property type
        /// and by the FullName of the containing type. Two properties named Count on different
        /// classes therefore differ.
        /// </summary>
        public static bool EqualPropertySymbol(this IPropertySymbol ps1, IPropertySymbol ps2)
        {
            if (ps1.EqualsSymbol(ps2))
            {
                return true;
            }

            if (ps1.Type.FullName() != ps2.Type.FullName())
            {
                return false;
            }
            
            if (ps1.ContainingType.FullName() != ps2.ContainingType.FullName())
            {
                return false;
            }
            
            return ps1.Name == ps2.Name;
        }

        /// <summary>
        /// The indexed expression is compared with the caller's options, then the bracket arguments
        /// go to AreNodesTheSameVariable with the same argument flags as invocations. In a[i]
        /// against a[j], both the a parts and the i and j parts must match.
        /// </summary>
        private static bool AreArrayElementsEqual(SemanticModelAdapter model, ElementAccessExpressionSyntax val1,
            ElementAccessExpressionSyntax val2, NodesComparrisonOptions options = NodesComparrisonOptions.CompareByValueAlways)
        {
            var expr1 = val1.Expression.SkipParenthesize();
            var expr2 = val2.Expression.SkipParenthesize();
            
            return CompareExpressions(model, expr1, expr2, options) &&
                   AreNodesTheSameVariable(
                       model,
                       val1.ArgumentList, val2.ArgumentList,
                       NodesComparrisonOptions.CompareByExpressionValue | NodesComparrisonOptions.CompareLiteralByValue |
                       NodesComparrisonOptions.CompareByValueRest | options & NodesComparrisonOptions.IgnoreArguments,
                       null, null, true);
        }

        #endregion
    }
}
