/*
 * Groups Roslyn SyntaxKind values into categories by comparing against fixed sets, as extension
 * methods so callers can write checks such as node.Kind().IsMathOperation(). Each predicate is a
 * pure, stateless comparison. The sets overlap: AddAssignmentExpression, for example, matches
 * IsAssignmentOperation, IsMathAssignmentOperation and IsAddOrSubtractAssignmentOperation, so a
 * caller that tests several predicates decides which one wins by its own order.
 */
using Microsoft.CodeAnalysis.CSharp;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{

    internal static class SyntaxKindExtensions
    {
        /// <summary>
        /// Query where, orderby, select and group clauses count as lambdas here because the C#
        /// compiler turns their expressions into delegate arguments, so where x &gt; 0 becomes
        /// Where(x =&gt; x &gt; 0); LocalFunctionStatement is not included, unlike in
        /// IsLocalMethod.
        /// </summary>
        public static bool IsLambda(this SyntaxKind kind) =>
           kind == SyntaxKind.AnonymousMethodExpression || kind == SyntaxKind.ParenthesizedLambdaExpression || kind == SyntaxKind.SimpleLambdaExpression ||
           kind == SyntaxKind.WhereClause || kind == SyntaxKind.OrderByClause || kind == SyntaxKind.SelectClause || kind == SyntaxKind.GroupClause;
        /// <summary>
        /// Shares the three anonymous-function kinds with IsLambda but adds local functions and
        /// leaves out the query clauses.
        /// </summary>
        public static bool IsLocalMethod(this SyntaxKind kind) =>
            kind == SyntaxKind.AnonymousMethodExpression || kind == SyntaxKind.ParenthesizedLambdaExpression || kind == SyntaxKind.SimpleLambdaExpression ||
            kind == SyntaxKind.LocalFunctionStatement;
        /// <summary>
        /// Covers only the binary &amp;, | and ^ expressions; shifts are matched by
        /// IsBitwiseOrBitshiftOperations instead.
        /// </summary>
        public static bool IsBitwiseOperations(this SyntaxKind syntaxKind) =>
             syntaxKind == SyntaxKind.BitwiseAndExpression || syntaxKind == SyntaxKind.BitwiseOrExpression || syntaxKind == SyntaxKind.ExclusiveOrExpression;
        /// <summary>
        /// Comparisons and the short-circuit &amp;&amp; and || qualify, but &amp; and | applied to
        /// bools do not, because their kinds are the bitwise ones above.
        /// </summary>
        public static bool IsBoolOperations(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.NotEqualsExpression || syntaxKind == SyntaxKind.LogicalOrExpression || syntaxKind == SyntaxKind.EqualsExpression ||
            syntaxKind == SyntaxKind.LogicalAndExpression || syntaxKind == SyntaxKind.GreaterThanExpression || syntaxKind == SyntaxKind.GreaterThanOrEqualExpression ||
            syntaxKind == SyntaxKind.LessThanExpression || syntaxKind == SyntaxKind.LessThanOrEqualExpression;
        /// <summary>
        /// Covers the ten compound assignments only, so a plain = (SimpleAssignmentExpression)
        /// returns false.
        /// </summary>
        public static bool IsAssignmentOperation(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.AddAssignmentExpression || syntaxKind == SyntaxKind.SubtractAssignmentExpression || syntaxKind == SyntaxKind.ExclusiveOrAssignmentExpression ||
            syntaxKind == SyntaxKind.MultiplyAssignmentExpression || syntaxKind == SyntaxKind.DivideAssignmentExpression ||
            syntaxKind == SyntaxKind.ModuloAssignmentExpression || syntaxKind == SyntaxKind.AndAssignmentExpression ||
            syntaxKind == SyntaxKind.OrAssignmentExpression || syntaxKind == SyntaxKind.LeftShiftAssignmentExpression ||
            syntaxKind == SyntaxKind.RightShiftAssignmentExpression;
        /// <summary>
        /// Arithmetic subset of the compound assignments: %= is included, but none of the bitwise
        /// or shift forms are.
        /// </summary>
        public static bool IsMathAssignmentOperation(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.AddAssignmentExpression || syntaxKind == SyntaxKind.SubtractAssignmentExpression || syntaxKind == SyntaxKind.ModuloAssignmentExpression ||
            syntaxKind == SyntaxKind.MultiplyAssignmentExpression || syntaxKind == SyntaxKind.DivideAssignmentExpression;
        public static bool IsMathOperation(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.AddExpression || syntaxKind == SyntaxKind.SubtractExpression ||
            syntaxKind == SyntaxKind.MultiplyExpression || syntaxKind == SyntaxKind.DivideExpression || syntaxKind == SyntaxKind.ModuloExpression;
        public static bool IsAddOrSubtractAssignmentOperation(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.AddAssignmentExpression || syntaxKind == SyntaxKind.SubtractAssignmentExpression;
        public static bool IsAddOrSubtractOperation(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.AddExpression || syntaxKind == SyntaxKind.SubtractExpression;
        /// <summary>
        /// Besides *= and /=, %= also matches, so the set is the three multiplicative compound
        /// assignments.
        /// </summary>
        public static bool IsDivideOrMultiplyAssignmentOperation(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.MultiplyAssignmentExpression || syntaxKind == SyntaxKind.DivideAssignmentExpression || syntaxKind == SyntaxKind.ModuloAssignmentExpression;
        /// <summary>
        /// Modulo is grouped with multiply and divide here, the same way
        /// IsDivideOrMultiplyAssignmentOperation groups %=.
        /// </summary>
        public static bool IsDivideOrMultiplyOperation(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.DivideExpression || syntaxKind == SyntaxKind.MultiplyExpression || syntaxKind == SyntaxKind.ModuloExpression;
        public static bool IsBitwiseOrBitshiftOperations(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.LeftShiftExpression || syntaxKind == SyntaxKind.RightShiftExpression || syntaxKind == SyntaxKind.BitwiseAndExpression ||
            syntaxKind == SyntaxKind.BitwiseOrExpression || syntaxKind == SyntaxKind.ExclusiveOrExpression;
        /// <summary>
        /// Matches kinds that branch, loop or guard control flow; ConditionalExpression brings in
        /// the ?: operator even though it is an expression, while switch expressions and lock
        /// statements return false.
        /// </summary>
        public static bool IsNonLinearityStatementOperations(this SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.IfStatement || syntaxKind == SyntaxKind.DoStatement || syntaxKind == SyntaxKind.ForEachStatement ||
            syntaxKind == SyntaxKind.ForEachVariableStatement || syntaxKind == SyntaxKind.ForStatement || syntaxKind == SyntaxKind.TryStatement ||
            syntaxKind == SyntaxKind.UsingStatement || syntaxKind == SyntaxKind.WhileStatement || syntaxKind == SyntaxKind.SwitchStatement ||
            syntaxKind == SyntaxKind.ConditionalExpression;

    }

}
