/*
 * Computes the symbolic values that a syntax walker records for boolean operators, `??`, `as`,
 * `is`, prefix and postfix unary operators, null comparisons and `string.IsNullOrEmpty` calls.
 * Each visitor or helper reads the variable lists already stored in `Results` for its operands and
 * builds new cloned or combined variables for the enclosing expression. The `&&` and `||` helpers
 * pair variables that `Model` sees as the same node on both sides, merge each pair with the
 * value's own operator, and keep unpaired ones. Children must be visited before their parent so
 * that operand entries exist in `Results`. When nothing can be derived, a `DummyVariable` is
 * stored so the node still has an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using PostfixUnaryExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.PostfixUnaryExpressionSyntax;
using PrefixUnaryExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.PrefixUnaryExpressionSyntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
    {
        #region Boolean

        /// <summary>
        /// Builds the variables for `left &amp;&amp; right` into `listVirtualVariables`. Constant
        /// inputs are skipped everywhere. A non-constant variable tracked on both sides is merged
        /// with `AndOperator`. One tracked on only one side is copied unchanged, because both
        /// operands hold when the whole expression is true. For example, `x &gt; 0 &amp;&amp; x
        /// &lt; 10` yields one `x` whose value is the intersection of both ranges, while `a != null
        /// &amp;&amp; b != null` yields `a` and `b` as separate entries.
        /// </summary>
        private void LogicalAndExpressionBinaryExpression(BinaryExpressionSyntax node,
            List<IVirtualVariable> listVirtualVariables,
            List<IVirtualVariable> leftValues, List<IVirtualVariable> rightValues)
        {
            // Passes two predicates to the `FirstAncestorOrSelf` helper. The first looks for a
            // node whose parent, ignoring parentheses, is an argument. The second limits the walk
            // to binary, parenthesized and prefix-unary expressions inside `Root`. The parent of
            // the node found is then taken, again ignoring parentheses.
            var ExpressionKindBinaryExpressionResolving = 
                node.FirstAncestorOrSelf(anc => anc.ParentSkippingParenthesized().Kind() == SyntaxKind.Argument, 
                    anc => Root.Contains(anc) && (anc is BinaryExpressionSyntax ||
                           anc is ParenthesizedExpressionSyntax || anc is PrefixUnaryExpressionSyntax)).ParentSkippingParenthesized();

            // True when that parent lies outside `Root` or is not an `Argument`, that is, when the
            // `&&` is not used directly as a call argument.
            bool skipSpecialBooleanCase = !Root.Contains(ExpressionKindBinaryExpressionResolving)
                                          || !ExpressionKindBinaryExpressionResolving.IsKind(SyntaxKind.Argument);

            // `ProcessSpecialBooleanCase` runs only when `skipSpecialBooleanCase` is true.
            // Otherwise both special values stay null and the operand lists are used as they are.
            IVirtualVariable leftLogicalAndExpression = skipSpecialBooleanCase
                                               ? ProcessSpecialBooleanCase(node.Left, leftValues) : null;
            IVirtualVariable rightLogicalAndExpression = skipSpecialBooleanCase
                                                ? ProcessSpecialBooleanCase(node.Right, rightValues) : null;
            
            var leftVariables = new List<IVirtualVariable>(4);
            var rightVariables = new List<IVirtualVariable>(4);
            // When the left side produced a special-case value, `ResetIfChanged` is applied to the
            // right operand with that value before any pairing.
            if (leftLogicalAndExpression != null)
            {
                ResetIfChanged(node.Right, leftLogicalAndExpression);
            }
            for (int i = 0; i < leftValues.Count; i++)
            {
                if (leftValues[i].GetIsConstant())
                {
                    continue;
                }
                // A special-case value replaces every left entry. It is cloned on each iteration
                // so that no two result entries share one object.
                var leftVirtualVariable = leftLogicalAndExpression != null ? leftLogicalAndExpression.Clone(true) : leftValues[i];
                
                for (int j = 0; j < rightValues.Count; j++)
                {
                    if (rightValues[j].GetIsConstant())
                    {
                        continue;
                    }
                    var rightVirtualVariable = rightLogicalAndExpression != null ? rightLogicalAndExpression.Clone(true) : rightValues[j];
                    
                    // Pairing is by syntax node, judged through the semantic model, so two
                    // variables describing the same symbol on either side meet here.
                    if (VirtualValuesUtils.AreNodesEqual(Model, leftVirtualVariable.GetNode(), rightVirtualVariable.GetNode()))
                    {
                        var isAdded = false;
                        // Only variables of the same concrete type can be combined with
                        // `AndOperator`. Dummy placeholders carry no value and are never merged.
                        if (leftVirtualVariable.GetType() == rightVirtualVariable.GetType() && !(leftVirtualVariable is DummyVariable))
                        {
                            IVirtualVariable newVirtualVariable = VirtualValuesFactory.CreateVirtualVariable<IVirtualVariable, IVirtualValue>
                                (leftVirtualVariable, leftVirtualVariable.GetValue().AndOperator(rightVirtualVariable.GetValue()));
                            // The merged value takes the current contract expression, so later
                            // diagnostics point at the whole condition rather than at either
                            // operand.
                            newVirtualVariable.GetValue().SetContract(GetContractExpression(), ContractType.Expression);
                            listVirtualVariables.Add(newVirtualVariable);
                            isAdded = true;
                        }
                        
                        // A pair is recorded as matched only when a merged variable was actually
                        // added. Pairs of different types therefore also fall through to the
                        // unmatched loops below and are copied there.
                        if (isAdded)
                        {
                            leftVariables.Add(leftVirtualVariable);
                            rightVariables.Add(rightVirtualVariable);
                        }
                    }
                }
            }

            // Left variables with no merged counterpart are added as clones with their left-side
            // value kept, since in a true `&&` the left operand held.
            for (int i = 0; i < leftValues.Count; i++)
            {
                if (leftValues[i].GetIsConstant())
                {
                    continue;
                }
                var leftVirtualVariable = leftLogicalAndExpression != null ? leftLogicalAndExpression.Clone(true) : leftValues[i];
                if (VirtualValuesUtils.FindVirtualVariable(Model, leftVariables, leftVirtualVariable) == null)
                {
                    listVirtualVariables.Add(leftVirtualVariable.Clone(true));
                }
            }

            // Right variables are handled the same way. `SetIntermediateVariables` is also called,
            // with `false`, for every non-constant right entry. It receives the matched variable
            // when one exists, otherwise the right variable itself.
            for (int i = 0; i < rightValues.Count; i++)
            {
                if (rightValues[i].GetIsConstant())
                {
                    continue;
                }
                var rightVirtualVariable = rightLogicalAndExpression != null ? rightLogicalAndExpression.Clone(true) : rightValues[i];
                
                var foundedVariable = VirtualValuesUtils.FindVirtualVariable(Model, rightVariables, rightVirtualVariable);
                var setIntermediateVariableFor = default(IVirtualVariable);
                if (foundedVariable == null)
                {
                    listVirtualVariables.Add(rightVirtualVariable.Clone(true));
                    setIntermediateVariableFor = rightVirtualVariable;
                }
                else
                {
                    setIntermediateVariableFor = foundedVariable;
                }
                SetIntermediateVariables(setIntermediateVariableFor, node, false);
            }
        }

        /// <summary>
        /// Builds the variables for `left || right`. Unlike the `&amp;&amp;` path, special-case
        /// processing always runs for both operands. A variable tracked on both sides is merged
        /// with `OrOperator`. A variable constrained on only one side is widened to its type's
        /// default value, because the other operand may be the one that made the expression true.
        /// For example, in `a == null || b == null`, neither `a` nor `b` keeps its narrowed value.
        /// </summary>
        private void LogicalOrExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables,
            List<IVirtualVariable> leftVariabless, List<IVirtualVariable> rightVariables)
        {
            
            var leftLogicalOrExpression = ProcessSpecialBooleanCase(node.Left, leftVariabless);
            var rightLogicalOrExpression = ProcessSpecialBooleanCase(node.Right, rightVariables);
            var leftVariables = new List<IVirtualVariable>(4);
            var rightVarables = new List<IVirtualVariable>(4);

            for (int i = 0; i < leftVariabless.Count; i++)
            {
                if (leftVariabless[i].GetIsConstant())
                {
                    continue;
                }
                var leftVariable = leftLogicalOrExpression != null ? leftLogicalOrExpression.Clone(true) : leftVariabless[i];
                
                for (int j = 0; j < rightVariables.Count; j++)
                {
                    if (rightVariables[j].GetIsConstant())
                    {
                        continue;
                    }
                    var rightVariable = rightLogicalOrExpression != null ? rightLogicalOrExpression.Clone(true) : rightVariables[j];
                    
                    if (VirtualValuesUtils.AreNodesEqual(Model, leftVariable.GetNode(), rightVariable.GetNode()))
                    {
                        if (leftVariable.GetType() == rightVariable.GetType() && !(leftVariable is DummyVariable))
                        {
                            var newVirtualVariable = VirtualValuesFactory.CreateVirtualVariable<IVirtualVariable, IVirtualValue>
                                (leftVariable, leftVariable.GetValue().OrOperator(rightVariable.GetValue()));
                            listVirtualVariables.Add(newVirtualVariable);
                        }
                        // Here a node match is recorded even when no merged variable was built,
                        // because the types differed or the left side was a dummy. Such variables
                        // are then not re-added by the loops below.
                        leftVariables.Add(leftVariable);
                        rightVarables.Add(rightVariable);
                    }
                }
            }

            for (int i = 0; i < leftVariabless.Count; i++)
            {
                if (leftVariabless[i].GetIsConstant())
                {
                    continue;
                }
                var leftVariable = leftLogicalOrExpression != null ? leftLogicalOrExpression.Clone(true) : leftVariabless[i];
                var foundedVariable = VirtualValuesUtils.FindVirtualVariable(Model, leftVariables, leftVariable);
                var setIntermediateVariableFor = default(IVirtualVariable);
                if (foundedVariable == null)
                {
                    // The widened clone keeps the source's `Assigned` flag, OR-ed with its own,
                    // and its contract, so only the value is forgotten, not the assignment
                    // history.
                    var newVariable = leftVariable.CloneWithDefaultValue();
                    newVariable.GetValue().Assigned = leftVariable.GetValue().Assigned | newVariable.GetValue().Assigned;
                    newVariable.GetValue().SetContract(leftVariable.GetValue().ContractExpression, leftVariable.GetValue().ContractType);
                    listVirtualVariables.Add(newVariable);
                    setIntermediateVariableFor = leftVariable;
                }
                else
                {
                    setIntermediateVariableFor = foundedVariable;
                }
                // `SetIntermediateVariables` is called with `true` for every non-constant left
                // entry, receiving the matched variable when found, otherwise the left variable.
                SetIntermediateVariables(setIntermediateVariableFor, node, true);
            }
            
            for (int i = 0; i < rightVariables.Count; i++)
            {
                if (rightVariables[i].GetIsConstant())
                {
                    continue;
                }
                var rightVariable = rightLogicalOrExpression != null ? rightLogicalOrExpression.Clone(true) : rightVariables[i];
                
                var foundedVariable = VirtualValuesUtils.FindVirtualVariable(Model, rightVarables, rightVariable);
                if (foundedVariable == null)
                {
                    // Unmatched right variables are widened the same way as the left ones, but no
                    // intermediate variables are set for them.
                    var newVariable = rightVariable.CloneWithDefaultValue();
                    newVariable.GetValue().Assigned = rightVariable.GetValue().Assigned | newVariable.GetValue().Assigned;
                    newVariable.GetValue().SetContract(rightVariable.GetValue().ContractExpression, rightVariable.GetValue().ContractType);
                    listVirtualVariables.Add(newVariable);
                }
            }
            // When the left side is a single boolean known to be `false`, `false || r` equals `r`.
            // The full right list, constants included, is then appended as-is on top of the
            // entries added above.
            if (leftVariabless.Count == 1 && leftVariabless.First() is BooleanVariable booleanVariable 
                                          && booleanVariable.Value.State == VirtualState.Set && !booleanVariable.Value.Value)
            {
                listVirtualVariables.AddRange(rightVariables);
            }
        }

        /// <summary>
        /// Builds the variables for `left ?? right`. When the left side yields exactly one
        /// reference variable whose null state is known, the result follows the branch that
        /// actually runs. A throw or other jump on the right proves the left non-null. A right side
        /// whose references are all non-null makes the whole expression non-null. `ThrowVariables`
        /// collects throw-based facts for nodes that are not `Root`.
        /// </summary>
        private void CoalesceExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> resultVariables,
            List<IVirtualVariable> leftVariables, List<IVirtualVariable> rightVariables, bool isNegated)
        {
            var leftReferenceVariables = leftVariables.OfType<ReferenceVariable>().ToList();

            if (leftReferenceVariables.Count == 1)
            {
                var leftReferenceVariable = leftReferenceVariables.First();

                // Copies each source variable into the target list. An entry for the same node as
                // the left reference is replaced by a clone of that reference, with its value
                // adjusted by `nullUpdater`.
                void ProcessVariables(List<IVirtualVariable> sourceVariables,
                                      List<IVirtualVariable> targetVariables,
                                      Action<ReferenceVirtualValue> nullUpdater)
                {
                    foreach (var sourceVar in sourceVariables)
                    {
                        if (VirtualValuesUtils.AreNodesEqual(Model, sourceVar.GetNode(), leftReferenceVariable.Node))
                        {
                            var refVar = leftReferenceVariable.Clone();
                            nullUpdater(refVar.Value);
                            targetVariables.Add(refVar);
                        }
                        else
                        {
                            targetVariables.Add(sourceVar.Clone());
                        }
                    }
                }

                if (leftReferenceVariable.Value.State == VirtualState.Set)
                {
                    // The left operand is known null, so `??` yields the right operand. Right
                    // entries naming the left node get `SetConstant()` called on their value.
                    if (leftReferenceVariable.Value.IsNull == true)
                    {
                        ProcessVariables(rightVariables, resultVariables, newReferenceVirtualValue =>
                        {
                            newReferenceVirtualValue.SetConstant();
                        });
                    }
                    else if (leftReferenceVariable.Value.IsNull == false)
                    {
                        // The left operand is known non-null, so the right side is never
                        // evaluated. The left entries are copied with null excluded from the left
                        // reference.
                        ProcessVariables(leftVariables, resultVariables, newReferenceVirtualValue =>
                        {
                            newReferenceVirtualValue.ExcludeConstant(null, ContractType.Explicit);
                        });
                    }
                }

                if (!isNegated)
                {
                    // Reads the value of the first boolean variable on the right, if any, despite
                    // the variable's name.
                    var rightIsNull = rightVariables.OfType<BooleanVariable>().FirstOrDefault()?.Value;
                    // For a form like `r ?? false` taken as true, the `false` fallback cannot have
                    // produced the result. The left reference is therefore recorded as non-null,
                    // but only if no earlier branch added results.
                    if (rightIsNull?.State == VirtualState.Set && !rightIsNull.Value && !resultVariables.Any())
                    {
                        var resultReferenceVariable = leftReferenceVariable.Clone();
                        resultReferenceVariable.Value.ExcludeConstant(null, ContractType.Explicit);
                        resultVariables.Add(resultReferenceVariable);
                    }
                }
            }

            // Handles `x ?? throw ...` and other jumps. If the expression completes, the left
            // operand was not null. That fact is stored with a `Throw` contract pointing at the
            // jump expression.
            if (VirtualValuesUtils.IsJumpStatement(node.Right.SkipParenthesize().Kind(),
                                                   VirtualValuesUtils.JumpKind.AllJumps) && leftReferenceVariables.Any() &&
                !resultVariables.Any())
            {
                var throwVar = new ReferenceVariable(
                    node.Left,
                    null,
                    new ReferenceVirtualValue(
                        isNull: false,
                        contractExpression: node.Right.SkipParenthesize(),
                        contractType: ContractType.Throw));

                // At `Root` the fact becomes part of the result. Below `Root` it is accumulated
                // per node in `ThrowVariables`, creating the list on first use. Either way the
                // method returns before the final check.
                if (Root == node)
                {
                    resultVariables.Add(throwVar);
                }
                else if (ThrowVariables.ContainsKey(node))
                {
                    ThrowVariables[node].Add(throwVar);
                }
                else
                {
                    ThrowVariables.Add(node, new List<IVirtualVariable> { throwVar });
                }
                return;
            }
            
            var rightReferenceVariables = rightVariables.OfType<ReferenceVariable>();
            // If the right side has at least one reference variable and all of them are known
            // non-null, the whole `??` expression is non-null whichever branch runs. An empty
            // right side adds nothing.
            if (rightReferenceVariables.Any() && rightReferenceVariables.All(var => var.Value.IsNull == false))
            {
                resultVariables.Add(new ReferenceVariable(node, null, new ReferenceVirtualValue(
                    isNull: false,
                    contractExpression: node.Right,
                    contractType: ContractType.Explicit)));
            }
        }
        #endregion
        #region TypeExpression

        /// <summary>
        /// Derives the result of `expr as T` from each reference variable of the operand.
        /// Non-reference operand variables produce nothing. The new variable is keyed on the `as`
        /// node, keeps only origin and type annotations, and records an `AsCast` origin pointing
        /// back at the source value.
        /// </summary>
        private void AsExpressionBinaryExpression(BinaryExpressionSyntax node,
            List<IVirtualVariable> listVirtualVariables, bool negated, List<IVirtualVariable> leftVariables)
        {
            foreach (var left in leftVariables)
            {
                if (left is ReferenceVariable referenceVariable)
                {
                    var value = referenceVariable.Value;
                    var newValue = default(ReferenceVirtualValue);
                    
                    var rightInfo = Model.GetTypeSymbol(node.Right);
                    var leftInfo = Model.GetTypeSymbol(node.Left);
                    var valueTypeInfo = value.GetTypeInfo(rightInfo);
                    
                    // An operand already known to be null or potentially null keeps that state,
                    // because `as` on null yields null.
                    if (value.State == VirtualState.Set && value.isNullOrPotentialNull)
                    {
                        newValue = value.Clone(false);
                    }
                    else if ((valueTypeInfo == ObjectTypeInfo.Unknown
                              || valueTypeInfo == ObjectTypeInfo.NotType
                              || valueTypeInfo == ObjectTypeInfo.PossibleNot)
                             && !TypeUtils.IsEqualOrBaseType(rightInfo, leftInfo))
                    {
                        newValue = new ReferenceVirtualValue(NullState.PotentialNull, null,
                            ContractType.Explicit, value.Annotations.WhereOrEmpty(x => x is VariableAnnotation<OriginType> || x is TypeAnnotation));
                    }
                    else
                    {
                        // In every other case the null state of the result is left unknown.
                        newValue = new ReferenceVirtualValue(NullState.Unknown, null,
                            ContractType.Explicit, value.Annotations.WhereOrEmpty(x => x is VariableAnnotation<OriginType> || x is TypeAnnotation));
                    }
                    
                    // Access and null-check markers belong to the source expression, so they are
                    // cleared on the new value.
                    newValue.LastAccessNode = null;
                    newValue.LastNullCheck  = null;
                    newValue.AppendOrigin(node, OriginType.AsCast, value);
                    listVirtualVariables.Add(new ReferenceVariable(node, null, newValue, referenceVariable.IsConstant));
                }
            }
        }

        /// <summary>
        /// Derives the facts implied by `expr is X`. When `X` resolves to a type, each reference
        /// operand gains the type info `IsType`, or `NotType` when negated, and a successful
        /// non-negated test also excludes null. Otherwise `X` is treated as a value, and operand
        /// variables take or exclude the value of each right variable of the same concrete type. A
        /// right operand with no symbol produces no results.
        /// </summary>
        private void IsExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables,
                                                bool negated, List<IVirtualVariable> leftVariables, List<IVirtualVariable> rightVariables)
        {
            var rightSymbol = Model.GetSymbol(node.Right);
            if (rightSymbol == null)
            {
                return;
            }

            foreach (var left in leftVariables)
            {
                if (rightSymbol.Kind == SymbolKind.NamedType
                   || rightSymbol.Kind == SymbolKind.ArrayType
                   || rightSymbol.Kind == SymbolKind.DynamicType
                   || rightSymbol.Kind == SymbolKind.PointerType
                   || rightSymbol.Kind == SymbolKind.TypeParameter)
                {
                    if (left is ReferenceVariable refVar)
                    {
                        // The test is applied to a clone, so the operand's own value in `Results`
                        // is not changed.
                        var refValueNew = refVar.Value.Clone(false);
                        if (!negated)
                        {
                            // A true `is T` implies the operand was not null. A negated test
                            // proves nothing about null, so no null fact is set in that case.
                            refValueNew.ExcludeConstant(null, ContractType.Explicit);
                            refValueNew.SetContract(GetContractExpression(), ContractType.Explicit);
                        }
                        refValueNew.AppendTypeAnd(Model, node.Right, negated ? ObjectTypeInfo.NotType : ObjectTypeInfo.IsType);
                        listVirtualVariables.Add(new ReferenceVariable(refVar.Node, refVar.Owner, refValueNew, refVar.IsConstant));
                    }
                }
                else
                {
                    // Used for value patterns such as a constant or enum member. A match copies
                    // the right value into the left clone, and a negated test removes it instead.
                    foreach (var right in rightVariables)
                    {
                        if (right.GetType() == left.GetType())
                        {
                            var result = left.Clone();
                            if (negated)
                            {
                                result.GetValue().ExcludeConstant(right.GetValue());
                            }
                            else
                            {
                                result.GetValue().CopyFrom(right.GetValue());
                            }

                            listVirtualVariables.Add(result);
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Records the values of a prefix unary expression after visiting its operand. `!` passes
        /// the operand's variables through unchanged. `+`, `-`, `++` and `--` map only integer
        /// variables, so other operand variables are dropped. Any other operator, or an operand
        /// with no entry, leaves the list empty, and a `DummyVariable` is stored instead.
        /// </summary>
        public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
        {
            // When `GetConstant` returns true, the method stops here without visiting children or
            // adding its own entry.
            if (GetConstant(node))
            {
                return;
            }

            // Visiting children first fills `Results` for the operand, which the switch below
            // depends on.
            base.VisitPrefixUnaryExpression(node);
            var variables = new List<IVirtualVariable>();

            if (Results.ContainsKey(node.Operand))
            {
                var operandVariables = Results[node.Operand];
                switch (node.Kind())
                {
                    case SyntaxKind.LogicalNotExpression:
                        variables.AddRange(operandVariables);
                        break;
                    case SyntaxKind.UnaryPlusExpression:
                {
                    foreach (var variable in operandVariables)
                    {
                        if (variable is IntegerVariable integerVariable)
                        {
                            variables.Add(new IntegerVariable(integerVariable.Node, integerVariable.Owner,
                                +integerVariable.Value, integerVariable.IsConstant));
                        }
                    }

                    break;
                }
                    case SyntaxKind.UnaryMinusExpression:
                {
                    foreach (var variable in operandVariables)
                    {
                        if (variable is IntegerVariable integerVariable)
                        {
                            variables.Add(new IntegerVariable(integerVariable.Node, integerVariable.Owner,
                                -integerVariable.Value, integerVariable.IsConstant));
                        }
                    }

                    break;
                }
                    case SyntaxKind.PreIncrementExpression:
                {
                    foreach (var variable in operandVariables)
                    {
                        if (variable is IntegerVariable integerVariable)
                        {
                            // The increment is expressed as integer-value arithmetic with a
                            // constant `1`. For an operand known to be `4`, `++x` is recorded as
                            // `5`.
                            var newValue = new IntegerVirtualValue(SpecialType.System_Byte);
                            newValue.SetConstant(BigInteger.One, null, ContractType.Explicit);
                            variables.Add(new IntegerVariable(integerVariable.Node, integerVariable.Owner,
                                integerVariable.Value + newValue, integerVariable.IsConstant));
                        }
                    }

                    break;
                }
                    case SyntaxKind.PreDecrementExpression:
                {
                    foreach (var variable in operandVariables)
                    {
                        if (variable is IntegerVariable integerVariable)
                        {
                            var newValue = new IntegerVirtualValue(SpecialType.System_Byte);
                            newValue.SetConstant(BigInteger.One, null, ContractType.Explicit);
                            variables.Add(new IntegerVariable(integerVariable.Node, integerVariable.Owner,
                                integerVariable.Value - newValue, integerVariable.IsConstant));
                        }
                    }

                    break;
                }
                }
            }

            if (variables.Count == 0)
            {
                variables.Add(new DummyVariable(node, null, new DummyVirtualValue()));
            }

            Results.Add(node, variables);
        }

        /// <summary>
        /// Records the values of a postfix unary expression. `x++` and `x--` evaluate to the
        /// operand's value before the change, so integer variables are cloned unchanged. The
        /// null-forgiving `x!` has no runtime effect, so every operand variable is cloned. Any
        /// other case falls back to a `DummyVariable`.
        /// </summary>
        public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
        {
            if (GetConstant(node))
            {
                return;
            }

            base.VisitPostfixUnaryExpression(node);
            var variables = new List<IVirtualVariable>();

            if (Results.ContainsKey(node.Operand))
            {
                var operandVariables = Results[node.Operand];
                switch (node.Kind())
                {
                    case SyntaxKind.PostDecrementExpression:
                    case SyntaxKind.PostIncrementExpression:
                    {
                        foreach (var variable in operandVariables)
                        {
                            if (variable is IntegerVariable integerVariable)
                            {
                                variables.Add(integerVariable.Clone());
                            }
                        }

                        break;
                    }
                    case SyntaxKind.SuppressNullableWarningExpression:
                    {
                        foreach (var variable in operandVariables)
                        {
                            variables.Add(variable.Clone());
                        }

                        break;
                    }
                }
            }

            if (variables.Count == 0)
            {
                variables.Add(new DummyVariable(node, null, new DummyVirtualValue()));
            }

            Results.Add(node, variables);
        }

        /// <summary>
        /// Builds the variables that hold when `expression` is compared with null. Every result
        /// gets the current contract expression. Non-reference variables are cloned unchanged, and
        /// a dummy is returned when nothing is tracked.
        /// </summary>
        private List<IVirtualVariable> CompareWithNull(ExpressionSyntax expression, bool negated, bool isReferenceEquals)
        {
            var variables = new List<IVirtualVariable>(1);
            if (Results.ContainsKey(expression))
            {
                foreach (var variable in Results[expression])
                {
                    if (variable is ReferenceVariable referenceVariable)
                    {
                        var referenceVariableClone = referenceVariable.Clone();
                        // A negated comparison, such as `x != null` being true, excludes null from
                        // the reference.
                        if (negated)
                        {
                            referenceVariableClone.Value.ExcludeConstant(null, ContractType.Explicit);
                        }
                        else if (isReferenceEquals && referenceVariable.Value.State != VirtualState.NullCondition)
                        {
                            referenceVariableClone.Value.SetConstant();
                        }

                        referenceVariableClone.Value.SetContract(GetContractExpression(), ContractType.Explicit);
                        variables.Add(referenceVariableClone);
                    }
                    else
                    {
                        variables.Add(variable.Clone());
                    }
                }
            }

            if (variables.Count == 0)
            {
                variables.Add(new DummyVariable(expression, null, new DummyVirtualValue()));
            }

            return variables;
        }

        /// <summary>
        /// Detects a `string.IsNullOrEmpty` call and appends any boolean or argument facts it can
        /// derive to `values`. The list is appended to, never replaced. Returns true when either
        /// the argument narrowing or the result analysis below produced something.
        /// </summary>
        private bool ProcessIsNullOrEmpty(InvocationExpressionSyntax node, ref List<IVirtualVariable> values)
        {
            var additionalVariables = new List<IVirtualVariable>();
            bool isNullOrEmptyCall = false;
            if (node.IsIsNullOrEmpty())
            {
                bool isNegated = IsNegated(node);
                // Argument narrowing runs when the call is not the direct operand of a binary
                // expression, or when that expression is `&`, `&&`, `|` or `||`.
                if (!(node.ParentSkippingCasts() is BinaryExpressionSyntax)
                    || node.ParentSkippingCasts().Kind() == SyntaxKind.BitwiseAndExpression
                    || node.ParentSkippingCasts().Kind() == SyntaxKind.LogicalAndExpression
                    || node.ParentSkippingCasts().Kind() == SyntaxKind.BitwiseOrExpression
                    || node.ParentSkippingCasts().Kind() == SyntaxKind.LogicalOrExpression)
                {
                    isNullOrEmptyCall = GetIsNullOrEmptyArgumentValues(node, additionalVariables, isNegated);
                }

                // If the argument is known null, or is exactly the empty string, the call is true.
                // If every possible value is non-empty while null is excluded, the call is false.
                // isNegated flips both results.
                if (node.ArgumentList.Arguments.Any())
                {
                    if (Results.ContainsKey(node.ArgumentList.Arguments.First().Expression))
                    {
                        var arg = Results[node.ArgumentList.Arguments.First().Expression];

                        var referenceVariables = arg.OfType<ReferenceVariable>();

                        // A conclusion is drawn only when the argument has exactly one reference
                        // variable. With several possible reference states, nothing is concluded
                        // here.
                        if (referenceVariables.Count() == 1)
                        {
                            var var = referenceVariables.First().Value;
                            if (var.IsNull == true)
                            {
                                additionalVariables.Add(VirtualValuesUtils.GetVariableForValue(
                                    new BooleanVirtualValue(!isNegated, null, ContractType.Explicit), node));
                                isNullOrEmptyCall = true;
                            }
                            else if (var.IsNull == false)
                            {
                                // The string values are consulted only when exactly one string
                                // variable is tracked for the argument.
                                var stringVars = arg.OfType<StringVariable>();
                                if (stringVars.Count() == 1)
                                {
                                    var val = stringVars.First().Value;
                                    if (val.Values.Count == 1 && val.Values.First() == string.Empty)
                                    {
                                        additionalVariables.Add(VirtualValuesUtils.GetVariableForValue(
                                            new BooleanVirtualValue(!isNegated, null, ContractType.Explicit), node));
                                        isNullOrEmptyCall = true;
                                    }
                                    else if (val.Values.Count > 0 && val.Values.All(x => !string.IsNullOrEmpty(x)))
                                    {
                                        additionalVariables.Add(VirtualValuesUtils.GetVariableForValue(
                                            new BooleanVirtualValue(isNegated, null, ContractType.Explicit), node));
                                        isNullOrEmptyCall = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Facts from both the argument narrowing and the result analysis are appended
            // together, after both steps have run.
            if (additionalVariables.Count != 0)
            {
                values.AddRange(additionalVariables);
            }

            return isNullOrEmptyCall;
        }
    }
}
