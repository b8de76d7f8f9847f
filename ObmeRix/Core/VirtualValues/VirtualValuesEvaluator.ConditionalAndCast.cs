/*
 * Adds handlers for conditional (?:), parenthesized, cast, checked and throw expressions to the
 * syntax-walking evaluator. Each handler visits its children first, then records a list of virtual
 * variables for the node in the shared Results map, which is keyed by syntax node. The conditional
 * handler has a separate evaluator split the current container into true and false states, pushes
 * each onto Containers while its branch is visited, and then picks or merges the branch results. A
 * throw on the right of a null-coalescing operator records non-null copies of the left operand in
 * ThrowVariables, and a helper turns comparisons against IsNullOrEmpty or IsNullOrWhiteSpace calls
 * into argument values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
    {
        #region Methods

        public override void VisitConditionalExpression(ConditionalExpressionSyntax node)
        {
            // The first element of Containers is the state before the condition; both the branch
            // split and the later static evaluation of the condition start from it.
            VirtualValuesContainer sourceContainer = Containers.First();

            // A separate evaluator, built over just the condition, derives the states that hold
            // when the condition is true and when it is false.
            VirtualValuesEvaluator conditionEvaluator = new VirtualValuesEvaluator(Model, node.Condition, sourceContainer, _cancellationToken);

            Tuple<VirtualValuesContainer, VirtualValuesContainer> trueAndFalseContainers = conditionEvaluator.GetTrueAndFalseContainersInternal(false, false, true, true, true, false);

            // Item1 holds the state in which the condition is true, and Item2 the state in which
            // it is false.
            VirtualValuesContainer whenTrueContainer = trueAndFalseContainers.Item1;
            VirtualValuesContainer whenFalseContainer = trueAndFalseContainers.Item2;

            // This walker visits the condition itself, so the condition's own results and events
            // are recorded alongside the branches.
            node.Condition.Accept(this);

            // Each branch is visited with its narrowed container on top, so in x != null ?
            // x.Length : 0 the true branch sees x as non-null. Popping right after each visit
            // returns the stack to its earlier depth.
            Containers.Push(whenTrueContainer);
            node.WhenTrue.Accept(this);
            Containers.Pop();
            Containers.Push(whenFalseContainer);
            node.WhenFalse.Accept(this);
            Containers.Pop();

            // If the true branch produced nothing, the conditional gets no result.
            if (!Results.ContainsKey(node.WhenTrue))
            {
                return;
            }
            // When the false branch is a jump such as a throw expression, the true branch's
            // variables become the result. Each is cloned and given a Throw contract tied to the
            // false branch, and the clones keep the true branch's own entries unchanged. If
            // SelectOrNull returns null, an empty list is stored instead.
            if (VirtualValuesUtils.IsJumpStatement(node.WhenFalse.SkipParenthesize().Kind(), VirtualValuesUtils.JumpKind.AllJumps))
            {
                List<IVirtualVariable> trueResult = Results[node.WhenTrue];
                Results.Add(node, trueResult.SelectOrNull((throwVar) =>
                {
                    var clone = throwVar.Clone();
                    clone.GetValue().SetContract(node.WhenFalse.SkipParenthesize(), ContractType.Throw);
                    return clone;
                }) ?? new List<IVirtualVariable>());
                return;
            }
            // Without a result for the false branch there is nothing to pick or merge.
            if (!Results.ContainsKey(node.WhenFalse))
            {
                return;
            }

            List<IVirtualVariable> whenTrueResult = Results[node.WhenTrue];
            List<IVirtualVariable> whenFalseResult = Results[node.WhenFalse];

            // This tries to decide the condition from the source state. A known value selects one
            // branch's list wholesale.
            BooleanVirtualValuesEvaluator conditionalEvaluator = new BooleanVirtualValuesEvaluator(Model, node.Condition, sourceContainer, false, false, _cancellationToken);
            bool? result = conditionalEvaluator.Evaluate();

            if (result.HasValue)
            {
                if (result.Value)
                {
                    Results.Add(node, whenTrueResult);
                }
                else
                {
                    Results.Add(node, whenFalseResult);
                }
            }
            else
            {
                // With the condition unknown, every pair of variables of the same kind is merged
                // with the value's | operator, and the merged variable is constant only if both
                // inputs are. Two integer results per branch give four merged variables; pairs of
                // different kinds add nothing.
                List<IVirtualVariable> resultVariables = new List<IVirtualVariable>();

                foreach (var trueVar in whenTrueResult)
                {
                    foreach (var falseVar in whenFalseResult)
                    {
                        if (trueVar is BooleanVariable trueBoolVar && falseVar is BooleanVariable falseBoolVar)
                        {
                            resultVariables.Add(new BooleanVariable(node, null, trueBoolVar.Value | falseBoolVar.Value, trueVar.GetIsConstant() && falseVar.GetIsConstant()));
                        }
                        if (trueVar is IntegerVariable trueIntVar && falseVar is IntegerVariable falseIntVar)
                        {
                            resultVariables.Add(new IntegerVariable(node, null, trueIntVar.Value | falseIntVar.Value, trueVar.GetIsConstant() && falseVar.GetIsConstant()));
                        }
                        if (trueVar is StringVariable trueStrVar && falseVar is StringVariable falseStrVar)
                        {
                            resultVariables.Add(new StringVariable(node, null, trueStrVar.Value | falseStrVar.Value, trueVar.GetIsConstant() && falseVar.GetIsConstant()));
                        }
                        if (trueVar is ReferenceVariable trueRefVar && falseVar is ReferenceVariable falseRefVar)
                        {
                            resultVariables.Add(new ReferenceVariable(node, null, trueRefVar.Value | falseRefVar.Value, trueVar.GetIsConstant() && falseVar.GetIsConstant()));
                        }
                    }
                }

                // When the conditional is awaited directly, ignoring parentheses, the merged list
                // is stored under the await expression rather than the conditional.
                if (node.ParentSkippingParenthesized() is AwaitExpressionSyntax awaitExpression && !Results.ContainsKey(node))
                {
                    Results.Add(awaitExpression, resultVariables);
                    return;
                }
                Results.Add(node, resultVariables);
            }
        }

        /// <summary>
        /// Results, throw variables and intermediate values of the inner expression are copied
        /// under the parenthesized node, so lookups on either node give the same entries.
        /// </summary>
        public override void VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            base.VisitParenthesizedExpression(node);

            if (Results.ContainsKey(node.Expression))
            {
                Results.Add(node, Results[node.Expression]);
            }
            if (ThrowVariables.ContainsKey(node.Expression))
            {
                ThrowVariables.Add(node, ThrowVariables[node.Expression]);
            }
            if (IntermediateValues.ContainsKey(node.Expression))
            {
                IntermediateValues.Add(node, IntermediateValues[node.Expression]);
            }
        }

        /// <summary>
        /// Casts produce one output variable per input variable, stored under the cast node.
        /// </summary>
        public override void VisitCastExpression(CastExpressionSyntax node)
        {
            base.VisitCastExpression(node);
            if (Results.ContainsKey(node.Expression))
            {
                List<IVirtualVariable> results = new List<IVirtualVariable>(Results[node.Expression].Count);
                foreach (IVirtualVariable variable in Results[node.Expression])
                {
                    if (variable is IntegerVariable integer)
                    {
                        // An integer gets a new value typed by the cast's target special type,
                        // filled from the source value; for example, (byte)x yields a value typed
                        // as byte. Node, owner and constancy carry over from the source variable.
                        IntegerVirtualValue resValue = new IntegerVirtualValue(Model.GetTypeSymbol(node).GetSpecialType());
                        resValue.CopyFrom(integer.Value);
                        results.Add(new IntegerVariable(integer.Node, integer.Owner, resValue, integer.IsConstant));
                    }
                    else
                    {
                        if (variable is ReferenceVariable reference)
                        {
                            // A reference passes through unchanged but records an explicit-cast
                            // utilization event. The event holds a clone of the reference's
                            // current value as a snapshot.
                            reference.Value.AppendUtilizationEvent(node, UtilizationEventType.ExplisitCast, node, variable.GetValue().Clone());
                        }
                        results.Add(variable);
                    }
                }
                Results.Add(node, results);
            }
        }

        /// <summary>
        /// A checked expression does not change the value, so it takes on its inner expression's
        /// results as they are.
        /// </summary>
        public override void VisitCheckedExpression(CheckedExpressionSyntax node)
        {
            base.VisitCheckedExpression(node);
            if (Results.ContainsKey(node.Expression))
            {
                Results.Add(node, Results[node.Expression]);
            }
        }

        /// <summary>
        /// The helper does nothing unless at least one side has a boolean variable and neither side
        /// has more than one.
        /// </summary>
        private void ProcessIsNullOrEmptyOrWhitespaceBinary(BinaryExpressionSyntax node, SyntaxKind kind, List<IVirtualVariable> resultVariables, List<IVirtualVariable> leftVars, List<IVirtualVariable> rightVars)
        {
            IEnumerable<BooleanVariable> leftBoolVars = leftVars.OfType<BooleanVariable>();
            IEnumerable<BooleanVariable> rightBoolVars = rightVars.OfType<BooleanVariable>();

            if (leftBoolVars.Count() > 1 || rightBoolVars.Count() > 1 || !leftBoolVars.Any() && !rightBoolVars.Any())
            {
                return;
            }

            List<(InvocationExpressionSyntax, BooleanVariable)> boolVariablesWithNodes = new List<(InvocationExpressionSyntax, BooleanVariable)>();
            // Each operand that is an IsNullOrEmpty or IsNullOrWhiteSpace call is paired with the
            // single boolean from the other side. If both operands are such calls, each one is
            // paired independently.
            if (node.Left.IsIsNullOrEmpty() || node.Left.IsIsNullOrWhiteSpace())
            {
                if (rightBoolVars.Any())
                {
                    boolVariablesWithNodes.Add((node.Left as InvocationExpressionSyntax, rightBoolVars.First()));
                }
            }
            if (node.Right.IsIsNullOrEmpty() || node.Right.IsIsNullOrWhiteSpace())
            {
                if (leftBoolVars.Any())
                {
                    boolVariablesWithNodes.Add((node.Right as InvocationExpressionSyntax, leftBoolVars.First()));
                }
            }

            foreach (var boolVarWithNode in boolVariablesWithNodes)
            {
                // Booleans whose state is not Set are skipped.
                if (boolVarWithNode.Item2.Value.State == VirtualState.Set)
                {
                    bool value;
                    switch (kind)
                    {
                        // Tracing it: for == with a Set true on the other side, false is passed
                        // on, and for != the boolean's own value is passed.
                        case SyntaxKind.EqualsExpression:
                            value = !boolVarWithNode.Item2.Value.Value;
                            break;
                        case SyntaxKind.NotEqualsExpression:
                            value = boolVarWithNode.Item2.Value.Value;
                            break;
                        // Only == and != are accepted; any other kind throws, so callers must pass
                        // one of those two.
                        default:
                            {
                                throw new ArgumentException("Unsupported expression kind.");
                            }
                    }

                    // The call's own method chooses the helper that derives values for its
                    // argument, and those go into resultVariables.
                    if (boolVarWithNode.Item1.IsIsNullOrEmpty())
                    {
                        GetIsNullOrEmptyArgumentValues(boolVarWithNode.Item1, resultVariables, value);
                    }
                    else if (boolVarWithNode.Item1.IsIsNullOrWhiteSpace())
                    {
                        GetIsNullOrWhitespaceArgumentValues(boolVarWithNode.Item1, resultVariables, value);
                    }
                }
            }
        }

        public override void VisitThrowExpression(ThrowExpressionSyntax node)
        {
            base.VisitThrowExpression(node);

            var parent = node.ParentSkippingParenthesized();
            // Only a throw that forms the right operand of ??, once parentheses are skipped, is
            // handled. It is skipped when the left operand is the evaluator's StopNode or has no
            // result.
            if (parent.Kind() == SyntaxKind.CoalesceExpression && parent is BinaryExpressionSyntax parentCoalesceBinary)
            {
                if (Results.ContainsKey(parentCoalesceBinary.Left)
                && parentCoalesceBinary.Right.SkipParenthesize() == node
                && StopNode != parentCoalesceBinary.Left)
                {
                    List<IVirtualVariable> memberResults = Results[parentCoalesceBinary.Left];
                    List<IVirtualVariable> resultVariables = new List<IVirtualVariable>();

                    IEnumerable<ReferenceVariable> refMemberResults = memberResults.OfType<ReferenceVariable>();

                    if (refMemberResults.Any())
                    {
                        foreach (ReferenceVariable refVar in refMemberResults)
                        {
                            // References whose nullness is false or unknown are cloned. A null
                            // constant is then excluded from each clone, with a Throw contract at
                            // this throw node, because past the ?? the left side cannot be null.
                            if (refVar.Value.IsNull != true)
                            {
                                ReferenceVariable copyVar = refVar.Clone();
                                copyVar.Value.ExcludeConstant(
                                    new ReferenceVirtualValue(true, null, ContractType.Explicit, null, null),
                                    node,
                                    ContractType.Throw);
                                resultVariables.Add(copyVar);
                            }
                        }

                        // The non-null copies are stored under the coalesce expression, and
                        // entries already there are extended with AddRange.
                        ThrowVariables.AddOrUpdate(parent, resultVariables, (oldVal, newVal) => oldVal.AddRange(newVal));

                        // The right operand gets a single dummy result, so both operands of the
                        // coalesce have entries in Results. Nothing is recorded when the left
                        // operand has no reference variables.
                        Results.Add(parentCoalesceBinary.Right, new List<IVirtualVariable>() { new DummyVariable(node, null, new DummyVirtualValue()) });
                    }

                }
            }
        }

        #endregion
    }
}
