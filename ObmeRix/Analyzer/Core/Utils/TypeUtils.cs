/*
 * Static helpers that answer questions about Roslyn symbols and syntax: integral ranges,
 * underlying special types, nullable and extension-member checks, type relationships, and
 * conversion of boxed constants to BigInteger, double or decimal. The trivial-property check is
 * the most involved. Both public IsTrivialProperty overloads go through
 * IsTrivialProperty_internal, which inspects the accessor bodies and, for read-only shapes, hands
 * the returned expression to IsTrivialReturnExpr. Its three-valued result means true (trivial),
 * false (not trivial) or null (cannot tell). Symbol and constant lookups all go through the
 * SemanticModelAdapter passed in, and the only shared state is the static range table and the
 * member-name array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    /// <summary>
    /// Provide information about type symbols simple and complex types and it characteristics 
    /// </summary>
    public static partial class TypeUtils
    {
        /// <summary>
        /// Inclusive range of each integral special type as BigInteger, so one comparison works for
        /// signed, unsigned and 64-bit ranges without overflow. Char is included with its 0 to
        /// 65535 range.
        /// </summary>
        private static readonly Dictionary<SpecialType, Tuple<BigInteger, BigInteger>> _minMaxValuesCache = new Dictionary<SpecialType, Tuple<BigInteger, BigInteger>>()
        {
            { SpecialType.System_UInt16, new Tuple<BigInteger, BigInteger>(ushort.MinValue, ushort.MaxValue) },
            { SpecialType.System_SByte, new Tuple<BigInteger, BigInteger>(sbyte.MinValue, sbyte.MaxValue) },
            { SpecialType.System_Byte, new Tuple<BigInteger, BigInteger>(byte.MinValue, byte.MaxValue) },
            { SpecialType.System_Int16, new Tuple<BigInteger, BigInteger>(short.MinValue, short.MaxValue) },
            { SpecialType.System_Char, new Tuple<BigInteger, BigInteger>(char.MinValue, char.MaxValue) },
            { SpecialType.System_Int32, new Tuple<BigInteger, BigInteger>(int.MinValue, int.MaxValue) },
            { SpecialType.System_UInt32, new Tuple<BigInteger, BigInteger>(uint.MinValue, uint.MaxValue) },
            { SpecialType.System_Int64, new Tuple<BigInteger, BigInteger>(long.MinValue, long.MaxValue) },
            { SpecialType.System_UInt64, new Tuple<BigInteger, BigInteger>(ulong.MinValue, ulong.MaxValue) },
        };

        /// <summary>
        /// Fallback range for any special type missing from the table, floating and non-numeric
        /// types included, which all get the Int64 range.
        /// </summary>
        private static readonly Tuple<BigInteger, BigInteger> _defaultTypeMinMaxValues = new Tuple<BigInteger, BigInteger>(long.MinValue, long.MaxValue);

        /// <summary>
        /// Member names that IsNullableMember tries in turn against a receiver whose type is named
        /// Nullable. The array is public and writable, so the set of names checked can change at
        /// runtime.
        /// </summary>
        public static string[] NullableMembers = new string[]
        {
            "HasValue", "GetValueOrDefault", "Equals", "GetHashCode", "ToString"
        };

        /// <summary>
        /// Provides minimum and maximum values 
        /// </summary>
        /// <param name="type">Minimum and maximum values of this type</param>
        /// <param name="minValue">Minimum value </param>
        /// <param name="maxValue">Maximum value</param>
        public static void GetMinAndMaxValues(this SpecialType type, out BigInteger minValue, out BigInteger maxValue)
        {
            // Found types take their own pair, e.g. System_Int32 gives -2147483648 and 2147483647.
            // Anything else, such as System_Double, falls to the Int64 pair.
            if (_minMaxValuesCache.TryGetValue(type, out var minMaxValues))
            {
                minValue = minMaxValues.Item1;
                maxValue = minMaxValues.Item2;
            }
            else
            {
                minValue = _defaultTypeMinMaxValues.Item1;
                maxValue = _defaultTypeMinMaxValues.Item2;
            }
        }

        /// <summary>
        /// Tuple-returning wrapper over the out-parameter overload, with the same table lookup and
        /// fallback.
        /// </summary>
        public static (BigInteger minValue, BigInteger maxValue) GetMinAndMaxValues(SpecialType type)
        {
            GetMinAndMaxValues(type, out var minValue, out var maxValue);
            return (minValue, maxValue);
        }

        /// <summary>
        /// Returns type symbol from symbol. Type symbol is type that is defined by symbol <br/>
        /// Type can be defined by symbols: ITypeSymbol, ILocalSymbol, IParameterSymbol, IFieldSymbol, IPropertySymbol
        /// </summary>
        /// <param name="symbol">Symbol for type retrieve</param>
        /// <returns>Type symbol or null if symbol doesn't define some type</returns>
        public static ITypeSymbol GetTypeSymbol(this ISymbol symbol)
        {
            // A type symbol is returned as itself. Otherwise local, parameter, field and property
            // symbols are tried in that order, and any other symbol kind, such as a method or
            // event, yields null.
            return symbol is ITypeSymbol typeSymbol ? typeSymbol
                    : (symbol as ILocalSymbol)?.Type ?? (symbol as IParameterSymbol)?.Type
                    ?? (symbol as IFieldSymbol)?.Type ?? (symbol as IPropertySymbol)?.Type;
        }

        /// <summary>
        /// Returns type of IType symbol that define type from TypeSymbol
        /// </summary>
        /// <param name="typeSymbol">Type symbol</param>
        /// <returns>Special type of IType symbol</returns>
        public static SpecialType GetSpecialType(this ITypeSymbol typeSymbol)
        {
            // Null input maps to SpecialType.None rather than throwing, so callers can pass an
            // unresolved type straight through.
            if (typeSymbol == null)
            {
                return SpecialType.None;
            }

            // Matches by simple name only, then returns the first type argument's special type,
            // e.g. int? gives System_Int32. The argument is not unwrapped further, so the enum
            // step below is not applied to a nullable enum.
            if (typeSymbol.Name == "Nullable" && typeSymbol is INamedTypeSymbol namedType && namedType.TypeArguments.Any())
            {
                return namedType.TypeArguments.First().SpecialType;
            }

            // Enums report their underlying integral type, e.g. an enum declared as ': byte' gives
            // System_Byte, so range checks treat enum values as numbers.
            if (typeSymbol.TypeKind == TypeKind.Enum && typeSymbol is INamedTypeSymbol enumType && enumType.EnumUnderlyingType != null)
            {
                return enumType.EnumUnderlyingType.SpecialType;
            }

            return typeSymbol.SpecialType;
        }

        /// <summary>
        /// Check that type symbol is nullable
        /// </summary>
        /// <param name="typeSymbol">Type symbol</param>
        /// <returns>Type symbol is nullable</returns>
        public static bool IsNullable(this ITypeSymbol typeSymbol)
        {
            // Only named types can be constructed generics. Arrays, pointers and type parameters
            // return false here.
            if (!(typeSymbol is INamedTypeSymbol namedType))
            {
                return false;
            }
            if (namedType.Name == "Nullable" && namedType.TypeArguments.Any())
            {
                // The name and a type argument alone are not enough. The containing symbol must
                // also be named System, which is the namespace of System.Nullable<T>.
                return namedType.ContainingSymbol?.Name == "System";
            }
            return false;
        }

        /// <summary>
        /// Check that object has one of integer types
        /// </summary>
        /// <param name="value">Some value</param>
        /// <returns>Value has one of integer types</returns>
        public static bool HasIntegerType(this object value)
        {
            // Tests the runtime type of a boxed value. Char counts as integral here, while bool,
            // float, double, decimal and BigInteger do not.
            return value is sbyte || value is byte || value is short || value is ushort ||
                value is int || value is uint || value is long || value is ulong || value is char;
        }

        /// <summary>
        /// Check that type is integer type
        /// </summary>
        /// <param name="specialType">Special type or null</param>
        /// /// <returns>Type is one of integer types</returns>
        public static bool IsIntegerType(SpecialType? specialType)
        {
            // A null special type is not integral; otherwise the non-nullable overload decides.
            return specialType.HasValue && IsIntegerType(specialType.Value);
        }

        /// <summary>
        /// Check that type is integer type
        /// </summary>
        /// <param name="specialType">Special type</param>
        /// <returns>Type is one of integer types</returns>
        public static bool IsIntegerType(this SpecialType specialType)
        {
            // The same nine types as the range table, char included, so every type accepted here
            // has an entry in that table.
            return specialType == SpecialType.System_SByte ||
                specialType == SpecialType.System_Byte ||
                specialType == SpecialType.System_Int16 ||
                specialType == SpecialType.System_UInt16 ||
                specialType == SpecialType.System_Int32 ||
                specialType == SpecialType.System_UInt32 ||
                specialType == SpecialType.System_Int64 ||
                specialType == SpecialType.System_UInt64 ||
                specialType == SpecialType.System_Char;
        }

        /// <summary>
        /// Check is reference type (nullable incude)
        /// </summary>
        /// <param name="typeSymbol">Type symbol</param>
        /// <returns>Type symbol is reference type or nullable</returns>
        public static bool IsReferenceTypeOrNullable(this ITypeSymbol typeSymbol)
        {
            // Because && binds tighter than ||, the type-parameter test is a third alternative. A
            // type parameter counts unless it is known to be a value type, and a Nullable is
            // matched by name only.
            return typeSymbol != null &&
                (typeSymbol.IsReferenceType ||
                typeSymbol.Name == "Nullable" ||
                typeSymbol.Kind == SymbolKind.TypeParameter && !typeSymbol.IsValueType);
        }

        /// <summary>
        /// True only when the accessed member has exactly this name and the receiver expression's
        /// type is named Nullable, e.g. 'x.HasValue' where x is int?.
        /// </summary>
        public static bool IsNullableMember(this SemanticModelAdapter model, MemberAccessExpressionSyntax memberAccess, string propertyName)
        {
            if (memberAccess.Name.Identifier.Text == propertyName)
            {
                var nodeType = model.GetTypeSymbol(memberAccess.Expression);
                if (nodeType != null && nodeType.Name == "Nullable")
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsNullableMemberOrExtensionMethod(this SemanticModelAdapter model, MemberAccessExpressionSyntax memberAccess)
        {
            // The extension-method test runs first, so an extension call on a nullable receiver is
            // accepted without scanning the member names.
            if (IsExtesionMethod(model, memberAccess)) return true;
            if (IsNullableMember(model, memberAccess)) return true;
            return false;
        }

        public static bool IsNullableMember(this SemanticModelAdapter model, MemberAccessExpressionSyntax memberAccess)
        {
            // Tries each name in NullableMembers and stops at the first match.
            foreach (var nullable in NullableMembers)
                if (TypeUtils.IsNullableMember(model, memberAccess, nullable) == true)
                    return true;
            return false;
        }

        public static bool IsExtesionMethod(SemanticModelAdapter model, MemberAccessExpressionSyntax memberAccess)
        {
            // LINQ-style methods whose containing type is named Enumerable are excluded, so only
            // other extension methods return true.
            if (model.GetSymbol(memberAccess) is IMethodSymbol methodSymbol)
                if (methodSymbol.IsExtensionMethod && methodSymbol.ContainingType.Name != "Enumerable")
                    return true;
            return false;
        }

        public static bool IsReducedExtensionMethod(SemanticModelAdapter model, MemberAccessExpressionSyntax memberAccess)
        {
            // ReducedExtension is the form Roslyn gives an extension method called on a receiver,
            // as in 'list.Foo()', rather than the static form 'Ext.Foo(list)'. Enumerable methods
            // are excluded here as well.
            if (model.GetSymbol(memberAccess) is IMethodSymbol methodSymbol)
                if (methodSymbol.MethodKind == MethodKind.ReducedExtension && methodSymbol.ContainingType.Name != "Enumerable")
                    return true;
            return false;
        }

        public static bool IsVolatileField(ISymbol symbol)
        {
            return symbol is IFieldSymbol fieldSymbol && fieldSymbol.IsVolatile;
        }

        public static bool IsVolatileProperty(ISymbol symbol)
        {
            // Non-property symbols return false. For properties, the answer depends only on source
            // syntax, so metadata properties with no declarations also return false.
            if (!(symbol is IPropertySymbol propertySymbol))
            {
                return false;
            }

            foreach (var synRef in propertySymbol.DeclaringSyntaxReferences)
            {
                var node = synRef.GetSyntax();
                // Any declaration of the property that contains a lock statement anywhere inside
                // it, nested lambdas included, makes the result true.
                if (node != null && node.DescendantNodesAndSelf()
                    .Where(item => item.Kind() == SyntaxKind.LockStatement)
                    .Any())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check that property have only 'return' body
        /// </summary>
        /// <param name="model">Semantic model adapter</param>
        /// <param name="propertySymbol">Property symbol to check</param>
        /// <param name="checkOnlyRead">Check only read</param>
        /// <returns>Returns true if property is trivial, false if it is not trivial and null if error is occurred</returns>
        public static bool? IsTrivialProperty(this SemanticModelAdapter model, IPropertySymbol propertySymbol, bool checkOnlyRead = false)
        {
            // Same check with the extracted getter expression discarded.
            return IsTrivialProperty_internal(model, propertySymbol, out var _, checkOnlyRead);
        }

        /// <summary>
        /// Check that property have only 'return' body
        /// </summary>
        /// <param name="model">Semantic model adapter</param>
        /// <param name="propertySymbol">Property symbol to check</param>
        /// <param name="getValue">Get "get_value" if property is trivial</param>
        /// <param name="checkOnlyRead">Check only read</param>
        /// <returns>Returns true if property is trivial, false if it is not trivial and null if error is occurred</returns>
        public static bool? IsTrivialProperty(this SemanticModelAdapter model, IPropertySymbol propertySymbol, out SyntaxNode getValue, bool checkOnlyRead = false)
        {
            // When a getter expression was found, it is replaced by the first declaring syntax of
            // the symbol it names, e.g. returning field '_x' yields the declarator of '_x'. A
            // literal or an expression with no symbol is kept as it was.
            var result = IsTrivialProperty_internal(model, propertySymbol, out getValue, checkOnlyRead);
            if (getValue != null)
            {
                var getValueProp = model.GetSymbol(getValue)?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
                getValueProp ??= getValue;
                getValue = getValueProp;
            }

            return result;
        }

        private static bool? IsTrivialProperty_internal(SemanticModelAdapter model, IPropertySymbol propertySymbol, out SyntaxNode getValue, bool checkOnlyRead)
        {
            getValue = null;

            // Only the first declaring syntax is examined, so for a partial or metadata-only
            // property this may be null or one part of several.
            var propertySynt = propertySymbol?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();

            if (propertySymbol != null)
            {
                // positional record parameter -> 'record R(int X);'
                if (propertySynt != null && propertySynt.IsKind(SyntaxKind.Parameter) &&
                    propertySynt.Parent?.Parent?.IsKind(SyntaxKind.RecordDeclaration) == true)
                {
                    return true;
                }

                // Throws with a resource message when the symbol's kind is not Property.
                if (propertySymbol.Kind != SymbolKind.Property)
                {
                    throw new Exception(AnalyzerResources.ErrorMessageIsTrivialProperty);
                }
            }

            // Without a property declaration, as for metadata symbols, indexers or a null symbol,
            // the answer comes from annotations. Marked not-trivial gives false, and anything else
            // gives null (unknown).
            if (!(propertySynt is PropertyDeclarationSyntax property))
            {
                if (model.CheckPropertyAnnotation(propertySymbol, (CSharpPropertyAnnotation annotation) => annotation.IsNotTrivial))
                {
                    return false;
                }
                else
                {
                    return null;
                }
            }

            // While this stays true, a trivial shape returns true. Once any attribute on the
            // property passes IsValidForNode, the same shape returns null instead.
            var hasValidAttributes = true;

            if (property.GetAllAttributes().Any(attr => model.IsValidForNode(attr)))
            {
                hasValidAttributes = false;
            }
            else if (property.GetAllAttributes().Any(attr => model.IsValidForNode(attr) && attr.IsSubclassOf(model, "System.Runtime.InteropServices", "DispIdAttribute")))
            {
                return false;
            }

            // No accessor list means an expression-bodied property such as 'int X => _x;', whose
            // expression is judged directly as a getter result.
            var accessors = property.AccessorList?.Accessors;
            if (accessors == null)
            {
                getValue = property.ExpressionBody.Expression;
                return IsTrivialReturnExpr(model, ref getValue, hasValidAttributes);
            }

            // Only get and set accessors are matched. An 'init' accessor is a different syntax
            // kind, so such a property is handled as having no setter.
            var getAccessor = accessors.Value.FirstOrDefault(accessor => accessor.IsKind(SyntaxKind.GetAccessorDeclaration));
            var setAccessor = accessors.Value.FirstOrDefault(accessor => accessor.IsKind(SyntaxKind.SetAccessorDeclaration));

            // An auto accessor has neither a block nor an arrow body, so its body stays null.
            var getBody = (CSharpSyntaxNode)getAccessor?.Body ?? getAccessor?.ExpressionBody;
            var setBody = (CSharpSyntaxNode)setAccessor?.Body ?? setAccessor?.ExpressionBody;

            // Both bodies missing means an auto-property such as '{ get; set; }' or '{ get; }',
            // which is trivial unless attributes downgrade it to null.
            if (getBody == null && setBody == null)
            {
                return hasValidAttributes ? true : (bool?)null;
            }

            // Without a setter body, only the getter is checked. This also overrides a caller's
            // checkOnlyRead value of false.
            if (setBody == null)
            {
                checkOnlyRead = true;
            }

            // A setter with a body but no getter body, e.g. '{ get; set { _x = value; } }', is
            // never trivial.
            if (getBody == null)
            {
                return false;
            }

            // Each body must have exactly one child node. For '{ return _x; }' that is the return
            // statement, and for '=> _x' it is the expression, so 'get { Log(); return _x; }'
            // fails here.
            if (getBody.ChildNodes().Count() != 1 || (!checkOnlyRead && (setBody == null || setBody.ChildNodes().Count() != 1)))
            {
                return false;
            }

            // Whatever the lone child is, it is the getter statement; the conditional only changes
            // its static type.
            var getNode = getBody.ChildNodes().FirstOrDefault();
            var getStatement = getNode is ReturnStatementSyntax retStmt
                ? (SyntaxNode)retStmt
                : getNode;

            if (getStatement == null)
            {
                return false;
            }

            AssignmentExpressionSyntax assignExpr = null;
            if (!checkOnlyRead)
            {
                // For a block setter, the child is an expression statement whose first child is
                // the assignment. For 'set => _x = value', the child is the assignment itself, and
                // its first child is only the left-hand name, so the second cast is the one that
                // matches.
                var child = setBody?.ChildNodes().FirstOrDefault();
                var secondNode = child?.ChildNodes().FirstOrDefault();
                assignExpr = secondNode as AssignmentExpressionSyntax ?? child as AssignmentExpressionSyntax;
                if (assignExpr == null)
                {
                    return false;
                }

                // The right side must be exactly 'value', ignoring parentheses, so '_x = value +
                // 1' is not trivial.
                if ((assignExpr.Right.SkipParenthesize() as IdentifierNameSyntax)?.Identifier.ValueText != "value")
                {
                    return false;
                }
            }

            // The returned expression, or the arrow expression, with parentheses removed, e.g.
            // 'return (_x);' gives '_x'. This is also what the out parameter reports.
            getValue = ((getStatement as ReturnStatementSyntax)?.Expression ?? getNode).SkipParenthesize();
            try
            {
                if (checkOnlyRead)
                {
                    // For read-only shapes, the getter expression alone decides the result.
                    return IsTrivialReturnExpr(model, ref getValue, hasValidAttributes);
                }

                var setValue = assignExpr.Left.SkipParenthesize();
                var getValueSymbol = model.GetSymbol(getValue);
                var setValueSymbol = model.GetSymbol(setValue);
                // Both sides must resolve to non-volatile fields. A property or local gives a null
                // IsVolatile, which never equals false. They must also be the same variable, so
                // 'get => _x; set => _y = value;' returns false.
                if ((getValueSymbol as IFieldSymbol)?.IsVolatile == false
                    && (setValueSymbol as IFieldSymbol)?.IsVolatile == false
                    && SyntaxNodeUtils.AreNodesTheSameVariable(model, getValue, setValue))
                {
                    return hasValidAttributes ? true : (bool?)null;
                }
                else
                {
                    return false;
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// maybeTrue carries the attribute flag, so every positive branch yields true or null and
        /// never false. getValue is passed by reference because a unary wrapper is stripped off it.
        /// </summary>
        internal static bool? IsTrivialReturnExpr(SemanticModelAdapter model, ref SyntaxNode getValue, bool maybeTrue)
        {
            if (getValue is LiteralExpressionSyntax)
            {
                // For performance reason we doesn't search such nodes as:
                // public string MyString => "some string";
                // So we retrun true (analyzer use it as good property)
                return maybeTrue ? true : (bool?)null;
            }

            if (getValue is PrefixUnaryExpressionSyntax prefixUnaryExpression)
            {
                // Only unary minus or logical not over a literal or a non-volatile field is
                // accepted. The operand then replaces getValue, e.g. '-_count' reports '_count'.
                if (prefixUnaryExpression.IsKindEqual(SyntaxKind.UnaryMinusExpression, SyntaxKind.LogicalNotExpression) &&
                    (
                    prefixUnaryExpression.Operand is LiteralExpressionSyntax ||
                    ((model.GetSymbol(prefixUnaryExpression.Operand)?.Kind == SymbolKind.Field) &&
                    (model.GetSymbol(prefixUnaryExpression.Operand) as IFieldSymbol)?.IsVolatile == false)
                    )
                    )
                {
                    getValue = prefixUnaryExpression.Operand;
                    // For performance reason we doesn't search such nodes as:
                    // public string MyString => "some string";
                    // So we retrun true (analyzer use it as good property)
                    return maybeTrue ? true : (bool?)null;
                }
            }

            // Any expression the model can fold to a constant, such as a const field or '1 + 2',
            // is accepted.
            if (model.GetConstantValue(getValue).HasValue)
            {
                // For performance reason we doesn't search such nodes as:
                // public const string MyString = "some string";
                // So we retrun true (analyzer use it as good property)
                return maybeTrue ? true : (bool?)null;
            }

            // A plain read of a non-volatile field is the usual trivial getter.
            if (model.GetSymbol(getValue) is IFieldSymbol fieldSymbol && !fieldSymbol.IsVolatile)
            {
                return maybeTrue ? true : (bool?)null;
            }

            if (model.GetSymbol(getValue) is IFieldSymbol fieldValue && fieldValue.Kind == SymbolKind.Property)
            {
                return null;
            }

            // Anything else, such as a method call, another property or a computed expression, is
            // not trivial.
            return false;
        }

        /// <summary>
        /// Tries to convert the value of the parameter to an BigInteger
        /// </summary>
        /// <param name="value">Value to be converted</param>
        /// <returns>Null if failed</returns>
        public static BigInteger? ConvertToInteger(this object value)
        {
            // A wrapper is unwrapped once. Its inner value then goes through the same exact-type
            // tests.
            var parameterValue = value;
            if (value is IntegerVariableWrapper wrapper)
            {
                parameterValue = wrapper.Value;
            }

            // Each test needs the exact boxed type, because unboxing requires it. A boxed 5 (int)
            // gives 5, while a boxed double 5.0, a decimal or a bool falls through to null.
            if (parameterValue is char)
            {
                return new BigInteger((char)parameterValue);
            }

            if (parameterValue is sbyte)
            {
                return new BigInteger((sbyte)parameterValue);
            }

            if (parameterValue is byte)
            {
                return new BigInteger((byte)parameterValue);
            }

            if (parameterValue is short)
            {
                return new BigInteger((short)parameterValue);
            }

            if (parameterValue is ushort)
            {
                return new BigInteger((ushort)parameterValue);
            }

            if (parameterValue is int)
            {
                return new BigInteger((int)parameterValue);
            }

            if (parameterValue is uint)
            {
                return new BigInteger((uint)parameterValue);
            }

            if (parameterValue is long)
            {
                return new BigInteger((long)parameterValue);
            }

            if (parameterValue is ulong)
            {
                return new BigInteger((ulong)parameterValue);
            }

            if (parameterValue is BigInteger)
            {
                return (BigInteger)parameterValue;
            }

            return null;
        }

        /// <summary>
        /// Tries to convert the value of the parameter to a double
        /// </summary>
        /// <param name="value">Value to be converted</param>
        /// <returns>Null if failed</returns>
        public static double? ConvertToDouble(this object value)
        {
            if (value is char)
            {
                return Convert.ToDouble(Convert.ToInt32(value));
            }
            if (value is float || value is double || HasIntegerType(value))
            {
                return Convert.ToDouble(value);
            }
            if (value is BigInteger)
            {
                return (double)(BigInteger)value;
            }
            // A wrapper is unwrapped only when its value is not a BigInteger, so a wrapped
            // BigInteger yields null here.
            if (value is IntegerVariableWrapper wrapper && !(wrapper.Value is BigInteger))
            {
                return ConvertToDouble(wrapper.Value);
            }
            return null;
        }

        /// <summary>
        /// Tries to convert the value of the parameter to a decimal
        /// </summary>
        /// <param name="value">Value to be converted</param>
        /// <returns>Null if failed</returns>
        public static decimal? ConvertToDecimal(this object value)
        {
            // As with doubles, char is routed through Int32 because Convert.ToDecimal does not
            // accept it directly.
            if (value is char)
            {
                return Convert.ToDecimal(Convert.ToInt32(value));
            }
            if (value is decimal || HasIntegerType(value))
            {
                return Convert.ToDecimal(value);
            }
            if (value is BigInteger)
            {
                var bigInt = (BigInteger)value;
                // Out-of-range BigIntegers are clamped rather than overflowing, e.g. 10^30 becomes
                // decimal.MaxValue, about 7.9 × 10^28.
                if (bigInt < new BigInteger(decimal.MinValue))
                {
                    return decimal.MinValue;
                }
                if (bigInt > new BigInteger(decimal.MaxValue))
                {
                    return decimal.MaxValue;
                }
                return (decimal)bigInt;
            }
            // Wrapped non-BigInteger values are converted recursively. Float and double inputs are
            // not handled and give null.
            if (value is IntegerVariableWrapper wrapper && !(wrapper.Value is BigInteger))
            {
                return ConvertToDecimal(wrapper.Value);
            }
            return null;
        }

        /// <summary>
        /// Returns true if one of the types is the base type of the other or equal to the other
        /// </summary>
        public static bool IsEqualOrBaseType(this ITypeSymbol type1, ITypeSymbol type2)
        {
            // Only type2's base-class chain is walked, so the test is one-directional: true when
            // type1 is type2 or one of its base classes. Interfaces are never reached, and a null
            // type2 gives false.
            if (type1 == null)
            {
                return false;
            }

            for (var t = type2; t != null; t = t.BaseType)
            {
                if (type1.EqualsSymbol(t))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the type named by its full name is the type itself or one of its base classes.
        /// </summary>
        public static bool IsEqualOrBaseType(string fullTypeName, ITypeSymbol type)
        {
            // Compares the default display string of each type in the base chain, so fullTypeName
            // must be written the same way, e.g. 'System.Exception'.
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.ToDisplayString() == fullTypeName)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsTypeObject(this ITypeSymbol type) => type.SpecialType == SpecialType.System_Object;
        /// <summary>
        /// Every type in the nesting chain must be declared Public. A public class nested in an
        /// internal or protected one returns false.
        /// </summary>
        public static bool IsAccessibleFromExternalAssemblies(this ITypeSymbol type)
        {
            if (type == null)
            {
                return false;
            }

            while (type != null)
            {
                if (type.DeclaredAccessibility != Accessibility.Public)
                {
                    return false;
                }
                type = type.ContainingType;
            }
            return true;
        }

        public static bool IsBaseClassOrInterfaceIntersect(ITypeSymbol checkType, ITypeSymbol compareType)
        {
            // The check type's base chain, including itself, is joined with all its interfaces and
            // compared by full name. System.Object is skipped, since every class would otherwise
            // match through it.
            return checkType.GetAllBaseTypesAndSelf()
                .Union(checkType.AllInterfaces)
                .Any(x => !x.IsTypeObject() && x.FullName() == compareType.FullName());
        }

        public static bool IsRelatedTypes(ITypeSymbol type1, ITypeSymbol type2)
        {
            // Tries both directions, so the result does not depend on argument order.
            return TypeUtils.IsBaseClassOrInterfaceIntersect(type1, type2) || TypeUtils.IsBaseClassOrInterfaceIntersect(type2, type1);
        }

        internal static bool AreTypesEqual(this ITypeSymbol typeSmb, System.Type type)
        {
            // Compares the reflection full name with the symbol's full name. Two null arguments
            // give two null names, which string.Equals treats as equal.
            return string.Equals(type?.FullName, typeSmb?.FullName());
        }

        internal static bool IsMethodExternalyAccessible(this IMethodSymbol methodSmb)
        {
            if (methodSmb is null)
                return false;

            // Only Public and Protected methods qualify. Protected internal, private protected,
            // internal and private methods all return false.
            if (methodSmb.DeclaredAccessibility != Accessibility.Public &&
                methodSmb.DeclaredAccessibility != Accessibility.Protected)
                return false;

            // Counts the containing types walked. At the tenth level the method returns false, so
            // very deeply nested methods are treated as not externally accessible.
            ushort depth = 0;
            for (var containingType = methodSmb.ContainingType; containingType != null; containingType = containingType.ContainingType)
            {
                if (containingType.DeclaredAccessibility == Accessibility.Private ||
                    containingType.DeclaredAccessibility == Accessibility.Internal ||
                    containingType.DeclaredAccessibility == Accessibility.ProtectedAndInternal)
                    return false;

                if (++depth >= 10)
                    return false;

                // A protected method in a sealed type cannot be reached by a derived type, so it
                // is not externally accessible. A protected containing type by itself is still
                // allowed.
                if (methodSmb.DeclaredAccessibility == Accessibility.Protected && containingType.IsSealed)
                    return false;
            }
            return true;
        }
    }
}
