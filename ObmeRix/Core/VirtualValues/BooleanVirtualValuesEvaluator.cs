/*
 * Decides whether a boolean expression always evaluates to true, always to false, or to either. It
 * collects the variables and constants in the expression and builds a small list of candidate
 * values for each variable from its known virtual value and the expression's constants. It then
 * evaluates the expression for every combination of candidates. A cheap pass over at most three
 * integer values per variable runs first, and only a proven mix of results skips the full pass.
 * When caching is on, results are stored in the semantic model adapter per expression and
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;


namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class BooleanVirtualValuesEvaluator
    {
        /// <summary>
        /// Outcome of trying value combinations on the expression.
        /// </summary>
        private enum EvaluationResult
        {
            /// <summary>
            /// No answer could be reached: too many combinations, or a variable with no candidate
            /// values.
            /// </summary>
            None,
            True,
            False,
            /// <summary>
            /// Different combinations gave different results, so the expression is not constant.
            /// </summary>
            AnyValue,
        }

        /// <summary>
        /// Passed to every virtual value lookup so that they can be cancelled.
        /// </summary>
        private CancellationToken _cancellationToken;

        private SemanticModelAdapter Model { get; set; }

        private ExpressionSyntax Expression { get; set; }

        private VirtualValuesContainer Container { get; }

        /// <summary>
        /// Passed through to every virtual value lookup, and the only way caching can be turned on.
        /// </summary>
        private bool AnalyzeFullExpression { get; }

        /// <summary>
        /// Caching is on only for full-expression analysis, and the doNotUseCache flag can turn it
        /// off.
        /// </summary>
        private bool UseCache { get; }

        /// <summary>
        /// Analyzes the full expression with caching enabled and no cancellation token.
        /// </summary>
        public BooleanVirtualValuesEvaluator(
            SemanticModelAdapter model,
            ExpressionSyntax expression,
            VirtualValuesContainer container
        ) : this(model, expression, container, true)
        {
        }

        public BooleanVirtualValuesEvaluator(
            SemanticModelAdapter model,
            ExpressionSyntax expression,
            VirtualValuesContainer container,
            bool analyzeFullExpression,
            bool doNotUseCache = false,
            CancellationToken cancellationToken = default
        )
        {
            _cancellationToken = cancellationToken;
            Model = model;
            Expression = expression;
            Container = container;
            AnalyzeFullExpression = analyzeFullExpression;
            UseCache = AnalyzeFullExpression;

            if (doNotUseCache)
            {
                UseCache = false;
            }
        }

        /// <summary>
        /// Returns true or false when every tried combination agrees, and null when they differ or
        /// when no answer could be reached.
        /// </summary>
        public bool? Evaluate()
        {
            bool? result = null;

            // A cache hit returns the stored result as is, which may itself be null.
            if (AnalyzeFullExpression && UseCache
                && Model.GetEvaluatedExpression(Expression, Container, out result))
            {
                return result;
            }

            // The collector walks the expression once and exposes the variables and constants that
            // both evaluation passes use.
            var variablesAndConstantsCollector = new VariablesAndConstantsCollector(Model, Expression);
            variablesAndConstantsCollector.Visit(Expression);

            var variableValues = CollectVariableValues(
                variablesAndConstantsCollector.Variables,
                variablesAndConstantsCollector.Constants
            );

            // The cheap pass tries at most three values per variable, so only a mix of results is
            // conclusive. Agreement over a few values does not prove the expression is constant,
            // which is why True or False still leads to the full pass.
            var evaluationResult = TryFastEvaluationForIntegers(
                variablesAndConstantsCollector.Constants,
                variableValues
            );

            if (evaluationResult == EvaluationResult.AnyValue)
            {
                result = null;
            }
            else
            {
                // Full pass over every candidate value, with the larger combination limit.
                evaluationResult = EvaluateCore(variableValues);

                switch (evaluationResult)
                {
                    // An unreachable answer returns early, so it is never cached, while AnyValue
                    // is cached as null below.
                    case EvaluationResult.None:
                        return null;
                    case EvaluationResult.True:
                        result = true;
                        break;
                    case EvaluationResult.False:
                        result = false;
                        break;
                    case EvaluationResult.AnyValue:
                        result = null;
                        break;
                }
            }

            // Reached for True, False and AnyValue, so a cached null means the expression is not
            // constant.
            if (UseCache)
            {
                Model.AddEvaluatedExpression(Expression, Container, result);
            }

            return result;
        }

        /// <summary>
        /// Shrinks each variable's candidates to the BigInteger ones at both ends of its list, plus
        /// at most one that equals an integer constant of the expression, and evaluates that
        /// reduced set.
        /// </summary>
        private EvaluationResult TryFastEvaluationForIntegers(
            List<object> constants,
            Dictionary<VariableInfo, List<object>> variableValues)
        {
            var constantValues = new List<BigInteger>(constants.Count);

            foreach (object constant in constants)
            {
                // Only integer-typed constants take part here. A constant whose conversion gives
                // no value counts as zero.
                if (constant.HasIntegerType())
                {
                    constantValues.Add(constant.ConvertToInteger() ?? BigInteger.Zero);
                }
            }

            var newValues = new Dictionary<VariableInfo, List<object>>(variableValues.Count);

            foreach (var kvp in variableValues)
            {
                // Only BigInteger candidates survive, so boolean, floating, decimal, string, null
                // and reference candidates are dropped.
                var variableNumberValues = kvp.Value.OfType<BigInteger>().ToList();

                // One variable without integer candidates makes the whole cheap pass return None.
                // Evaluate then falls through to the full pass.
                if (variableNumberValues.Count == 0)
                {
                    return EvaluationResult.None;
                }

                // Integer candidate lists are sorted by absolute value, so First and Last are the
                // smallest and largest magnitudes. Those two values and one matching constant give
                // at most three entries.
                var newVariableValues = new List<object>(3);

                if (!newVariableValues.Contains(variableNumberValues.First()))
                {
                    newVariableValues.Add(variableNumberValues.First());
                }

                if (!newVariableValues.Contains(variableNumberValues.Last()))
                {
                    newVariableValues.Add(variableNumberValues.Last());
                }

                // Only the first constant that is a real candidate and not already chosen is
                // taken, and it is put at the front.
                foreach (BigInteger constantValue in constantValues)
                {
                    if (variableNumberValues.Contains(constantValue) && !newVariableValues.Contains(constantValue))
                    {
                        newVariableValues.Insert(0, constantValue);
                        break;
                    }
                }

                newValues.Add(kvp.Key, newVariableValues);
            }

            // With at most three values per variable, up to eight variables fit under this limit,
            // since 3^8 = 6561.
            return EvaluateCore(newValues, 10000);
        }

        /// <summary>
        /// Brute-forces every combination of candidate values and reports whether the expression
        /// result stayed the same across them.
        /// </summary>
        private EvaluationResult EvaluateCore(
            Dictionary<VariableInfo, List<object>> variableValues,
            int maxCombinations = 100000)
        {
            // The product is computed as a BigInteger so that it cannot overflow. For example,
            // candidate counts 3, 4 and 10 give 120 combinations, well under the default 100000.
            var maxCount = variableValues.Aggregate(BigInteger.One,
                (acc, kvp) => acc * kvp.Value.Count);

            if (maxCount > maxCombinations)
            {
                return EvaluationResult.None;
            }

            // An empty list makes the product zero, which passes the limit check, so it has to be
            // rejected here before indexing into it.
            foreach (var kvp in variableValues)
            {
                if (kvp.Value.Count == 0)
                {
                    return EvaluationResult.None;
                }
            }

            // Each variable starts at index 0. The pairs act as an odometer that IncrementIndexes
            // advances until it returns false.
            var variablesAndIndexes = new List<VariableIndexPair>(variableValues.Keys.Count);

            foreach (var key in variableValues.Keys)
            {
                variablesAndIndexes.Add(new VariableIndexPair(key, 0));
            }

            bool? evaluationResult = null;

            // A do-while runs at least once, so an expression with no variables is still evaluated
            // for one empty assignment.
            do
            {
                var variableValue = new Dictionary<VariableInfo, object>(variableValues.Keys.Count);

                foreach (var kvp in variablesAndIndexes)
                {
                    variableValue.Add(kvp.Variable, variableValues[kvp.Variable][kvp.Index]);
                }

                // Evaluates the expression with this one assignment of values to its variables.
                var evaluator = new BooleanExpressionEvaluator(Model, Expression, variableValue);
                evaluator.Evaluate();

                // CompareWithTotalResult merges this result into the running one. On a mismatch
                // the result is cleared and the search stops, which yields AnyValue.
                if (!evaluator.CompareWithTotalResult(ref evaluationResult))
                {
                    evaluationResult = null;
                    break;
                }
            }
            while (VariableIndexPair.IncrementIndexes(variablesAndIndexes, variableValues));

            // A value that survived every combination is the constant result. Otherwise the
            // outcome is AnyValue.
            if (evaluationResult.HasValue)
            {
                return evaluationResult.Value ? EvaluationResult.True : EvaluationResult.False;
            }

            return EvaluationResult.AnyValue;
        }

        /// <summary>
        /// Builds the candidate value list for each variable. A first pass gathers constants,
        /// including integer range bounds and known strings of other variables. A second pass picks
        /// values per variable type and adds null where the variable may be null.
        /// </summary>
        private Dictionary<VariableInfo, List<object>> CollectVariableValues(
            List<VariableInfo> variables,
            List<object> constants)
        {
            // Each list is padded to at least this many values, so that every constant and
            // variable can in principle take a distinct value. For example, 2 variables and 3
            // constants give 6.
            var minConstantsCount = variables.Count + constants.Count + 1;

            var expressionConstantsAsIntegers = new List<BigInteger>(constants.Count);
            var constantsAsDoubles = new List<double>(constants.Count);
            var constantsAsDecimals = new List<decimal>(constants.Count);
            var expressionConstantsAsStrings = new List<string>(constants.Count);

            // Integer constants go into the integer, double and decimal pools, so they are also
            // tried against floating and decimal variables.
            foreach (object constant in constants)
            {
                // Null constants are skipped here. Null candidates come from the reference
                // analysis in the second pass.
                if (constant == null)
                {
                    continue;
                }

                if (constant.HasIntegerType())
                {
                    expressionConstantsAsIntegers.Add(constant.ConvertToInteger() ?? BigInteger.Zero);
                }

                if (constant is float || constant is double || constant.HasIntegerType())
                {
                    constantsAsDoubles.Add(constant.ConvertToDouble().GetValueOrDefault());
                }

                if (constant is decimal || constant.HasIntegerType())
                {
                    constantsAsDecimals.Add(constant.ConvertToDecimal().GetValueOrDefault());
                }

                if (constant is string)
                {
                    expressionConstantsAsStrings.Add((string)constant);
                }
            }

            var integerValues = new Dictionary<ExpressionSyntax, IntegerVirtualValue>();
            var stringValues = new Dictionary<ExpressionSyntax, StringVirtualValue>();

            // First pass: the virtual values of integer and char variables are computed once and
            // reused below. Their range limits join the shared pool, so one variable's bounds
            // become candidates for all integer variables.
            foreach (VariableInfo variable in variables)
            {
                switch (variable.Type)
                {
                    case SpecialType.System_Byte:
                    case SpecialType.System_SByte:
                    case SpecialType.System_UInt16:
                    case SpecialType.System_Int16:
                    case SpecialType.System_UInt32:
                    case SpecialType.System_Int32:
                    case SpecialType.System_UInt64:
                    case SpecialType.System_Int64:
                    case SpecialType.System_Char:
                        var variableValue = VirtualValuesUtils.GetIntegerVirtualValue(
                            Model, Container, variable.Expression, AnalyzeFullExpression, _cancellationToken, true, true
                        );
                        integerValues.Add(variable.Expression, variableValue);

                        foreach (var range in variableValue.GetRanges())
                        {
                            expressionConstantsAsIntegers.Add(range.Low);
                            expressionConstantsAsIntegers.Add(range.High);
                        }
                        break;

                    case SpecialType.System_String:
                        var stringVirtualValue = VirtualValuesUtils.GetStringVirtualValue(
                            Model, Container, variable.Expression, AnalyzeFullExpression, _cancellationToken, true, true
                        );
                        stringValues.Add(variable.Expression, stringVirtualValue);

                        // Known string values of any string variable join the shared string pool.
                        if (stringVirtualValue.State == VirtualState.Set)
                        {
                            expressionConstantsAsStrings.AddRange(stringVirtualValue.Values);
                        }
                        break;

                    default:
                        break;
                }
            }

            // Second pass: each variable gets its list before the switch, so a type with no case
            // still ends up with an entry in the dictionary.
            var variableValues = new Dictionary<VariableInfo, List<object>>(variables.Count);

            foreach (var variable in variables)
            {
                var constantValues = new List<object>(16);
                variableValues.Add(variable, constantValues);

                switch (variable.Type)
                {
                    case SpecialType.System_Boolean:
                        var booleanVirtualValue = VirtualValuesUtils.GetBooleanVirtualValue(
                            Model,
                            Container,
                            variable.Expression,
                            AnalyzeFullExpression,
                            _cancellationToken,
                            true,
                            true
                        );

                        // A known value gives one candidate and an unknown value gives both. An
                        // empty state gives none, which later makes EvaluateCore return None
                        // unless null is added.
                        switch (booleanVirtualValue.State)
                        {
                            case VirtualState.Set:
                                constantValues.Add(booleanVirtualValue.Value);
                                break;

                            case VirtualState.Unknown:
                                constantValues.Add(false);
                                constantValues.Add(true);
                                break;

                            case VirtualState.Empty:
                                break;

                            default:
                                throw new NotSupportedException();
                        }

                        // For nullable values: if known to be null, only null remains. If not
                        // known to be non-null, null is added next to the others. If known to be
                        // non-null, the list is left unchanged.
                        if (variable.TypeSymbol.IsReferenceTypeOrNullable())
                        {
                            var refValue = VirtualValuesUtils.GetReferenceVirtualValue(
                                Model,
                                Container,
                                variable.Expression,
                                AnalyzeFullExpression,
                                _cancellationToken,
                                true,
                                true
                            );

                            if (refValue.State == VirtualState.Set && refValue.IsNull == true)
                            {
                                constantValues.Clear();
                            }

                            if (refValue.State != VirtualState.Set || refValue.IsNull != false)
                            {
                                constantValues.Add(null);
                            }
                        }
                        break;

                    case SpecialType.System_Byte:
                    case SpecialType.System_SByte:
                    case SpecialType.System_UInt16:
                    case SpecialType.System_Int16:
                    case SpecialType.System_UInt32:
                    case SpecialType.System_Int32:
                    case SpecialType.System_UInt64:
                    case SpecialType.System_Int64:
                    case SpecialType.System_Char:
                        // Reuses the virtual value computed in the first pass, so its bounds are
                        // the ones that went into the pool.
                        var integerVirtualValue = integerValues[variable.Expression];

                        var integerValuesToCheck = CollectIntegerConstants(
                            expressionConstantsAsIntegers,
                            variable.Type,
                            integerVirtualValue,
                            minConstantsCount
                        );

                        foreach (var value in integerValuesToCheck)
                        {
                            constantValues.Add(value);
                        }

                        // Same null handling as for booleans: null only, null added, or no change.
                        if (variable.TypeSymbol.IsReferenceTypeOrNullable())
                        {
                            var refValue = VirtualValuesUtils.GetReferenceVirtualValue(
                                Model,
                                Container,
                                variable.Expression,
                                AnalyzeFullExpression,
                                _cancellationToken,
                                true,
                                true
                            );

                            if (refValue.State == VirtualState.Set && refValue.IsNull == true)
                            {
                                constantValues.Clear();
                            }

                            if (refValue.State != VirtualState.Set || refValue.IsNull != false)
                            {
                                constantValues.Add(null);
                            }
                        }
                        break;

                    // Floating and decimal variables share the pools and do no reference lookup,
                    // so a nullable one simply always gets null as a candidate.
                    case SpecialType.System_Single:
                    case SpecialType.System_Double:
                        var doubleValues = CollectDoubleConstants(constantsAsDoubles, minConstantsCount);

                        foreach (var value in doubleValues)
                        {
                            constantValues.Add(value);
                        }

                        if (variable.TypeSymbol.IsReferenceTypeOrNullable())
                        {
                            constantValues.Add(null);
                        }
                        break;

                    case SpecialType.System_Decimal:
                        var decimalValues = CollectDecimalConstants(constantsAsDecimals, minConstantsCount);

                        foreach (var value in decimalValues)
                        {
                            constantValues.Add(value);
                        }

                        if (variable.TypeSymbol.IsReferenceTypeOrNullable())
                        {
                            constantValues.Add(null);
                        }
                        break;

                    // String candidates may already include null from CollectStringConstants. The
                    // reference state below then narrows or extends that.
                    case SpecialType.System_String:
                        var stringValue = stringValues[variable.Expression];

                        var stringValuesToCheck = CollectStringConstants(
                            expressionConstantsAsStrings,
                            stringValue,
                            minConstantsCount
                        );

                        foreach (var value in stringValuesToCheck)
                        {
                            constantValues.Add(value);
                        }

                        var refValueS = VirtualValuesUtils.GetReferenceVirtualValue(
                            Model,
                            Container,
                            variable.Expression,
                            AnalyzeFullExpression,
                            _cancellationToken,
                            true,
                            true
                        );

                        // Known null leaves only null, known non-null removes null, and an unknown
                        // or conditional null state makes sure null is present.
                        switch (refValueS.State)
                        {
                            case VirtualState.Empty:
                                break;
                            case VirtualState.Set:
                                if (refValueS.IsNull == true)
                                {
                                    constantValues.Clear();
                                    constantValues.Add(null);
                                }
                                else if (refValueS.IsNull == false)
                                {
                                    constantValues.Remove(null);
                                }
                                break;
                            case VirtualState.Unknown:
                            case VirtualState.NullCondition:
                                if (!constantValues.Contains(null))
                                {
                                    constantValues.Add(null);
                                }
                                break;
                            default:
                                throw new NotSupportedException();
                        }
                        break;

                    // Any other type is only tried as null or non-null, and a new object is used
                    // for the non-null case.
                    default:
                        var referenceValue = VirtualValuesUtils.GetReferenceVirtualValue(
                            Model,
                            Container,
                            variable.Expression,
                            AnalyzeFullExpression,
                            _cancellationToken,
                            true,
                            true
                        );

                        switch (referenceValue.State)
                        {
                            case VirtualState.Empty:
                                break;
                            case VirtualState.Set:
                                // A set state without a known nullness still tries both cases.
                                if (referenceValue.IsNull.HasValue)
                                {
                                    constantValues.Add(referenceValue.IsNull.Value ? null : new object());
                                }
                                else
                                {
                                    constantValues.Add(null);
                                    constantValues.Add(new object());
                                }
                                break;
                            case VirtualState.Unknown:
                            case VirtualState.NullCondition:
                                constantValues.Add(null);
                                constantValues.Add(new object());
                                break;
                            default:
                                throw new NotSupportedException();
                        }
                        break;
                }
            }

            return variableValues;
        }

        /// <summary>
        /// Picks integer test values for one variable. Starting from the shared constants, it adds
        /// their negations, midpoints between neighbors and values at and near the variable's
        /// bounds. It keeps only values inside the variable's range, pads from the range if needed,
        /// and sorts by absolute value.
        /// </summary>
        private List<BigInteger> CollectIntegerConstants(
            List<BigInteger> expressionConstants,
            SpecialType type,
            IntegerVirtualValue virtualValue,
            int minConstantsCount
        )
        {
            var two = new BigInteger(2);

            var minBound = virtualValue.GetMinBound();
            var maxBound = virtualValue.GetMaxBound();
            var values = expressionConstants.Distinct().OrderBy(c => c).ToList();

            // Bounds themselves are not negated. For example, a pool of 2 and 8 with bounds far
            // away becomes -8, -2, 2, 8.
            var negativeNumbers = new List<BigInteger>(values.Count);
            foreach (var c in values)
            {
                if (c != minBound && c != maxBound)
                {
                    negativeNumbers.Add(BigInteger.MinusOne * c);
                }
            }

            values.AddRange(negativeNumbers);
            values = values.Distinct().OrderBy(c => c).ToList();

            // Midpoints are skipped for gaps that start at the lower bound or end at the upper
            // bound. Continuing the example, -8, -2, 2, 8 add -5, 0 and 5. BigInteger division
            // truncates toward zero, so -5 / 2 gives -2.
            var middleNumbers = new List<BigInteger>(values.Count);
            for (int i = 0; i < values.Count - 1; i++)
            {
                if (values[i] != minBound && values[i + 1] != maxBound)
                {
                    middleNumbers.Add((values[i] + values[i + 1]) / two);
                }
            }

            values.AddRange(middleNumbers);

            // Zero, both bounds, their inner neighbors, the negated maximum and both halves of the
            // maximum are always offered. Any that fall outside the range are removed just below.
            values.Add(BigInteger.Zero);
            values.Add(minBound);
            values.Add(minBound + BigInteger.One);
            values.Add(maxBound);
            values.Add(maxBound - BigInteger.One);
            values.Add(BigInteger.MinusOne * maxBound);
            values.Add(maxBound / two);
            values.Add(BigInteger.MinusOne * maxBound / two);

            // Only values the virtual value accepts remain, so negations or midpoints outside its
            // ranges disappear.
            values = values
                .Distinct()
                .Where(c => virtualValue.IsInRange(c))
                .ToList();

            // Padding stops once the minimum count is reached or the enumerator runs out, so a
            // small range can leave fewer values than the minimum.
            if (values.Count < minConstantsCount)
            {
                var valuesEnumerator = virtualValue.GetMinAndMaxValuesEnumerator();

                while (valuesEnumerator.MoveNext())
                {
                    if (values.Count >= minConstantsCount)
                        break;

                    var number = valuesEnumerator.Current;
                    if (!values.Contains(number))
                        values.Add(number);
                }
            }

            // The order by magnitude is what lets the cheap integer pass take the first and last
            // entries as the smallest and largest values.
            return values
                .OrderBy(c => BigInteger.Abs(c))
                .ToList();
        }

        /// <summary>
        /// Picks double test values from the shared pool in the same way as for integers, but
        /// without range filtering. Infinities and the extreme finite values are added, and the
        /// result is sorted ascending.
        /// </summary>
        private List<double> CollectDoubleConstants(List<double> expressionConstants, int minConstantsCount)
        {
            var values = expressionConstants.Distinct().OrderBy(c => c).ToList();

            var negativeNumbers = new List<double>(values.Count);
            foreach (var c in values)
            {
                if (c != Double.MinValue && c != Double.MaxValue)
                {
                    negativeNumbers.Add(-1.0 * c);
                }
            }

            values.AddRange(negativeNumbers);
            values = values.Distinct().OrderBy(c => c).ToList();

            // Each gap gets three points: its midpoint and the two quarter points. For example,
            // the gap from -1 to 1 adds 0, -0.5 and 0.5.
            var middleNumbers = new List<double>(values.Count);
            for (int i = 0; i < values.Count - 1; i++)
            {
                if (values[i] != Double.MinValue && values[i + 1] != Double.MaxValue)
                {
                    var v = (values[i] + values[i + 1]) / 2;
                    middleNumbers.Add(v);
                    middleNumbers.Add((values[i] + v) / 2);
                    middleNumbers.Add((values[i + 1] + v) / 2);
                }
            }

            values.AddRange(middleNumbers);

            // The fixed edge values are always added, whatever the variable's actual range is.
            values.Add(0);
            values.Add(Double.MinValue);
            values.Add(Double.MinValue / 2);
            values.Add(Double.MaxValue);
            values.Add(Double.MaxValue / 2);
            values.Add(Double.PositiveInfinity);
            values.Add(Double.NegativeInfinity);

            values = values.Distinct().ToList();

            // Pads with 0, 1, 2 and so on, skipping values already present, until the minimum
            // count is reached.
            if (values.Count < minConstantsCount)
            {
                for (double i = 0; i < Double.MaxValue; i++)
                {
                    if (values.Count >= minConstantsCount)
                        break;

                    if (!values.Contains(i))
                        values.Add(i);
                }
            }

            return values.OrderBy(c => c).ToList();
        }

        /// <summary>
        /// Same steps as for doubles with decimal arithmetic: one midpoint per gap, no infinities,
        /// and ascending order.
        /// </summary>
        private List<decimal> CollectDecimalConstants(List<decimal> expressionConstants, int minConstantsCount)
        {
            var values = expressionConstants.Distinct().OrderBy(c => c).ToList();

            var negativeNumbers = new List<decimal>(values.Count);
            foreach (var c in values)
            {
                if (c != Decimal.MinValue && c != Decimal.MaxValue)
                {
                    negativeNumbers.Add(Decimal.MinusOne * c);
                }
            }

            values.AddRange(negativeNumbers);
            values = values.Distinct().OrderBy(c => c).ToList();

            var middleNumbers = new List<decimal>(values.Count);
            for (int i = 0; i < values.Count - 1; i++)
            {
                if (values[i] != Decimal.MinValue && values[i + 1] != Decimal.MaxValue)
                {
                    // Adding two large decimals can overflow, and that midpoint is then left out
                    // instead of aborting the whole list.
                    try
                    {
                        middleNumbers.Add((values[i] + values[i + 1]) / 2);
                    }
                    catch (OverflowException) { } //  https://github.com/dotnet/corefx/issues/24814
                }
            }

            values.AddRange(middleNumbers);

            values.Add(0);
            values.Add(Decimal.MinValue);
            values.Add(Decimal.MinValue / 2);
            values.Add(Decimal.MaxValue);
            values.Add(Decimal.MaxValue / 2);

            values = values.Distinct().ToList();

            // Pads with whole numbers from zero upward until the minimum count is reached.
            if (values.Count < minConstantsCount)
            {
                for (decimal i = 0; i < Decimal.MaxValue; i++)
                {
                    if (values.Count >= minConstantsCount)
                        break;

                    if (!values.Contains(i))
                        values.Add(i);
                }
            }

            return values.OrderBy(c => c).ToList();
        }

        /// <summary>
        /// Picks string test values: the shared string constants plus null, the empty string, a
        /// space and "A". They are filtered by the virtual value when its state is set, and padded
        /// with growing runs of "A" when too few remain.
        /// </summary>
        private List<string> CollectStringConstants(
            List<string> expressionConstants,
            StringVirtualValue virtualValue,
            int minConstantsCount
        )
        {
            // Seed for the padding strings, which grow one character per loop step: "A", "AA",
            // "AAA" and so on.
            var value = "A";

            var values = new List<string>(expressionConstants);
            values.Add(null);
            values.Add(String.Empty);
            values.Add(" ");
            values.Add(value);

            values = values.Distinct().ToList();

            // An empty state leaves no candidates. An unknown state keeps every value, and a set
            // state keeps only values HasValue accepts.
            switch (virtualValue.State)
            {
                case VirtualState.Empty:
                    values.Clear();
                    break;

                case VirtualState.Set:
                    var valuesList = new List<string>(values.Count);

                    foreach (var c in values)
                    {
                        if (virtualValue.HasValue(c))
                            valuesList.Add(c);
                    }
                    values = valuesList;

                    // A set state with no listed values is padded with "A" runs. Excluded values
                    // are skipped, and the loop keeps growing the string until enough values
                    // exist.
                    if (virtualValue.Values.Count == 0)
                    {
                        while(values.Count < minConstantsCount)
                        {
                            if (!values.Contains(value) && !virtualValue.ExcludedValues.Contains(value))
                                values.Add(value);

                            value += "A";
                        }
                    }
                    break;

                // An unknown state accepts anything, so padding only skips strings that are
                // already present.
                case VirtualState.Unknown:
                    while (values.Count < minConstantsCount)
                    {
                        if (!values.Contains(value))
                            values.Add(value);

                        value += "A";
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }

            return values;
        }
    }
}
