using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Collects, for the boolean evaluator, the variables a condition reads (locals, parameters,
    /// fields, properties, member accesses: each once) and the constants it holds.
    /// </summary>
    public class VariablesAndConstantsCollector : CSharpSyntaxWalker
    {
        private readonly SemanticModelAdapter _model;

        public List<VariableInfo> Variables { get; } = new List<VariableInfo>();

        public List<object> Constants { get; } = new List<object>();

        public VariablesAndConstantsCollector(SemanticModelAdapter model, ExpressionSyntax expression)
        {
            _model = model;
        }

        public override void Visit(SyntaxNode node)
        {
            // Type syntax is skipped unless it is a simple name, which may also name a variable or
            // field.
            if (node is ExpressionSyntax expression && !(node is TypeSyntax && !(node is SimpleNameSyntax)))
            {
                // A constant or a recognised variable ends the descent. A member access such as
                // a.b is therefore collected whole, and a is not added on its own.
                var constant = _model.GetConstantValue(expression);
                if (constant.HasValue)
                {
                    Constants.Add(constant.Value);
                    return;
                }
                var variable = VariableInfo.Create(_model, expression);
                if (variable != null)
                {
                    // Duplicates are judged by VariableInfo's equality, so a variable read twice
                    // is listed once.
                    if (!Variables.Contains(variable))
                        Variables.Add(variable);
                    return;
                }
            }
            base.Visit(node);
        }
    }

    /// <summary>
    /// Evaluates a condition for one set of values of its variables (a boolean, an integer as
    /// BigInteger, a double, a decimal, a string, null, or any other object for a non-null
    /// reference). An expression it cannot compute leaves the result unknown.
    /// </summary>
    public class BooleanExpressionEvaluator
    {
        /// <summary>
        /// This sentinel is distinct from null, because null is itself a valid value (a null
        /// reference).
        /// </summary>
        private sealed class UnknownValue
        {
            public static readonly UnknownValue Instance = new UnknownValue();
        }

        private readonly SemanticModelAdapter _model;
        private readonly ExpressionSyntax _expression;
        private readonly Dictionary<VariableInfo, object> _values;

        public bool? Result { get; private set; }

        public BooleanExpressionEvaluator(SemanticModelAdapter model, ExpressionSyntax expression, Dictionary<VariableInfo, object> values)
        {
            _model = model;
            _expression = expression;
            _values = values;
        }

        public void Evaluate()
        {
            // Any non-boolean outcome, whether unknown or a number, leaves Result null.
            Result = Eval(_expression) is bool result ? result : (bool?)null;
        }

        /// <summary>
        /// Joins this result to the results of the earlier value sets: false (and the caller stops)
        /// when it is unknown or differs from them.
        /// </summary>
        public bool CompareWithTotalResult(ref bool? totalResult)
        {
            // An unknown result makes the caller stop at once.
            if (!Result.HasValue)
                return false;
            // The first known result seeds the total.
            if (!totalResult.HasValue)
            {
                totalResult = Result;
                return true;
            }
            return totalResult.Value == Result.Value;
        }

        private object Eval(ExpressionSyntax expression)
        {
            // Constants are tried first, then variables. A variable with no entry in _values is
            // unknown.
            var constant = _model.GetConstantValue(expression);
            if (constant.HasValue)
                return Normalize(constant.Value);

            var variable = VariableInfo.Create(_model, expression);
            if (variable != null)
                return _values.TryGetValue(variable, out var value) ? Normalize(value) : UnknownValue.Instance;

            switch (expression)
            {
                case ParenthesizedExpressionSyntax parenthesized:
                    return Eval(parenthesized.Expression);
                // The cast is looked through, and the operand's value is used as is.
                case CastExpressionSyntax cast:
                    return Eval(cast.Expression);
                case PrefixUnaryExpressionSyntax prefix:
                    return EvalUnary(prefix.Kind(), Eval(prefix.Operand));
                case BinaryExpressionSyntax binary:
                    return EvalBinary(binary);
                case IsPatternExpressionSyntax isPattern:
                    return EvalPattern(Eval(isPattern.Expression), isPattern.Pattern);
                default:
                    return UnknownValue.Instance;
            }
        }

        private static object Normalize(object value)
        {
            // Integers become BigInteger and float becomes double, so Arithmetic and Compare meet
            // only one integer kind and one real kind.
            if (value is null || value is bool || value is string || value is BigInteger || value is double || value is decimal)
                return value;
            if (value.HasIntegerType())
                return value.ConvertToInteger();
            if (value is float single)
                return (double)single;
            return value;
        }

        private object EvalPattern(object value, PatternSyntax pattern)
        {
            // Only constant, not and relational patterns are computed. Type, and/or and other
            // patterns give unknown.
            switch (pattern)
            {
                case ConstantPatternSyntax constantPattern:
                    // A constant pattern such as "is null" tests equality with the constant.
                    return Compare(SyntaxKind.EqualsExpression, value, Eval(constantPattern.Expression));
                case UnaryPatternSyntax { OperatorToken.RawKind: (int)SyntaxKind.NotKeyword } notPattern:
                    return EvalUnary(SyntaxKind.LogicalNotExpression, EvalPattern(value, notPattern.Pattern));
                case RelationalPatternSyntax relational:
                    // The fallback covers the remaining operator, >=.
                    var kind = relational.OperatorToken.Kind() switch
                    {
                        SyntaxKind.LessThanToken => SyntaxKind.LessThanExpression,
                        SyntaxKind.LessThanEqualsToken => SyntaxKind.LessThanOrEqualExpression,
                        SyntaxKind.GreaterThanToken => SyntaxKind.GreaterThanExpression,
                        _ => SyntaxKind.GreaterThanOrEqualExpression
                    };
                    return Compare(kind, value, Eval(relational.Expression));
                default:
                    return UnknownValue.Instance;
            }
        }

        private static object EvalUnary(SyntaxKind kind, object operand)
        {
            switch (kind)
            {
                case SyntaxKind.LogicalNotExpression:
                    return operand is bool boolean ? !boolean : (object)UnknownValue.Instance;
                case SyntaxKind.UnaryMinusExpression:
                    return operand switch
                    {
                        BigInteger integer => -integer,
                        double real => -real,
                        decimal dec => -dec,
                        _ => UnknownValue.Instance
                    };
                case SyntaxKind.UnaryPlusExpression:
                    return operand;
                case SyntaxKind.BitwiseNotExpression:
                    // In two's complement ~x equals -x - 1, e.g. ~5 is -6.
                    return operand is BigInteger bits ? -bits - 1 : (object)UnknownValue.Instance;
                default:
                    return UnknownValue.Instance;
            }
        }

        private object EvalBinary(BinaryExpressionSyntax binary)
        {
            var kind = binary.Kind();
            var left = Eval(binary.Left);

            if (kind == SyntaxKind.LogicalAndExpression || kind == SyntaxKind.LogicalOrExpression)
            {
                // Short-circuit as at run time: the right side need not be computable then.
                if (left is bool leftValue && leftValue == (kind == SyntaxKind.LogicalOrExpression))
                    return leftValue;
                // An unknown left side gives an unknown result even when the right side alone
                // would decide it, e.g. unknown || true.
                var rightValue = Eval(binary.Right);
                if (left is bool && rightValue is bool right)
                    return right;
                return UnknownValue.Instance;
            }
            if (kind == SyntaxKind.CoalesceExpression)
                return left is null ? Eval(binary.Right) : left;

            var rightOperand = Eval(binary.Right);
            // From here on, an unknown operand makes the whole result unknown.
            if (left is UnknownValue || rightOperand is UnknownValue)
                return UnknownValue.Instance;

            switch (kind)
            {
                case SyntaxKind.EqualsExpression:
                case SyntaxKind.NotEqualsExpression:
                case SyntaxKind.LessThanExpression:
                case SyntaxKind.LessThanOrEqualExpression:
                case SyntaxKind.GreaterThanExpression:
                case SyntaxKind.GreaterThanOrEqualExpression:
                    return Compare(kind, left, rightOperand);
                case SyntaxKind.BitwiseAndExpression:
                case SyntaxKind.BitwiseOrExpression:
                case SyntaxKind.ExclusiveOrExpression:
                    // On booleans these are the non-short-circuit logical operators, so both sides
                    // are already computed.
                    if (left is bool leftBool && rightOperand is bool rightBool)
                        return kind == SyntaxKind.BitwiseAndExpression ? leftBool & rightBool
                             : kind == SyntaxKind.BitwiseOrExpression ? leftBool | rightBool : leftBool ^ rightBool;
                    if (left is BigInteger leftBits && rightOperand is BigInteger rightBits)
                        return kind == SyntaxKind.BitwiseAndExpression ? leftBits & rightBits
                             : kind == SyntaxKind.BitwiseOrExpression ? leftBits | rightBits : leftBits ^ rightBits;
                    return UnknownValue.Instance;
                case SyntaxKind.AddExpression:
                    // If either operand is a string the result is a concatenation. string.Concat
                    // writes a null operand as empty.
                    if (left is string || rightOperand is string)
                        return string.Concat(left, rightOperand);
                    return Arithmetic(kind, left, rightOperand);
                case SyntaxKind.SubtractExpression:
                case SyntaxKind.MultiplyExpression:
                case SyntaxKind.DivideExpression:
                case SyntaxKind.ModuloExpression:
                    return Arithmetic(kind, left, rightOperand);
                default:
                    return UnknownValue.Instance;
            }
        }

        private static object Arithmetic(SyntaxKind kind, object left, object right)
        {
            if (left is BigInteger a && right is BigInteger b)
            {
                // Integer division or remainder by zero would throw at run time, so the result is
                // left unknown.
                if ((kind == SyntaxKind.DivideExpression || kind == SyntaxKind.ModuloExpression) && b.IsZero)
                    return UnknownValue.Instance;
                // Divide and Remainder truncate toward zero as C# does, so -7 / 2 is -3 and -7 % 2
                // is -1.
                return kind switch
                {
                    SyntaxKind.AddExpression => a + b,
                    SyntaxKind.SubtractExpression => a - b,
                    SyntaxKind.MultiplyExpression => a * b,
                    SyntaxKind.DivideExpression => BigInteger.Divide(a, b),
                    _ => BigInteger.Remainder(a, b)
                };
            }
            // Any other mix goes through doubles. Double division by zero gives infinity or NaN
            // rather than an error.
            var x = left.ConvertToDouble();
            var y = right.ConvertToDouble();
            if (!x.HasValue || !y.HasValue)
                return UnknownValue.Instance;
            return kind switch
            {
                SyntaxKind.AddExpression => x.Value + y.Value,
                SyntaxKind.SubtractExpression => x.Value - y.Value,
                SyntaxKind.MultiplyExpression => x.Value * y.Value,
                SyntaxKind.DivideExpression => x.Value / y.Value,
                _ => x.Value % y.Value
            };
        }

        private static object Compare(SyntaxKind kind, object left, object right)
        {
            if (left is UnknownValue || right is UnknownValue)
                return UnknownValue.Instance;

            int? order = null;
            bool equal;
            if (left is null || right is null)
            {
                // null equals only null.
                equal = left is null && right is null;
            }
            else if (left is BigInteger a && right is BigInteger b)
            {
                order = a.CompareTo(b);
                equal = order == 0;
            }
            else if ((left is double || left is decimal || left is BigInteger) && (right is double || right is decimal || right is BigInteger))
            {
                // Mixed number kinds are compared as doubles, so 2 and 2.0 are equal.
                var x = left.ConvertToDouble();
                var y = right.ConvertToDouble();
                if (!x.HasValue || !y.HasValue)
                    return UnknownValue.Instance;
                order = x.Value.CompareTo(y.Value);
                // NaN compares unequal to everything, itself included.
                equal = x.Value == y.Value;
            }
            else if (left is bool || left is string || right is bool || right is string)
            {
                // Booleans and strings support only equality, so order stays null.
                equal = Equals(left, right);
            }
            else
            {
                // Two non-null objects that stand for unknown instances: nothing says whether they are the same.
                return UnknownValue.Instance;
            }

            switch (kind)
            {
                case SyntaxKind.EqualsExpression:
                    return equal;
                case SyntaxKind.NotEqualsExpression:
                    return !equal;
            }
            // Ordering with a null operand is false, as with lifted comparison operators. Ordering
            // booleans or strings is unknown.
            if (!order.HasValue)
                return left is null || right is null ? false : (object)UnknownValue.Instance;
            return kind switch
            {
                SyntaxKind.LessThanExpression => order < 0,
                SyntaxKind.LessThanOrEqualExpression => order <= 0,
                SyntaxKind.GreaterThanExpression => order > 0,
                _ => order >= 0
            };
        }
    }
}
