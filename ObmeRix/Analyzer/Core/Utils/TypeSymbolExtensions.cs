/*
 * Helpers that classify Roslyn type symbols and compare them by name, inheritance, assignability
 * and conversion operators. FullName builds the dotted name string that IsBaseType, IsStandartType
 * and EqualsDirty compare against reflection full names. The IsSubclassOf overloads walk the types
 * that a SemanticModelAdapter yields for a symbol. They match by symbol equality, by
 * containing-symbol string plus simple name through CheckTypeSymbol, or recursively through array
 * element types, generic type arguments, enum underlying types and type parameter constraints.
 * Conversion operator lookup gathers op_Implicit and op_Explicit methods from the BaseType chain
 * through GetAllMethods and filters them with IsSubclassOf.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class TypeSymbolExtensions
    {
        /// <summary>
        /// True only for a type that TypeUtils.IsNullable accepts and whose type argument passes
        /// IsBaseType, e.g. int? or a nullable enum; a non-named type or one with no arguments
        /// gives false.
        /// </summary>
        public static bool IsNullableConstructedWithBaseType(this ITypeSymbol typeSymbol)
        {
            if (!TypeUtils.IsNullable(typeSymbol))
                return false;

            var typeArgument = ((typeSymbol) as INamedTypeSymbol)?.TypeArguments.SingleOrDefault();
            if (typeArgument == null)
                return false;

            return typeArgument.IsBaseType();
        }

        public static bool IsBaseType(this ITypeSymbol typeSymbol)
        {
            // Enums always count; otherwise FullName must equal the reflection full name of one of
            // the listed bool, char or numeric types, so string, object and IntPtr do not count.
            var symbolTypeFullName = typeSymbol.FullName();
            return typeSymbol.TypeKind == TypeKind.Enum
                    || symbolTypeFullName == typeof(bool).FullName
                    || symbolTypeFullName == typeof(byte).FullName
                    || symbolTypeFullName == typeof(char).FullName
                    || symbolTypeFullName == typeof(decimal).FullName
                    || symbolTypeFullName == typeof(double).FullName
                    || symbolTypeFullName == typeof(float).FullName
                    || symbolTypeFullName == typeof(int).FullName
                    || symbolTypeFullName == typeof(long).FullName
                    || symbolTypeFullName == typeof(sbyte).FullName
                    || symbolTypeFullName == typeof(short).FullName
                    || symbolTypeFullName == typeof(uint).FullName
                    || symbolTypeFullName == typeof(ulong).FullName
                    || symbolTypeFullName == typeof(ushort).FullName;
        }

        /// <summary>
        /// Widens IsBaseType with string, Guid, DateTime and TimeSpan, again matched by FullName.
        /// </summary>
        public static bool IsStandartType(this ITypeSymbol typeSymbol)
        {
            if (typeSymbol.IsBaseType())
                return true;

            var symbolTypeFullName = typeSymbol.FullName();
            return symbolTypeFullName == typeof(string).FullName
                    || symbolTypeFullName == typeof(Guid).FullName
                    || symbolTypeFullName == typeof(DateTime).FullName
                    || symbolTypeFullName == typeof(TimeSpan).FullName;
        }

        /// <summary>
        /// For a non-generic type, the result is the containing symbol's cached string, a dot and
        /// the simple name. Arrays, Nullable, generic types, dynamic and a missing containing
        /// symbol are handled as special cases below.
        /// </summary>
        public static string FullName(this ITypeSymbol typeSymbol)
        {
            if (typeSymbol.Kind == SymbolKind.DynamicType)
                return typeSymbol.Name;

            string tail = string.Empty;
            // Nested arrays are peeled down to the innermost element type, adding one "[]" per
            // level, so int[][] is named from int with the tail "[][]".
            if (typeSymbol is IArrayTypeSymbol arrayTypeSymbol)
            {
                var strBuilder = new StringBuilder();
                while (arrayTypeSymbol != null)
                {
                    typeSymbol = arrayTypeSymbol.ElementType;
                    strBuilder.Append("[]");
                    arrayTypeSymbol = arrayTypeSymbol.ElementType as IArrayTypeSymbol;
                }
                tail = strBuilder.ToString();
            }

            var typeNameSymbol = typeSymbol as INamedTypeSymbol;

            if (typeNameSymbol != null)
            {
                // A type named Nullable with an argument is written as FullName of that argument
                // plus "?" and the array tail, so int?[] becomes FullName(int) + "?[]".
                if (typeSymbol.Name == "Nullable")
                {
                    if (typeNameSymbol.TypeArguments.Length >= 1)
                    {
                        return string.Format("{0}?", FullName(typeNameSymbol.TypeArguments[0])) + tail;
                    }
                }
                if (typeNameSymbol.IsGenericType)
                {
                    // Generic types skip the namespace assembly below, and the cached symbol
                    // string is returned with the array tail.
                    return typeNameSymbol.GetCachedSymbolString() + tail;
                }
            }

            string typeName = typeSymbol.Name;
            string containingSymbol;
            // A type with no containing symbol is named System.Object, keeping any array tail.
            if (typeSymbol.ContainingSymbol == null)
            {
                containingSymbol = "System";
                typeName         = "Object";
            }
            else
            {
                containingSymbol = typeSymbol.ContainingSymbol.GetCachedSymbolString();
                // Types in the global namespace get no prefix, so the result is just the name plus
                // the tail.
                if (containingSymbol == "<global namespace>")
                {
                    containingSymbol = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(containingSymbol))
            {
                return string.Format("{0}.{1}", containingSymbol, typeName + tail);
            }

            return typeName + tail;
        }

        /// <summary>
        /// Matches only by the Type's Namespace and simple Name, through the name-based overload
        /// with exact string comparison.
        /// </summary>
        public static bool IsSubclassOf(this ITypeSymbol typeSymbol, SemanticModelAdapter model, Type type)
        {
            return IsSubclassOf(typeSymbol, model, type.Namespace, type.Name);
        }

        public static bool IsSubclassOf(this ITypeSymbol typeSymbol, SemanticModelAdapter model, string namespaceName, string className)
        {
            return IsSubclassOf(typeSymbol, model, namespaceName, className, (val1, val2) => val1.Equals(val2));
        }

        /// <summary>
        /// Reports whether typeSymbol can stand for typeOtherSymbol: the same symbol, any type
        /// against dynamic or System.Object, a base type reached through model, or a structural
        /// match on arrays, generic arguments, enum underlying types or constraints.
        /// ignoreTypeArguments accepts a generic with a matching name and argument count.
        /// </summary>
        public static bool IsSubclassOf(this ITypeSymbol typeSymbol, SemanticModelAdapter model, ITypeSymbol typeOtherSymbol, bool ignoreTypeArguments = false)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack, because
            // this method recurses through element types, type arguments and constraints.
            RuntimeHelpers.EnsureSufficientExecutionStack();

            if (typeSymbol == null || typeOtherSymbol == null)
                return false;

            if (typeSymbol.EqualsSymbol(typeOtherSymbol))
                return true;

            if (typeOtherSymbol.FullName() == "dynamic")
                return true;

            if (typeOtherSymbol.FullName() == typeof(object).FullName)
                return true;
            
            Func<string, string, bool> comparer = (val1, val2) => val1.Equals(val2);
            foreach (var item in model.GetBaseTypesAndSelf(typeSymbol))
            {
                var itemSymbol = item as IArrayTypeSymbol;
                var otherSymbol = typeOtherSymbol as IArrayTypeSymbol;
                // Two arrays match when both their base types and their element types match, e.g.
                // string[] against object[] succeeds because string matches object; a mismatch
                // moves on to the next type.
                if (itemSymbol != null && otherSymbol != null)
                {
                    if (IsSubclassOf(itemSymbol.BaseType, model, otherSymbol.BaseType) &&
                        IsSubclassOf(itemSymbol.ElementType, model, otherSymbol.ElementType))
                        return true;
                    continue;
                }

                if (itemSymbol == null && otherSymbol == null)
                {
                    var itemNamedTypeSymbol = item as INamedTypeSymbol;
                    var otherNamedTypeSymbol = typeOtherSymbol as INamedTypeSymbol;
                    if (itemNamedTypeSymbol != null && itemNamedTypeSymbol.IsGenericType
                        && otherNamedTypeSymbol != null && otherNamedTypeSymbol.IsGenericType)
                    {
                        var genericFlag = false;
                        // genericFlag becomes true only when this type's containing-symbol string
                        // and simple name both equal the target's; the argument count is checked
                        // separately next.
                        CheckTypeSymbol(item, otherNamedTypeSymbol.ContainingSymbol?.GetCachedSymbolString() ?? string.Empty, otherNamedTypeSymbol.Name, comparer, ref genericFlag);
                        if (!genericFlag)
                            continue;

                        if (itemNamedTypeSymbol.TypeArguments.Length != otherNamedTypeSymbol.TypeArguments.Length)
                            continue;

                        if (ignoreTypeArguments)
                            return true;

                        for (int i = 0; i < itemNamedTypeSymbol.TypeArguments.Length; i++)
                        {
                            // An argument that is the checked type itself must equal the target's
                            // argument exactly; any other argument is checked recursively, so
                            // IEnumerable<string> matches IEnumerable<object>.
                            if (itemNamedTypeSymbol.TypeArguments[i].EqualsSymbol(typeSymbol))
                            {
                                if (!itemNamedTypeSymbol.TypeArguments[i].EqualsSymbol(otherNamedTypeSymbol.TypeArguments[i]))
                                {
                                    genericFlag = false;
                                    break;
                                }

                                continue;
                            }

                            if (!IsSubclassOf(itemNamedTypeSymbol.TypeArguments[i], model, otherNamedTypeSymbol.TypeArguments[i]))
                            {
                                genericFlag = false;
                                break;
                            }
                        }

                        if (!genericFlag)
                            continue;

                        return true;
                    }

                    // An enum target is replaced by its underlying type for the rest of the
                    // method, including later loop iterations and the final name check.
                    if (otherNamedTypeSymbol != null && otherNamedTypeSymbol.TypeKind == TypeKind.Enum)
                        typeOtherSymbol = otherNamedTypeSymbol.EnumUnderlyingType;

                    var typeParameterSymbol = typeOtherSymbol as ITypeParameterSymbol;
                    if (typeParameterSymbol != null)
                    {
                        // A type-parameter target matches when the current type matches any of its
                        // constraints; an unconstrained type parameter never matches here.
                        if(typeParameterSymbol.ConstraintTypes.Length > 0 && typeParameterSymbol.ConstraintTypes.Any(ct => IsSubclassOf(item, model, ct)))
                            return true;
                    }
                }
            }

            // Constructed generic targets were already decided by their type arguments above.
            if (!ignoreTypeArguments && !(typeSymbol is ITypeParameterSymbol)
                && typeOtherSymbol is INamedTypeSymbol otherGenericSymbol && otherGenericSymbol.IsGenericType
                && !otherGenericSymbol.IsUnboundGenericType && !otherGenericSymbol.TypeArguments.Any(t => t is ITypeParameterSymbol))
                return false;

            // Falls back to comparing the target's containing-symbol string and simple name with
            // typeSymbol's types, enum underlying type and constraints.
            return IsSubclassOf(typeSymbol, model, typeOtherSymbol.ContainingSymbol?.GetCachedSymbolString() ?? string.Empty, typeOtherSymbol.Name, comparer);
        }

        public static bool IsSubclassOf(this ITypeSymbol typeSymbol, SemanticModelAdapter model, string namespaceName, string className, Func<string, string, bool> compareClassNameFunc)
        {
            if (typeSymbol == null)
                return false;

            // System.Object as the target always matches, before any walk.
            if (namespaceName == typeof(object).Namespace && className == typeof(object).Name)
                return true;

            bool isSubclass = false;
            // The walk stops at the first type that fully matches, which leaves isSubclass true.
            foreach (var item in model.GetBaseTypesAndSelf(typeSymbol))
            {
                if (CheckTypeSymbol(item, namespaceName, className, compareClassNameFunc, ref isSubclass))
                    break;
            }

            if (isSubclass)
                return true;

            if (typeSymbol is INamedTypeSymbol namedTypeSymbol && namedTypeSymbol.TypeKind == TypeKind.Enum)
                return IsSubclassOf(namedTypeSymbol.EnumUnderlyingType, model, namespaceName, className, compareClassNameFunc);

            if (typeSymbol is ITypeParameterSymbol parameterTypeSymbol)
            {
                if (parameterTypeSymbol.ConstraintTypes.Length > 0)
                    return parameterTypeSymbol.ConstraintTypes.Any(ct => IsSubclassOf(ct, model, namespaceName, className, compareClassNameFunc));
            }
            return false;
        }

        /// <summary>
        /// Compares one type's containing-symbol string and Name with the requested ones; a null
        /// namespaceName or className matches anything. The ref flag always ends equal to the
        /// return value, so "System" and "String" match System.String but not a String type
        /// declared elsewhere.
        /// </summary>
        static bool CheckTypeSymbol(ITypeSymbol typeSymbol, string namespaceName, string className, Func<string, string, bool> compareClassNameFunc, ref bool isSubclass)
        {
            if (namespaceName == null)
            {
                isSubclass = true;
            }
            else
            { 
                // A type without a containing symbol never matches a non-null namespace.
                isSubclass = namespaceName.Equals(typeSymbol.ContainingSymbol?.GetCachedSymbolString()) ? true : false;
            }

            if (className == null)
            {
                if (isSubclass)
                    return true;
            }
            else if (compareClassNameFunc(typeSymbol.Name, className))
            {
                if (isSubclass)
                    return true;
            }
            else
            {
                isSubclass = false;
            }

            return false;
        }

        /// <summary>
        /// Lists overridden methods from the nearest base override to the furthest, excluding the
        /// method itself; a null method or a method that overrides nothing gives an empty list.
        /// </summary>
        public static IEnumerable<IMethodSymbol> GetOverridenMethods(this IMethodSymbol method)
        {
            var result = new List<IMethodSymbol>();

            if (method != null)
            {
                for (var parentMethod = method.OverriddenMethod; parentMethod != null; parentMethod = parentMethod.OverriddenMethod)
                {
                    result.Add(parentMethod);
                }
            }

            return result;
        }

        public static bool IsConversionOperatorOf(this ITypeSymbol typeSymbol, SemanticModelAdapter model, ITypeSymbol typeOtherSymbol, ConversionOperatorOfOptions options = ConversionOperatorOfOptions.All)
        {
            return typeSymbol.FindConversionOperatorDefinition(model, typeOtherSymbol, options) != null;
        }

        /// <summary>
        /// Looks for an op_Implicit or op_Explicit on either type or its BaseType chain whose
        /// return type equals typeConvertTo and whose parameter type matches typeConvertFrom in
        /// either direction. Operators gathered from typeConvertFrom are tried first, and null
        /// means no match.
        /// </summary>
        public static IMethodSymbol FindConversionOperatorDefinition(this ITypeSymbol typeConvertFrom, SemanticModelAdapter model, ITypeSymbol typeConvertTo, ConversionOperatorOfOptions options = ConversionOperatorOfOptions.All)
        {
            var operatorDefinitions = typeConvertFrom.GetConversionOperatorsDefinitions(ConversionOperatorOfOptions.All)
                .Concat(typeConvertTo.GetConversionOperatorsDefinitions(ConversionOperatorOfOptions.All));

            foreach (var operatorDefinition in operatorDefinitions)
            {
                if (operatorDefinition.ReturnType.EqualsSymbol(typeConvertTo) &&
                   (typeConvertFrom.IsSubclassOf(model, operatorDefinition.Parameters.First().Type) ||
                    operatorDefinition.Parameters.First().Type.IsSubclassOf(model, typeConvertFrom)))
                {
                    return operatorDefinition;
                }
            }

            return null;
        }

        /// <summary>
        /// Filters the type's methods, including those of its base types, by the metadata names of
        /// conversion operators. All sets both flag bits, and the filter runs lazily when
        /// enumerated.
        /// </summary>
        public static IEnumerable<IMethodSymbol> GetConversionOperatorsDefinitions(this ITypeSymbol typeConvertFrom, ConversionOperatorOfOptions options = ConversionOperatorOfOptions.All)
        {
            var methods = typeConvertFrom.GetAllMethods();
            return methods.Where(m =>
            {
                if ((options & ConversionOperatorOfOptions.Explicit) == ConversionOperatorOfOptions.Explicit
                    && m.Name == "op_Explicit")
                {
                    return true;
                }

                if ((options & ConversionOperatorOfOptions.Implicit) == ConversionOperatorOfOptions.Implicit
                    && m.Name == "op_Implicit")
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Walks the BaseType chain upward, so a type's own methods come first; a method is left
        /// out when EqualMethodSymbol pairs it with one already collected. Implemented interfaces
        /// are not visited, since they are not in that chain.
        /// </summary>
        public static ImmutableArray<IMethodSymbol> GetAllMethods(this ITypeSymbol typeSymbol)
        {
            var builder = ImmutableArray.CreateBuilder<IMethodSymbol>();

            while (typeSymbol != null)
            {
                builder.AddRange(typeSymbol.GetMembers().OfType<IMethodSymbol>().Where(mMS => !builder.Any(bm => bm.EqualMethodSymbol(mMS))));

                typeSymbol = typeSymbol.BaseType;
            }

            return builder.ToImmutableArray();
        }

        /// <summary>
        /// Same walk as GetAllMethods but without dropping duplicates, so an overridden member
        /// appears once per declaring type.
        /// </summary>
        public static ImmutableArray<ISymbol> GetAllMembers(this ITypeSymbol typeSymbol)
        {
            var builder = ImmutableArray.CreateBuilder<ISymbol>();

            while (typeSymbol != null)
            {
                builder.AddRange(typeSymbol.GetMembers());

                typeSymbol = typeSymbol.BaseType;
            }

            return builder.ToImmutableArray();
        }
        
        /// <summary>
        /// Lazily yields base types, starting with the direct base and excluding typeSymbol itself.
        /// </summary>
        public static IEnumerable<ITypeSymbol> GetAllBaseType(this ITypeSymbol typeSymbol)
        {
            typeSymbol = typeSymbol.BaseType;
            while (typeSymbol != null)
            {
                yield return typeSymbol;

                typeSymbol = typeSymbol.BaseType;
            }
        }

        /// <summary>
        /// Yields typeSymbol first and then each base type, stopping after the type whose BaseType
        /// is null.
        /// </summary>
        public static IEnumerable<ITypeSymbol> GetAllBaseTypesAndSelf(this ITypeSymbol typeSymbol)
        {
            ITypeSymbol baseType;
            do
            {
                yield return typeSymbol;

                baseType = typeSymbol.BaseType;
                typeSymbol = typeSymbol.BaseType;
            }
            while (baseType != null);
        }

        /// <summary>
        /// Matches a method against a text pattern. A "*" for returnType or fullName accepts
        /// anything. Otherwise, keyword aliases such as "int" are mapped to full names and compared
        /// exactly with the return type's FullName. fullName is compared with the receiver type's
        /// FullName, a dot and the method name.
        /// </summary>
        public static bool EqualsDirty(this IMethodSymbol method, string returnType, string fullName, params string[] args)
        {
            var typeAssociations = _typeAssociations;

            if (method == null)
                return false;

            // Проверяем возвращаемое значение
            if (!returnType.Equals("*", StringComparison.InvariantCulture))
            {
                if (typeAssociations.ContainsKey(returnType))
                    returnType = typeAssociations[returnType];

                // Если нужно проверить возвращаемый тип и типы не совпали - возвращаем false
                if (!method.ReturnType.FullName().Equals(returnType, StringComparison.InvariantCulture))
                    return false;
            }

            // Проверяем полное имя метода
            if (!fullName.Equals("*", StringComparison.InvariantCulture))
            {
                if (!(method.ReceiverType?.FullName() + "." + method.Name).Equals(fullName, StringComparison.InvariantCulture))
                    return false;
            }

            // Принимаем список параметров
            var parameters = method.Parameters;
            // The pattern may not name more parameters than the method has, but "*" entries are
            // not counted, so ("int a", "*") still fits a method with one parameter.
            if (args.Count(x => !x.Equals("*", StringComparison.InvariantCulture)) > parameters.Length)
                return false;

            // Проверяем параметры метода
            for (int i = 0; i < args.Length && i < parameters.Length; i++)
            {
                // Entries are checked position by position: "*" ends the check and "?" skips one
                // parameter. Parameters after the last entry go unchecked, so ("int a") matches
                // M(int a, string b).
                var parameter = args[i];

                // Останавливаемся, если встретили символ "*"
                if (parameter.Equals("*", StringComparison.InvariantCultureIgnoreCase))
                    break;

                // Пропускаем если встретили "?"
                if (parameter.Equals("?", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                // Принимаем параметр по индексу
                var item = parameters[i];

                // Если параметр оказался пустым, или не разбирается, явно это не то
                if (item == null || item.Type == null || item.Name == null)
                    return false;

                // Разделяем искомый параметр для проверки
                var itemParam = parameter.Split(' ');
                // An entry must have the form "type name" split on a space, and an entry without a
                // space makes this indexer throw. The type may be a keyword alias, and both parts
                // are compared exactly.
                var type      = itemParam[0];
                var name      = itemParam[1];

                // Если тип в ассоциациях - применяем
                if (typeAssociations.ContainsKey(type))
                    type = typeAssociations[type];

                // Если тип или имя аргумента не совпал с искомым - возвращаем false
                if (!item.Type.FullName().Equals(type, StringComparison.InvariantCulture) ||
                    !item.Name.Equals(name, StringComparison.InvariantCulture))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Maps C# keyword aliases to reflection full names, e.g. "int" to System.Int32, so
        /// EqualsDirty patterns can be written with keywords.
        /// </summary>
        static readonly Dictionary<string, string> _typeAssociations = new Dictionary<string, string>
        {
            {"void",    typeof(void)   .FullName},
            {"object",  typeof(object) .FullName },
            {"bool",    typeof(bool)   .FullName },
            {"byte",    typeof(byte)   .FullName },
            {"sbyte",   typeof(sbyte)  .FullName },
            {"short",   typeof(short)  .FullName },
            {"int",     typeof(int)    .FullName },
            {"long",    typeof(long)   .FullName },
            {"ushort",  typeof(ushort) .FullName },
            {"uint",    typeof(uint)   .FullName },
            {"ulong",   typeof(ulong)  .FullName },
            {"decimal", typeof(decimal).FullName },
            {"float",   typeof(float)  .FullName },
            {"double",  typeof(double) .FullName },
            {"char",    typeof(char)   .FullName },
            {"string",  typeof(string) .FullName },
        };

        /// <summary>
        /// All is 3, the union of Implicit (1) and Explicit (2), so both bit tests in
        /// GetConversionOperatorsDefinitions succeed for it.
        /// </summary>
        [Flags]
        public enum ConversionOperatorOfOptions
        {
            All      = 3,
            Implicit = 1,
            Explicit = 2
        }
    }
}
