/*
 * Models the results of annotated library calls as virtual values for the analysis.
 * CheckAnnotaionVisitInvocationExpression reads the method annotation for a call. It then checks
 * the annotation's namespace, class, method and return-value flags to build integer, string or
 * reference variables, and collects them into annotatedValues. Helpers refine particular calls:
 * Path.Combine for emptiness and whitespace, String.IndexOf/IndexOfAny by exact evaluation or
 * start-index clipping, *OrDefault queries by the receiver's known element count, and taint or
 * sensitive-data origins. The helpers share the semantic Model and take the innermost container
 * from Containers.Last() when looking up argument values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.TypeUtils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
    {
        /// <summary>
        /// Returns false when the call has no annotation; otherwise returns whether at least one
        /// variable was collected. The Random.Next branch returns early, so the generic
        /// return-value handling further down never runs for that call.
        /// </summary>
        public bool CheckAnnotaionVisitInvocationExpression(InvocationExpressionSyntax node, out List<IVirtualVariable> annotatedValues)
        {
            var annotation = Model.GetMethodAnnotation(node);
            // The list is created before the null check so the out parameter is assigned on every
            // path, including the false return.
            annotatedValues = new List<IVirtualVariable>();
            if (annotation == null)
                return false;

            // Path.Combine does not return here; its result variable is added and the generic
            // annotation handling below still runs.
            if (annotation.NamespaceName == "System.IO" && annotation.ClassName == "Path" && annotation.MethodName == "Combine")
            {
                StringVariable resultVariable;
                EvaluatePathCombine(node, out resultVariable);
                annotatedValues.Add(resultVariable);
            }

            // The annotation must list parameters, so a parameterless Next falls through to the
            // generic handling.
            if (annotation.NamespaceName == "System" && annotation.ClassName == "Random"
                && annotation.MethodName == "Next" && annotation.Arguments.Count > 0)
            {
                if (node.ArgumentList?.Arguments.Count > 0)
                {
                    // This implicit lower bound of 0 is used only for the one-argument form
                    // Next(max); its Int64 type also becomes the result type in that case.
                    var minValue = new IntegerVirtualValue(SpecialType.System_Int64);
                    minValue.SetConstant(0);

                    // With two arguments the first is the minimum and the second the maximum; with
                    // one argument that argument is the maximum.
                    var hasMinArgument = node.ArgumentList.Arguments.Count > 1;

                    var arguments = node.ArgumentList.Arguments;
                    var minArgument = hasMinArgument
                        ? VirtualValuesUtils.GetOrCreateIntegerVirtualValue(
                            Model, Containers.Last(), arguments[0].Expression, _cancellationToken
                        )
                        : minValue;

                    var maxArgument = VirtualValuesUtils.GetOrCreateIntegerVirtualValue(
                        Model, Containers.Last(), arguments[hasMinArgument ? 1 : 0].Expression, _cancellationToken
                    );

                    // The maximum is exclusive, so the upper bound is the max argument's upper
                    // bound minus one. For example, Next(5, 10) with constant arguments gives
                    // 5..9, and Next(10) gives 0..9. The low bound counts as precise only when an
                    // explicit minimum is given and its lower bound is precise.
                    var virtualVariable = new IntegerVirtualValue(minArgument.Type);
                    virtualVariable.SetRange(
                        minArgument.GetMinBound(), maxArgument.GetMaxBound() - 1,
                        hasMinArgument && minArgument.IsInPreciseRange(minArgument.GetMinBound()),
                        maxArgument.IsInPreciseRange(maxArgument.GetMinBound())
                    );
                    // The early return skips the generic return-value annotations below.
                    annotatedValues.Add(new IntegerVariable(node, null, virtualVariable));
                    return true;
                }
            }


            // This type symbol is reused for the reference/nullable checks and for choosing the
            // integer type of an annotated minimum.
            var retTypeSmb = Model.GetTypeSymbol(node);
            // A deferred query's result is marked with the call that built it.
            if (annotation.DefferedCollectionProcessing && retTypeSmb.IsReferenceTypeOrNullable())
            {
                // A deferred query's result is modelled as a not-null reference; the utilization
                // event records the call node so later uses can be tied back to the lazy
                // evaluation.
                var lazyResult = new ReferenceVirtualValue(false);
                lazyResult.AppendUtilizationEvent(node, UtilizationEventType.LazyLinqCallResult, node, null);
                annotatedValues.Add(new ReferenceVariable(node, null, lazyResult));
            }

            // Without a return-value annotation, only the Path.Combine result or a lazy query
            // result can be in the list.
            if (annotation.ReturnValue == null)
                return annotatedValues.Any();

            // MinValue holds the bound in Item1 and whether that bound is precise in Item2.
            var minValueAnnotation = annotation.ReturnValue.MinValue;
            if (minValueAnnotation != null)
            {
                var retTypeSpecialType = retTypeSmb.GetSpecialType();
                // A non-integer return type falls back to Int32 so the annotated minimum can still
                // be expressed as an integer range.
                if (!retTypeSpecialType.IsIntegerType())
                    retTypeSpecialType = SpecialType.System_Int32;

                var virtualVariable = new IntegerVirtualValue(retTypeSpecialType);
                // The range runs from the annotated minimum to the type's own maximum, with the
                // upper end imprecise. For example, an Int32 return annotated with minimum -1
                // gives -1..int.MaxValue before any refinement below.
                virtualVariable.SetRange(
                    new System.Numerics.BigInteger(minValueAnnotation.Item1),
                    virtualVariable.GetMaxBound(),
                    minValueAnnotation.Item2,
                    false
                );

                if (annotation.NamespaceName == "System" && annotation.ClassName == "String"
                    && annotation.MethodName == "IndexOf")
                {
                    // Tries to compute the exact index, or else clips the non-negative part of the
                    // range to the start index.
                    EvaluateStringIndexOf(node, virtualVariable);
                }
                else if (annotation.NamespaceName == "System" && annotation.ClassName == "String"
                    && annotation.MethodName == "IndexOfAny")
                {
                    // For IndexOfAny, the second argument is treated as a start index only when it
                    // is an Int32.
                    if (node.ArgumentList?.Arguments.Count > 1)
                    {
                        var arguments = node.ArgumentList.Arguments;
                        var argumentNode = arguments[1].Expression;
                        if (Model.GetTypeSymbol(argumentNode).GetSpecialType() == SpecialType.System_Int32)
                        {
                            var startIndex = VirtualValuesUtils.GetOrCreateIntegerVirtualValue(
                                Model, Containers.Last(), argumentNode, _cancellationToken
                            );
                            EvaluateIndexOfFromStartIndex(virtualVariable, startIndex);
                        }
                    }
                }

                // The variable is added after refinement, so the list carries the narrowed range.
                annotatedValues.Add(new IntegerVariable(node, null, virtualVariable));
            }

            // Because this is an else-if, a call that can return a default null never also gets
            // the not-null marker, even if IsNotNull is set.
            if (annotation.ReturnValue.IsCanReturnDefaultNullValue && retTypeSmb.IsReferenceTypeOrNullable())
            {
                CheckAndSetDefaultAnnotation(node, annotatedValues);
            }
            else if (annotation.ReturnValue.IsNotNull)
            {
                annotatedValues.Add(new ReferenceVariable(node, null, new ReferenceVirtualValue(false)));
            }

            // Taint and sensitive-data annotations are independent, so both can be attached to the
            // same call.
            if (annotation.ReturnValue.TaintedDataSource)
            {
                SetTaintAnnotationsForAnnotatedInvocationRetValue(node, retTypeSmb, annotatedValues);
            }

            if (annotation.ReturnValue.MayContainSensitiveData)
            {
                SetSensitiveAnnotationsForAnnotatedInvocationRetValue(node, retTypeSmb, annotatedValues);
            }

            return annotatedValues.Any();
        }

        /// <summary>
        /// Marks the call's result as a tainted-data source whose origin is the call node. For a
        /// string return both checks can match, so a reference variable and a string variable are
        /// each added with their own annotation instance.
        /// </summary>
        void SetTaintAnnotationsForAnnotatedInvocationRetValue(InvocationExpressionSyntax node, ITypeSymbol retTypeSmb, List<IVirtualVariable> annotatedValues)
        {
            if (retTypeSmb.IsReferenceTypeOrNullable())
            {
                var refVar = new ReferenceVariable(node, null, new ReferenceVirtualValue());
                refVar.Value.AddVariableAnnotation(new TaintedDataSourceVariableAnnotation()
                    .AppendOrigin(node, OriginType.TaintedDataSource));
                annotatedValues.Add(refVar);
            }
            if (retTypeSmb?.SpecialType == SpecialType.System_String)
            {
                var strVar = new StringVariable(node, null, new StringVirtualValue());
                strVar.Value.AddVariableAnnotation(new TaintedDataSourceVariableAnnotation()
                    .AppendOrigin(node, OriginType.TaintedDataSource));
                annotatedValues.Add(strVar);
            }
        }

        /// <summary>
        /// Works like the taint helper but attaches a sensitive-data annotation with a
        /// SensitiveDataSource origin.
        /// </summary>
        void SetSensitiveAnnotationsForAnnotatedInvocationRetValue(InvocationExpressionSyntax node, ITypeSymbol retTypeSmb, List<IVirtualVariable> annotatedValues)
        {
            if (retTypeSmb.IsReferenceTypeOrNullable())
            {
                var refVar = new ReferenceVariable(node, null, new ReferenceVirtualValue());
                refVar.Value.AddVariableAnnotation(new SensitiveDataVariableAnnotation()
                    .AppendOrigin(node, OriginType.SensitiveDataSource));
                annotatedValues.Add(refVar);
            }
            if (retTypeSmb?.SpecialType == SpecialType.System_String)
            {
                var strVar = new StringVariable(node, null, new StringVirtualValue());
                strVar.Value.AddVariableAnnotation(new SensitiveDataVariableAnnotation()
                    .AppendOrigin(node, OriginType.SensitiveDataSource));
                annotatedValues.Add(strVar);
            }
        }
        
        /// <summary>
        /// Adds a potentially-null result for a default-returning call unless the receiver's known
        /// element count rules the default out.
        /// </summary>
        private void CheckAndSetDefaultAnnotation(InvocationExpressionSyntax node, List<IVirtualVariable> annotatedValues)
        {
            var bodyNode = node.Expression as MemberAccessExpressionSyntax;
            var listNode = bodyNode?.Expression;
            List<SyntaxNode> bodyArray;
            SyntaxTokenList modifiers;
            ConstructorInitializerSyntax baseInitializer;
            var lambda = VirtualValuesUtils.GetBodyForExpression(Model, node, false, out bodyArray, out modifiers, out baseInitializer);
            // When GetBodyForExpression finds a body for the call, no default-null variable is
            // added.
            if (lambda != null)
                return;

            // Only parameterless member calls such as list.FirstOrDefault() are checked. A
            // predicate argument could still yield the default on a non-empty collection.
            if (listNode != null && node.ArgumentList?.Arguments.Any() == false)
            {
                // The receiver's tracked reference value is found by comparing nodes by value, and
                // its Count range holds what is known about the element count.
                var listReferenceV = Container.ReferenceVariables.FirstOrDefault(x =>
                    SyntaxNodeUtils.AreNodesTheSameVariable(Model, x.Node, listNode, NodesComparrisonOptions.CompareByValueAlways, null, null, true))?.Value;
                var checkedContainerNonZeroSize = listReferenceV?.Count;
                if (checkedContainerNonZeroSize != null)
                {
                    var methodName = bodyNode.Name.Identifier.Text;
                    // If the collection is known to have at least one element, FirstOrDefault and
                    // LastOrDefault return an element, so nothing is added. For example, a Count
                    // range of 1..100 skips the null result.
                    if (checkedContainerNonZeroSize.GetMinBound() > 0)
                    {
                        if (methodName.Contains("FirstOrDefault") || methodName.Contains("LastOrDefault"))
                            return;
                    }
                    // SingleOrDefault is only settled when the count is exactly 1..1.
                    if (checkedContainerNonZeroSize.GetMinBound() == 1 && checkedContainerNonZeroSize.GetMaxBound() == 1
                        && methodName.Contains("SingleOrDefault"))
                    {
                        return;
                    }
                }
            }

            // The PotentialNull value records the call as its origin, so a later dereference can
            // be traced back to this call.
            var refVarVirtualValue = new ReferenceVirtualValue(NullState.PotentialNull);
            refVarVirtualValue.AppendOrigin(node, OriginType.DefaultNullValue);
            annotatedValues.Add(new ReferenceVariable(node, null, refVarVirtualValue));
        }

        /// <summary>
        /// Computes the exact result of String.IndexOf when the receiver and the arguments each
        /// resolve to a single known value. Otherwise it falls back to start-index clipping. Any
        /// unsupported shape leaves resultValue unchanged.
        /// </summary>
        private void EvaluateStringIndexOf(InvocationExpressionSyntax node, IntegerVirtualValue resultValue)
        {
            // Only member calls are handled, because the receiver string is taken from the left
            // side of the member access.
            var callerNode = (node?.Expression as MemberAccessExpressionSyntax)?.Expression;
            if (callerNode == null)
                return;

            var container = Containers.Last();
            StringVirtualValue callerValue = VirtualValuesUtils.GetOrCreateStringVirtualValue(
                Model, container, callerNode, _cancellationToken
            );
            
            var args = node?.ArgumentList?.Arguments.ToList();
            // Only calls with one to four arguments are evaluated.
            if (args == null || args.Count == 0 || args.Count > 4)
                return;
            
            IVirtualValue firstArgValue = null;
            IntegerVirtualValue secondArgValue = null;
            IntegerVirtualValue thirdArgValue = null;
            ExpressionSyntax comparisonArgNode = null;
            
            // Arguments are classified by position and type. Position 0 is the searched value,
            // position 1 is a start index or comparison, position 2 is a count or comparison, and
            // position 3 is a comparison.
            for(int i = 0; i < args.Count; ++i)
            {
                var exprNode = args[i].Expression;
                var exprTypeSymbol = Model.GetTypeSymbol(exprNode);
                var specialType = exprTypeSymbol.GetSpecialType();

                switch (i)
                {
                    case 0: // find this
                    {
                        // A char argument is tracked as an integer value holding its code.
                        if (specialType == SpecialType.System_Char)
                            firstArgValue = VirtualValuesUtils.GetOrCreateIntegerVirtualValue(Model, container,
                                exprNode, _cancellationToken);
                        else if (specialType == SpecialType.System_String)
                            firstArgValue = VirtualValuesUtils.GetOrCreateStringVirtualValue(Model, container,
                                exprNode, _cancellationToken);
                        break;
                    }
                    case 1:
                    {
                        if ((exprTypeSymbol != null
                             && exprTypeSymbol.TypeKind == TypeKind.Enum
                             && exprTypeSymbol.Name == nameof(StringComparison)))
                        {
                            comparisonArgNode = exprNode;
                        }
                        else if (specialType == SpecialType.System_Int32)
                        {
                            secondArgValue = VirtualValuesUtils.GetOrCreateIntegerVirtualValue(Model, container,
                                exprNode, _cancellationToken);
                        }

                        break;
                    }
                    case 2:
                    {
                        if (exprTypeSymbol != null
                            && exprTypeSymbol.TypeKind == TypeKind.Enum
                            && exprTypeSymbol.Name == nameof(StringComparison))
                        {
                            comparisonArgNode = exprNode;
                        }
                        else if (specialType == SpecialType.System_Int32)
                        {
                            thirdArgValue = VirtualValuesUtils.GetOrCreateIntegerVirtualValue(Model, container,
                                exprNode, _cancellationToken);
                        }

                        break;
                    }
                    case 3:
                    {
                        if (exprTypeSymbol != null
                            && exprTypeSymbol.TypeKind == TypeKind.Enum
                            && exprTypeSymbol.Name == nameof(StringComparison))
                        {
                            comparisonArgNode = exprNode;
                        }

                        break;
                    }
                }
            }
            
            // Exact evaluation needs a single known receiver string and start/count values that
            // are each one single-point range. In any other case only clipping is done; with no
            // start argument, secondArgValue is null and the helper changes nothing.
            if (callerValue.State != VirtualState.Set || callerValue.Values.Count != 1
                || (secondArgValue != null && (secondArgValue.GetRanges().Count != 1
                    || secondArgValue.GetRanges().FirstOrDefault().High != secondArgValue.GetRanges().FirstOrDefault().Low))
                || (thirdArgValue != null && (thirdArgValue.GetRanges().Count != 1
                    || thirdArgValue.GetRanges().FirstOrDefault().High != thirdArgValue.GetRanges().FirstOrDefault().Low)))
            {
                EvaluateIndexOfFromStartIndex(resultValue, secondArgValue);
                return;
            }

            if (thirdArgValue != null)
            {
                var count = thirdArgValue.GetRanges();
                // A count beyond int.MaxValue cannot be passed to string.IndexOf, so evaluation
                // stops.
                if (count.Count() != 1 || count.First().High > int.MaxValue)
                    return;
            }

            var currentString = callerValue.Values.First();
            // A receiver value known to be null is not evaluated.
            if (currentString == null)
                return;

            // If the first argument is neither a char nor a string, searchedValue stays null.
            // string.IndexOf then throws, and the catch below leaves the result unchanged.
            string searchedValue = null;
            if (firstArgValue is StringVirtualValue stringFirstArg)
            {
                if (stringFirstArg.Values.Count != 1)
                    return;
                searchedValue = stringFirstArg.Values.First();
            }
            else if (firstArgValue is IntegerVirtualValue intFirstArg)
            {
                var ranges = intFirstArg.GetRanges();
                // A char is usable only as a single point no larger than char.MaxValue. It is then
                // turned into a one-character string, so a char search and a string search share
                // the same calls below.
                if (ranges.Count != 1 || ranges.First().High != ranges.First().Low || ranges.First().High > char.MaxValue)
                    return;
                searchedValue = new string((char)intFirstArg.GetRanges().First().High, 1);
            }

            try
            {
                // Ordinal applies only when a comparison argument exists but cannot be resolved. A
                // call without one uses the overloads that take no comparison.
                var comparisonType = StringComparison.Ordinal;
                if (comparisonArgNode != null)
                {
                    // A literal member access such as StringComparison.OrdinalIgnoreCase is
                    // resolved by its member name. An unknown name makes Enum.Parse throw, and the
                    // catch handles it.
                    var memberAccess = comparisonArgNode as MemberAccessExpressionSyntax;
                    if (memberAccess != null)
                    {
                        string typeName = memberAccess.Name.GetNormalizedText();
                        comparisonType = (StringComparison)Enum.Parse(typeof(StringComparison), typeName);
                    }
                    else
                    {
                        // For any other expression, a tracked integer variable with a single-point
                        // value is matched to the enum field whose constant equals that value.
                        var enumType = Model.GetTypeSymbol(comparisonArgNode);
                        if (enumType != null)
                        {
                            var argVar = VirtualValuesUtils.FindVirtualVariable<IntegerVariable>(
                                Model, container.IntegerVariables, comparisonArgNode
                            );

                            IntegerRange? argValueRange = argVar != null
                                ? argVar.Value.GetRanges().FirstOrDefault()
                                : (IntegerRange?)null;

                            if (argVar?.Value.State == VirtualState.Set
                                && argValueRange.HasValue)
                            {
                                // A default range is treated as carrying no information.
                                if (argValueRange.Value != default(IntegerRange))
                                {
                                    if (argValueRange.Value.Low == argValueRange.Value.High)
                                    {
                                        var enumMember = enumType.GetMembers()
                                            .Where(member => member.Kind == SymbolKind.Field)
                                            .OfType<IFieldSymbol>().FirstOrDefault(
                                                member => member.ConstantValue is int &&
                                                          (long)(int)member.ConstantValue == argValueRange.Value.Low
                                            );
                                        if (enumMember != null)
                                            comparisonType = (StringComparison)Enum.Parse(
                                                typeof(StringComparison),
                                                enumMember.Name
                                            );
                                    }

                                    
                                }
                            }
                        }
                    }
                }

                int indexOf;
                // The overload is chosen to match which arguments the call supplied, so the
                // computed index matches the real call's overload.
                if (secondArgValue != null && thirdArgValue != null && comparisonArgNode != null)
                {
                    indexOf = currentString.IndexOf(
                        searchedValue,
                        (int)secondArgValue.GetRanges().First().High,
                        (int)thirdArgValue.GetRanges().First().High,
                        comparisonType
                    );
                }
                else if (secondArgValue != null && comparisonArgNode != null)
                {
                    indexOf = currentString.IndexOf(
                        searchedValue,
                        (int)secondArgValue.GetRanges().First().High,
                        comparisonType
                    );
                }
                else if (secondArgValue != null && thirdArgValue != null)
                {
                    indexOf = currentString.IndexOf(
                        searchedValue,
                        (int)secondArgValue.GetRanges().First().High,
                        (int)thirdArgValue.GetRanges().First().High
                    );
                }
                else if (secondArgValue != null)
                {
                    indexOf = currentString.IndexOf(
                        searchedValue,
                        (int)secondArgValue.GetRanges().First().High
                    );
                }
                else if (comparisonArgNode != null)
                {
                    indexOf = currentString.IndexOf(
                        searchedValue,
                        comparisonType
                    );
                }
                else
                {
                    indexOf = currentString.IndexOf(
                        searchedValue
                    );
                }


                // The computed index becomes a single precise point. For example, a receiver of
                // "abc" searched for "c" gives 2..2.
                resultValue.SetRange(indexOf, indexOf, true, true);
            }
            catch (Exception)
            {
                // A start or count out of range, a null search value or a failed enum parse leaves
                // the annotated range as it was.
                return;
            }
        }

        /// <summary>
        /// Removes from resultValue the non-negative indexes below the start index, because a match
        /// cannot be found before the start; negative ranges, which stand for "not found", are
        /// kept. For example, a result of -1..int.MaxValue with a start of 3..3 becomes -1..-1 and
        /// 3..int.MaxValue.
        /// </summary>
        private static void EvaluateIndexOfFromStartIndex(IntegerVirtualValue resultValue, IntegerVirtualValue startIndex)
        {
            // Nothing changes when the start is unknown or its upper bound is at most 0, since a
            // start of 0 excludes no index.
            if (startIndex?.State == VirtualState.Set && startIndex.GetMaxBound() > 0)
            {
                // The first range reaching zero or above supplies the start; a range that
                // includes zero is treated as start 0.
                var startRange = startIndex.GetRanges().First(range => range.High >= 0);
                // The start used is the lowest non-negative value of the first range reaching
                // zero, so clipping never removes an index the start might still allow.
                var startIndexValue = startRange.Low > 0 ? startRange.Low : 0;
                var newValues = new List<IntegerRange>();
                var resultRanges = resultValue.GetRanges();
                foreach (var range in resultRanges)
                {
                    // Ranges that are wholly negative cannot collide with the start index and are
                    // kept as they are.
                    if (range.High < 0)
                    {
                        newValues.Add(range);
                        continue;
                    }

                    if (range.Low < 0 && range.High > 0)
                    {
                        // When a range that crosses zero ends below the start, only its negative
                        // part survives. Otherwise it is split at -1 and resumes at the start.
                        if (range.High < startIndexValue)
                            newValues.Add(new IntegerRange(range.Low, -1, range.IsLowPrecise, range.IsHighPrecise));
                        else
                        {
                            newValues.Add(new IntegerRange(range.Low, -1, range.IsLowPrecise, true));
                            newValues.Add(new IntegerRange(
                                startIndexValue, range.High, startIndex.IsInPreciseRange(startIndexValue),
                                range.IsHighPrecise));
                        }
                    }
                    else if (range.Low > 0 && range.Low < startIndexValue)
                        newValues.Add(new IntegerRange(
                            startIndexValue, range.High, startIndex.IsInPreciseRange(startIndexValue),
                            range.IsHighPrecise));
                    else
                    {
                        newValues.Add(range);
                        continue;
                    }
                }

                // The list returned by GetRanges is rewritten in place instead of going through
                // SetRange.
                resultRanges.Clear();
                resultRanges.AddRange(newValues);
            }
        }
        
        /// <summary>
        /// Models only whether the Path.Combine result can be null, empty or whitespace, not its
        /// content. The result starts as an unconstrained string.
        /// </summary>
        private void EvaluatePathCombine(InvocationExpressionSyntax node, out StringVariable resultVariable)
        {
            resultVariable = new StringVariable(node, null, new StringVirtualValue());
            var container = Containers.Last();
            var variables = new List<StringVariable>();

            foreach (var argument in node.ArgumentList.Arguments)
            {
                // Each argument adds the string variables tracked for it; an argument with none
                // adds nothing.
                var vars = GetVirtualVariables(argument.Expression, true, false, true).OfType<StringVariable>();

                if (vars.Any())
                    variables.AddRange(vars);
            }

            // If any argument has a known value that is neither null nor empty, the combined path
            // is excluded from being null or empty.
            if (variables.Any(argVar => argVar.Value.Values.Any(val => !string.IsNullOrEmpty(val))))
            {
                resultVariable.Value.ExcludeConstant(string.Empty);
                resultVariable.Value.ExcludeConstant(null);
            }
            else
            {
                // Otherwise each exclusion is inherited on its own. For example, one argument
                // known to be non-null is enough to make the result non-null.
                if (variables.Any(argVar => argVar.Value.ExcludedValues.Any(val => val == null)))
                {
                    resultVariable.Value.ExcludeConstant(null);
                }

                if (variables.Any(argVar => argVar.Value.ExcludedValues.Any(val => val == string.Empty)))
                {
                    resultVariable.Value.ExcludeConstant(string.Empty);
                }
            }

            // A single argument that is known non-whitespace, or that has a non-whitespace known
            // value, makes the whole result non-whitespace.
            if (variables.Any(argVar => argVar.Value.NotAWhitespace
                                        || argVar.Value.Values.Any(val => !string.IsNullOrWhiteSpace(val))))
            {
                resultVariable.Value.NotAWhitespace = true;
            }
        }
    }
}
