/*
 * Turns dictionary initializer entries into comparable key values. ConstExprCalculator reads
 * either the `{k, v}` collection form or the `[k] = v` object form and takes the key of each
 * entry. It evaluates the key as a compile-time constant, or as normalized source text when it is
 * a struct `new` expression. Entries whose key can't be evaluated become ComputedExpr.Empty and
 * are dropped, and DefaultComparer lets callers group the rest by KnownValue.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class ComputedExpr
    {
        /// <summary>
        /// Set by ConstExprCalculator to the whole entry (the `{k, v}` element or `[k] = v`
        /// assignment), not only the key.
        /// </summary>
        public ExpressionSyntax Expr { get; set; }
        public string KnownValue { get; set; }
        public string KnownValueTypeFullName { get; set; }

        private sealed class KnownValueEqualityComparer : IEqualityComparer<ComputedExpr>
        {
            /// <summary>
            /// Type name and Expr are ignored: an int key 1 and a string key "1" both have
            /// KnownValue "1" and compare equal. Two null KnownValues are also equal.
            /// </summary>
            public bool Equals(ComputedExpr firstExpr, ComputedExpr secondExpr)
            {
                return firstExpr == secondExpr || firstExpr is not null && secondExpr is not null &&
                    firstExpr.GetType() == secondExpr.GetType() && string.
                        Equals(firstExpr.KnownValue, secondExpr.KnownValue);
            }

            public int GetHashCode(ComputedExpr obj)
            {
                // A null KnownValue hashes to 0, matching Equals treating two nulls as equal.
                return obj.KnownValue?.GetHashCode() ?? 0;
            }
        }

        public static IEqualityComparer<ComputedExpr> DefaultComparer { get; } =
            new KnownValueEqualityComparer();

        /// <summary>
        /// Sentinel compared by reference in GetComputedValues to filter out entries with no
        /// computable key.
        /// </summary>
        public static ComputedExpr Empty { get; } =
            new ComputedExpr { Expr = null, KnownValue = null, KnownValueTypeFullName = null };
    }
    
    public sealed class ConstExprCalculator
    {
        private readonly InitializerExpressionSyntax _initializerExpr;
        private readonly SemanticModelAdapter        _model;

        public ConstExprCalculator(InitializerExpressionSyntax initializerExpr, SemanticModelAdapter model)
        {
            _initializerExpr = initializerExpr;
            _model           = model;
        }

        public IEnumerable<ComputedExpr> GetComputedValues()
        {
            var  computedExprs = new List<ComputedExpr>();
            // Initializer kinds other than the two handled below yield an empty list.
            var  initializerExprKind = _initializerExpr.Kind();

            switch (initializerExprKind)
            {
                case SyntaxKind.CollectionInitializerExpression:
                {
                    // Only elements that are themselves braced `{...}` initializers are
                    // considered; plain expressions in the list are skipped by OfType.
                    computedExprs.AddRange(_initializerExpr.Expressions.OfType<InitializerExpressionSyntax>().
                                                            Select(initializerExpr => GetComputedValue(initializerExpr, _model)).
                                                            Where(computedExpr => computedExpr != ComputedExpr.Empty));
                
                    break;
                }
                
                case SyntaxKind.ObjectInitializerExpression:
                {
                    // Every element of an object initializer is cast to an assignment, such as
                    // `[k] = v`.
                    computedExprs.AddRange(_initializerExpr.Expressions.Cast<AssignmentExpressionSyntax>().
                            Select(assignmentExpr => GetComputedValue(assignmentExpr, _model)).
                            Where(computedExpr => computedExpr != ComputedExpr.Empty));
                
                    break;
                }
            }

            return computedExprs;
        }
        
        public static ComputedExpr GetComputedValueInternal(ExpressionSyntax keyExpression, ExpressionSyntax rootExpression, SemanticModelAdapter model)
        {
            // A `new` key counts only when its type is a struct; for example `new Point(1, 2)`
            // gets its normalized text as KnownValue. Other types give Empty.
            if (keyExpression is ObjectCreationExpressionSyntax)
            {
                var implicitObjectCreationExpr = keyExpression as ObjectCreationExpressionSyntax;
                var implicitObjectCreationType = model.GetTypeSymbol(implicitObjectCreationExpr);

                if (implicitObjectCreationType is null || implicitObjectCreationType.TypeKind != Microsoft.CodeAnalysis.TypeKind.Struct)
                    return ComputedExpr.Empty;
                
                return new ComputedExpr
                {
                    Expr       = rootExpression,
                    KnownValue = implicitObjectCreationExpr.GetNormalizedText(),
                    KnownValueTypeFullName = implicitObjectCreationType.FullName()
                };
            }
            
            // Constant keys are stored as ToString text: `"a"` gives "a" and `1 + 1` gives "2". A
            // non-constant key such as a local variable, or a constant null, gives Empty.
            var exprKnownValue = model.GetConstantValue(keyExpression);
            var exprTypeSymbol = model.GetTypeSymbol(keyExpression);

            if (!exprKnownValue.HasValue || exprKnownValue.Value is null || exprTypeSymbol is null)
                return ComputedExpr.Empty;
            
            return new ComputedExpr
            {
                Expr       = rootExpression,
                KnownValue = exprKnownValue.Value.ToString(),
                KnownValueTypeFullName = exprTypeSymbol.FullName()
            };
        }

        private static ComputedExpr GetComputedValue(InitializerExpressionSyntax initExpr, SemanticModelAdapter model)
        {
            // Only two-element entries `{k, v}` count, so `{a}` or `{a, b, c}` give Empty.
            // Parentheses around the key are skipped.
            if (initExpr.Expressions.Count != 2)
                return ComputedExpr.Empty;
            
            var firstExpr = initExpr.Expressions[0].SkipParenthesize();

            return GetComputedValueInternal(firstExpr, initExpr, model);
        }
        
        private static ComputedExpr GetComputedValue(AssignmentExpressionSyntax assignmentExpr, SemanticModelAdapter model)
        {
            // Only `[k] = v` with exactly one index argument counts; `[a, b] = v` or a member
            // assignment gives Empty.
            if (assignmentExpr.Left is not ImplicitElementAccessSyntax initExpr || initExpr.ArgumentList.Arguments.Count != 1)
                return ComputedExpr.Empty;

            var firstExpr = initExpr.ArgumentList.Arguments[0].Expression.SkipParenthesize();
            
            return GetComputedValueInternal(firstExpr, assignmentExpr, model);
        }
    }
}
