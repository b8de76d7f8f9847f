using System;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Makes the variables and values of the kinds the evaluator tracks: each kind of value
    /// (integer, boolean, string, reference, dummy) goes with its own kind of variable.
    /// </summary>
    public static class VirtualValuesFactory
    {
        /// <summary>
        /// A variable of the kind that holds the value, for the node (and its owner, for a member).
        /// </summary>
        public static T CreateVirtualVariable<T, F>(F value, SyntaxNode node, ExpressionSyntax owner = null)
            where T : class, IVirtualVariable
            where F : class, IVirtualValue
        {
            IVirtualVariable variable = value switch
            {
                IntegerVirtualValue integerValue => new IntegerVariable(node, owner, integerValue),
                BooleanVirtualValue booleanValue => new BooleanVariable(node, owner, booleanValue),
                StringVirtualValue stringValue => new StringVariable(node, owner, stringValue),
                ReferenceVirtualValue referenceValue => new ReferenceVariable(node, owner, referenceValue),
                DummyVirtualValue dummyValue => new DummyVariable(node, owner, dummyValue),
                _ => throw new ArgumentException("Unknown kind of virtual value: " + value?.GetType().Name)
            };
            return (T)variable;
        }

        /// <summary>
        /// A variable for the same node and owner as the given one, holding another value.
        /// </summary>
        public static T CreateVirtualVariable<T, F>(IVirtualVariable variable, F value)
            where T : class, IVirtualVariable
            where F : class, IVirtualValue =>
            CreateVirtualVariable<T, F>(value, variable.GetNode(), variable.GetOwner());

        /// <summary>
        /// A value of the same kind as the given one that knows nothing yet (an integer keeps its
        /// type's range).
        /// </summary>
        public static T CreateDefaultVirtualValue<T>(IVirtualValue original) where T : class, IVirtualValue
        {
            IVirtualValue value = original switch
            {
                IntegerVirtualValue integerValue => integerValue.CopyAsDefault(),
                BooleanVirtualValue booleanValue => booleanValue.CopyAsDefault(),
                StringVirtualValue stringValue => stringValue.CopyAsDefault(),
                ReferenceVirtualValue referenceValue => referenceValue.CopyAsDefault(),
                _ => new DummyVirtualValue()
            };
            return value as T;
        }

        /// <summary>
        /// A value that knows nothing yet, of the kind the expression's type takes (boolean,
        /// integer, string, reference, in that order); a dummy value for any other type.
        /// </summary>
        public static T CreateDefaultVirtualValue<T>(ExpressionSyntax expression, SemanticModelAdapter model) where T : class, IVirtualValue
        {
            var type = model.GetTypeSymbol(expression);
            var specialType = type.GetSpecialType();
            IVirtualValue value;
            if (specialType is SpecialType.System_Boolean)
                value = new BooleanVirtualValue();
            else if (specialType.IsIntegerType())
                value = new IntegerVirtualValue(specialType);
            else if (specialType is SpecialType.System_String)
                value = new StringVirtualValue();
            else if (type.IsReferenceTypeOrNullable())
                value = new ReferenceVirtualValue();
            else
                value = new DummyVirtualValue();
            return value as T ?? new DummyVirtualValue() as T;
        }
    }
}
