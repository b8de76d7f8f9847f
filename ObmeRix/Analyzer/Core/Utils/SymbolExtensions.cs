/*
 * Helpers for comparing and inspecting Roslyn symbols. EqualsSymbol is the core. By default it is
 * plain SymbolEqualityComparer.Default equality, with two nulls counted as equal. With
 * expandToTypeParams, it first swaps constructed generic methods, members typed by a type
 * parameter, or a constructed generic type for their definitions, so a use and its generic
 * declaration can compare equal. SymbolComparer wraps the default mode for collections, and the
 * other helpers test a symbol's kind or pause an attached debugger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.CodeAnalysis;


namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class SymbolExtensions
    {
        /// <summary>
        /// Equality calls EqualsSymbol without expansion, which reduces to
        /// SymbolEqualityComparer.Default, so equal symbols get equal hashes from that same
        /// comparer.
        /// </summary>
        public static readonly IEqualityComparer<ISymbol> SymbolComparer = new GenericEqualityComparer<ISymbol>(
            (lhs, rhs) => lhs.EqualsSymbol(rhs),
            smb => SymbolEqualityComparer.Default.GetHashCode(smb));

        /// <summary>
        /// Two nulls give true, and a null lhs with a non-null rhs gives false. expandToTypeParams
        /// only rewrites lhs and rhs before the final default-comparer check and never returns
        /// early.
        /// </summary>
        public static bool EqualsSymbol(this ISymbol lhs, ISymbol rhs, bool expandToTypeParams = false)
        {
            // Проверка на ==
            if (lhs == null && rhs == null)
            {
                return true;
            }

            if (expandToTypeParams)
            {
                ITypeSymbol lhsType = null,
                            rhsType = null;

                if (lhs is IFieldSymbol lhsField && 
                    rhs is IFieldSymbol rhsField)
                {
                    lhsType = lhsField.Type;
                    rhsType = rhsField.Type;
                }
                else if (lhs is IPropertySymbol lhsProperty
                        && rhs is IPropertySymbol rhsProperty)
                {
                    lhsType = lhsProperty.Type;
                    rhsType = rhsProperty.Type;
                }
                else if(lhs is IMethodSymbol lhsMethod
                        && rhs is IMethodSymbol rhsMethod
                        && lhsMethod.IsGenericMethod
                        && rhsMethod.IsGenericMethod)
                {
                    // Only when both methods are constructed, e.g. M<int> and M<string>, are both
                    // replaced by their definitions, so both compare as M<T> and are equal; if
                    // just one is constructed, nothing is swapped.
                    if (lhsMethod.ConstructedFrom?.Equals(lhsMethod, SymbolEqualityComparer.Default) == false
                        && rhsMethod.ConstructedFrom?.Equals(rhsMethod, SymbolEqualityComparer.Default) == false)
                    {
                        lhs = lhsMethod.ConstructedFrom;
                        rhs = rhsMethod.ConstructedFrom;
                    }
                }

                // When one side's member type is a type parameter and the other's is concrete, the
                // concrete side is compared through its OriginalDefinition, e.g. Box<int>.Value
                // against Box<T>.Value.
                if (lhsType != null && rhsType != null && lhsType.TypeKind != rhsType.TypeKind)
                {
                    if (lhsType.TypeKind == TypeKind.TypeParameter)
                        rhs = rhs.OriginalDefinition;
                    else if (rhsType.TypeKind == TypeKind.TypeParameter)
                        lhs = lhs.OriginalDefinition;
                }
                                

                if (lhs is INamedTypeSymbol lhsNamedType
                    && rhs is INamedTypeSymbol rhsNamedType
                    && lhsNamedType.IsGenericType
                    && rhsNamedType.IsGenericType)
                {
                    // When exactly one generic type is constructed and the other is its own
                    // definition, the constructed one is swapped for its definition, so List<int>
                    // equals List<T>; List<int> and List<string> stay unchanged and differ.
                    if (lhsNamedType.OriginalDefinition?.Equals(lhsNamedType, SymbolEqualityComparer.Default) == false
                        && rhsNamedType.OriginalDefinition?.Equals(rhsNamedType, SymbolEqualityComparer.Default) == true)
                    {
                        lhs = lhsNamedType.OriginalDefinition;
                    }
                    else if (rhsNamedType.OriginalDefinition?.Equals(rhsNamedType, SymbolEqualityComparer.Default) == false
                            && lhsNamedType.OriginalDefinition?.Equals(lhsNamedType, SymbolEqualityComparer.Default) == true)
                    {
                        rhs = rhsNamedType.OriginalDefinition;
                    }                   
                }
            }
            
            return lhs?.Equals(rhs, SymbolEqualityComparer.Default) ?? false;
        }

        public static bool IsKindEqual(this ISymbol symbol, params SymbolKind[] symbolKinds)
        {
            if (symbol == null)
                return false;
            for(int i = 0; i < symbolKinds.Length; i++)
            {
                if (symbol.Kind == symbolKinds[i])
                    return true;
            }

            return false;
        }
        
        public static void BreakDebugger(this ISymbol symbol, Func<ISymbol, bool> predicate)
        {
            // The predicate runs on every call, even when no debugger is attached.
            if (predicate(symbol))
            {
                if(Debugger.IsAttached)
                    Debugger.Break();
            }
        }
    }
}
