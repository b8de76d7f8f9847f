/*
 * Finds places where a value-type expression is implicitly boxed because it flows into a
 * reference-typed target, either the left side of an assignment or a parameter of a call or
 * constructor. Both public enumeration overloads forward to one private iterator, which pairs each
 * argument with its parameter and expands a params array to its element type. Targets that are
 * IEnumerable-implementing collections other than string are skipped. Each reported item pairs the
 * argument expression with its value type.
 */
using System.Collections;
using System.Collections.Immutable;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Core.Utils;

internal static class BoxingUtils
{
    public static bool IsOptimizableBoxingPerformedOnAssignment(
        AssignmentExpressionSyntax assignment,
        ITypeSymbol? leftTypeSymbol,
        ITypeSymbol? rightTypeSymbol,
        SemanticModelAdapter model)
    {
        // Both types must be known: a null symbol makes the pattern fail and returns false. For
        // example, object o = 5 passes with a reference left side and a value right side.
        if (leftTypeSymbol?.IsReferenceType is not true || rightTypeSymbol?.IsValueType is not true)
            return false;

        // An indexer write into such a collection, as in list[0] = 5 where the list's type
        // implements IEnumerable, is not reported.
        if (assignment.Left is ElementAccessExpressionSyntax leftSyntax
            && IsCollectionWithNecessaryBoxing(model.GetTypeSymbol(leftSyntax.Expression)))
        {
            return false;
        }

        return true;
    }

    public static IEnumerable<(ExpressionSyntax, ITypeSymbol)>
        EnumerateArgumentsWhereOptimizableBoxingIsPerformed(
            InvocationExpressionSyntax node,
            IMethodSymbol? methodSymbol,
            SemanticModelAdapter model)
    {
        return EnumerateArgumentsWhereOptimizableBoxingIsPerformed(
            node as ExpressionSyntax,
            methodSymbol,
            model);
    }

    public static IEnumerable<(ExpressionSyntax, ITypeSymbol)>
        EnumerateArgumentsWhereOptimizableBoxingIsPerformed(
            BaseObjectCreationExpressionSyntax node,
            IMethodSymbol? methodSymbol,
            SemanticModelAdapter model)
    {
        return EnumerateArgumentsWhereOptimizableBoxingIsPerformed(
            node as ExpressionSyntax,
            methodSymbol,
            model);
    }

    private static IEnumerable<(ExpressionSyntax, ITypeSymbol)>
        EnumerateArgumentsWhereOptimizableBoxingIsPerformed(
            ExpressionSyntax node,
            IMethodSymbol? methodSymbol,
            SemanticModelAdapter model)
    {
        if (methodSymbol is null)
            yield break;

        // Instance methods of such collections are skipped unless the method is named Equals.
        // Static methods are always examined.
        if (methodSymbol.Name != "Equals"
            && !methodSymbol.IsStatic
            && IsCollectionWithNecessaryBoxing(methodSymbol.ContainingType))
        {
            yield break;
        }

        List<ExpressionSyntax> arguments = SyntaxNodeUtils.GetArgumentExpressions(node, model, false);

        if (arguments.Count == 0)
            yield break;

        ImmutableArray<IParameterSymbol> parameters = methodSymbol.Parameters;

        if (parameters.Length == 0)
            yield break;

        for (int i = 0; i < arguments.Count; i++)
        {
            ExpressionSyntax argument = arguments[i];

            // Arguments past the parameter count reuse the last parameter. For M(object a, params
            // object[] rest) called as M(1, 2, 3), i=0 maps to a, and i=1 and i=2 map to rest.
            IParameterSymbol parameter = i < parameters.Length
                ? parameters[i]
                : parameters.Last();

            // An extra argument at index parameters.Length ends the loop unless the last parameter
            // is params, so the reuse above only applies to params.
            if (i == parameters.Length && !parameter.IsParams)
                break;

            ITypeSymbol? parameterType;

            // A params parameter whose type is not an array keeps its declared type.
            if (parameter.IsParams && parameter.Type is IArrayTypeSymbol arrayTypeSymbol)
                parameterType = arrayTypeSymbol.ElementType;
            else
                parameterType = parameter.Type;

            ITypeSymbol? argumentType = model.GetTypeSymbol(argument);

            if (parameterType?.IsReferenceType is true && argumentType?.IsValueType is true)
                yield return (argument, argumentType);
        }
    }

    /// <summary>
    /// String is excluded even though it implements IEnumerable.
    /// </summary>
    private static bool IsCollectionWithNecessaryBoxing(ITypeSymbol? type)
    {
        return type is not null
            && !TypeUtils.AreTypesEqual(type, typeof(string))
            && IsImplementationOfIEnumerable(type);
    }

    /// <summary>
    /// AllInterfaces includes inherited interfaces. Because IEnumerable&lt;T&gt; extends the
    /// non-generic IEnumerable, generic collections match as well.
    /// </summary>
    private static bool IsImplementationOfIEnumerable(ITypeSymbol symbol)
    {
        var ienumerableType = typeof(IEnumerable);

        return symbol.AllInterfaces
            .Any(@interface => TypeUtils.AreTypesEqual(@interface, ienumerableType));
    }
}
