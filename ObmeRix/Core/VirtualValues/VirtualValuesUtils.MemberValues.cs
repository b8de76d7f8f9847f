/*
 * Tracks how C# assignments change the abstract values that a flow analysis keeps for booleans,
 * integers, strings and references, and links those values to the local or parameter that owns a
 * member. ProccessAssignmentContainer is the entry point: it evaluates the right side into a value
 * of each kind that fits the left side's type, invokes preAssignmentCallback, and then stores,
 * widens or resets the left side's value in the shared VirtualValuesContainer. It then pushes the
 * new values into the owner's member table through AppendMemberValues and records utilization
 * events for annotated properties through AppendInterproceduralAnnotations. The remaining helpers
 * build variables or list value types from a node's type, copy member values between owners and
 * members, and decide which nodes may own or be members.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// The right side is always evaluated before preAssignmentCallback runs and before anything
        /// is stored, so it sees the state from before the assignment; in x = x + 1 the old value
        /// of x is read. The type checks below are independent ifs, so one left side can pass more
        /// than one of them, and each matching branch adds its stored value to virtualValues for
        /// AppendMemberValues at the end.
        /// </summary>
        public static void ProccessAssignmentContainer(AssignmentExpressionSyntax assignment, VirtualValuesContainer container, SemanticModelAdapter model,
                                                       List<ExpressionSyntax> assignedLoopVariables, CancellationToken cancellationToken, Action preAssignmentCallback)
        {
            // typeAssignment can be null when the left side's symbol or type is not resolved; the
            // block near the end resets matching variables in that case.
            ITypeSymbol typeAssignment = model.GetSymbol(assignment.Left).
                                               GetTypeSymbol();
            SpecialType specialTypeAssignment = typeAssignment.GetSpecialType();
            ExpressionSyntax right = assignment.Right;
            // This type is read before right may be replaced below, so in a chained assignment it
            // is the type of the whole inner assignment.
            ITypeSymbol typeValueToSet = model.GetTypeSymbol(right);
            List<IVirtualValue> virtualValues = new List<IVirtualValue>();

            // In a chained assignment a = b = c, the value is read from b, the left side of the
            // inner assignment, instead of from the inner assignment node.
            if (right.Kind() == SyntaxKind.SimpleAssignmentExpression)
            {
                if (right is AssignmentExpressionSyntax assignmentExpression)
                    right = assignmentExpression.Left;
            }

            // For a deconstruction such as (a, b) = ..., every virtual variable found for each
            // tuple element is reset to its default, because this method does not track values
            // element by element.
            if (assignment.Left is TupleExpressionSyntax tupleExpressionSyntax)
            {
                foreach (ArgumentSyntax argument in tupleExpressionSyntax.Arguments)
                { 
					var variables = FindVirtualVariables(model, container.AllVariables, argument.Expression);
                    foreach (var variable in variables)
                        variable.GetValue().ResetToDefault();                
                }
            }

            if (specialTypeAssignment == SpecialType.System_Boolean)
            {
                // The stored value for the left side is fetched or created in the container and
                // marked as assigned before the right side is evaluated.
                BooleanVirtualValue boolVirtualValueStored = GetOrCreateBooleanVirtualValue(model, container, assignment.Left, cancellationToken);
                virtualValues.Add(boolVirtualValueStored);
                boolVirtualValueStored.Assigned = true;

                BooleanVirtualValuesEvaluator booleanEvaluator = new BooleanVirtualValuesEvaluator(model, right, container, true, true, cancellationToken);

                // A null result means the evaluator could not settle the right side to true or
                // false.
                bool? boolVirtualValue = booleanEvaluator.Evaluate();

                preAssignmentCallback.Invoke();

                // Only a plain assignment of a known boolean stores a constant; compound forms
                // such as &= or |=, and unknown right sides, reset the value to default.
                if (boolVirtualValue != null && assignment.Kind() == SyntaxKind.SimpleAssignmentExpression)
                {
                    bool bodyMayNotBeExecuted = false;
                    // Inside a loop, a right side that is not a compile-time constant and that
                    // matches one of the expressions in assignedLoopVariables resets the value, so
                    // no constant is stored for it.
                    if (assignment.IsInsideLoop())
                    {
                        var constantValue = model.GetConstantValue(right);
                        if (!constantValue.HasValue)
                        {
                            foreach (var expression in assignedLoopVariables)
                            {
                                if (AreNodesEqual(model, right, expression))
                                {
                                    bodyMayNotBeExecuted = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (bodyMayNotBeExecuted)
                    {
                        boolVirtualValueStored.ResetToDefault();
                    }
                    else
                    {
                        // The constant and its contract both point at this assignment as an
                        // explicit contract.
                        boolVirtualValueStored.SetConstant(boolVirtualValue.Value, null, ContractType.Explicit);
                        boolVirtualValueStored.SetContract(assignment, ContractType.Explicit);
                    }
                }
                else
                {
                    boolVirtualValueStored.ResetToDefault();
                }
            }

            // Integer branch: the stored value holds a range, and inside loops it is widened so
            // that it covers every iteration rather than one step.
            if (specialTypeAssignment.IsIntegerType())
            {
                IntegerVirtualValue intPriorVirtualValue = GetOrCreateIntegerVirtualValue(model, container, assignment.Left, cancellationToken);
                virtualValues.Add(intPriorVirtualValue);
                intPriorVirtualValue.Assigned = true;

                IntegerVirtualValue intVirtualValue = null;
                bool isSimplifiedAssignment = false;

                // Inside a loop, x = x + e, x = x - e and x = e + x are reduced to the step e so
                // that they can be handled like += and -=; e - x is not reduced because
                // subtraction is not commutative.
                if (right.IsKindEqual(SyntaxKind.AddExpression, SyntaxKind.SubtractExpression))
                {
                    if (assignment.IsInsideLoop())
                    {
                        ExpressionSyntax simplifiedExpression = null;

                        // This cast cannot fail, because the kind was checked to be an add or
                        // subtract expression just above.
                        var binaryAssignmentExpression = (BinaryExpressionSyntax)right;

                        if (SyntaxNodeUtils.AreNodesTheSameVariable(
                            model,
                            assignment.Left,
                            binaryAssignmentExpression.Left,
                            SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        {
                            simplifiedExpression = binaryAssignmentExpression.Right;
                        }
                        else if (binaryAssignmentExpression.IsKind(SyntaxKind.AddExpression) &&
                                 SyntaxNodeUtils.AreNodesTheSameVariable(
                                    model,
                                    assignment.Left,
                                    binaryAssignmentExpression.Right,
                                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        {
                            simplifiedExpression = binaryAssignmentExpression.Left;
                        }

                        if (simplifiedExpression != null)
                        {
                            // From here intVirtualValue holds only the step's range, not the range
                            // of the whole right side.
                            intVirtualValue = GetIntegerVirtualValue(model, container, simplifiedExpression, true, cancellationToken);
                            isSimplifiedAssignment = true;
                        }
                    }
                }

                if (intVirtualValue is null)
                {
                    // Used when no reduction applied: outside loops, for other right-side shapes,
                    // or when neither operand is the assigned variable.
                    intVirtualValue = GetIntegerVirtualValue(model, container, right, true, cancellationToken);
                }

                preAssignmentCallback.Invoke();

                switch (assignment.Kind())
                {
                    // A reduced x = x + e falls through to the same handling as x += e.
                    case SyntaxKind.SimpleAssignmentExpression when right.IsKind(SyntaxKind.AddExpression) && isSimplifiedAssignment:
                    case SyntaxKind.AddAssignmentExpression:
                        // In a loop the step may be applied any number of times, so a step that
                        // can be negative stretches the lower bound to the type's minimum and a
                        // positive step stretches the upper bound to its maximum.
                        if (assignment.IsInsideLoop())
                        {
                            if (intVirtualValue.GetMinBound() < 0)
                                intPriorVirtualValue.ExpandToMinValue();
                            if (intVirtualValue.GetMaxBound() > 0)
                                intPriorVirtualValue.ExpandToMaxValue();
                            // With a constant step outside a for header and a defined prior value,
                            // one bound is then tightened again; with prior minimum 0 and constant
                            // step 1, the minimum is restricted to 0 + 1 = 1.
                            if (intVirtualValue.IsConstant && !assignment.IsInsideForDeclaration() && !intPriorVirtualValue.Undefined())
                            {
                                if (intVirtualValue.GetMinBound() < 0)
                                    intPriorVirtualValue.RestrictMaxBound(intPriorVirtualValue.GetMaxBound() + intVirtualValue.GetMinBound());
                                if (intVirtualValue.GetMaxBound() > 0)
                                    intPriorVirtualValue.RestrictMinBound(intPriorVirtualValue.GetMinBound() + intVirtualValue.GetMaxBound());
                            }
                        }
                        else
                        {
                            // Outside a loop the step is applied once, using the range addition of
                            // the two values.
                            intPriorVirtualValue.CopyFrom(intPriorVirtualValue + intVirtualValue);
                        }
                        break;
                    case SyntaxKind.SimpleAssignmentExpression when right.IsKind(SyntaxKind.SubtractExpression) && isSimplifiedAssignment:
                    case SyntaxKind.SubtractAssignmentExpression:
                        // Mirror of the add case: a negative step can raise the value without
                        // limit, and a positive step can lower it without limit.
                        if (assignment.IsInsideLoop())
                        {
                            if (intVirtualValue.GetMinBound() < 0)
                                intPriorVirtualValue.ExpandToMaxValue();
                            if (intVirtualValue.GetMaxBound() > 0)
                                intPriorVirtualValue.ExpandToMinValue();
                            if (intVirtualValue.IsConstant && !assignment.IsInsideForDeclaration() && !intPriorVirtualValue.Undefined())
                            {
                                // Subtracting a constant -3 restricts the minimum to the prior
                                // minimum - (-3), and subtracting a constant 2 from a prior
                                // maximum of 10 restricts the maximum to 10 - 2 = 8.
                                if (intVirtualValue.GetMinBound() < 0)
                                    intPriorVirtualValue.RestrictMinBound(intPriorVirtualValue.GetMinBound() - intVirtualValue.GetMinBound());
                                if (intVirtualValue.GetMaxBound() > 0)
                                    intPriorVirtualValue.RestrictMaxBound(intPriorVirtualValue.GetMaxBound() - intVirtualValue.GetMaxBound());
                            }
                        }
                        else
                        {
                            // Outside a loop the step is applied once, using the range subtraction
                            // of the two values.
                            intPriorVirtualValue.CopyFrom(intPriorVirtualValue - intVirtualValue);
                        }
                        break;
                    case SyntaxKind.SimpleAssignmentExpression:
                        // In a loop, a non-constant right side is widened to the type's limit on
                        // each side where it goes past the prior range; with prior [0, 10] and
                        // right [5, 20], the upper bound 20 exceeds 10 and becomes the type
                        // maximum, while the lower bound 5 is kept.
                        if (assignment.IsInsideLoop())
                        {
                            var constantValue = model.GetConstantValue(right);
                            if (!constantValue.HasValue)
                            {
                                if (intVirtualValue.GetMinBound() < intPriorVirtualValue.GetMinBound())
                                    intVirtualValue.ExpandToMinValue();
                                if (intVirtualValue.GetMaxBound() > intPriorVirtualValue.GetMaxBound())
                                    intVirtualValue.ExpandToMaxValue();

                                intPriorVirtualValue.CopyFrom(intVirtualValue);
                            }
                            else
                            {
                                // A compile-time constant is stored as it is, even inside a loop.
                                intPriorVirtualValue.CopyFrom(intVirtualValue);
                            }
                        }
                        else
                        {
                            intPriorVirtualValue.CopyFrom(intVirtualValue);
                        }
                        break;
                    default:
                        // Other compound operators, such as *=, /= or shifts, reset the value to
                        // default because no range arithmetic is applied for them.
                        intPriorVirtualValue.ResetToDefault();
                        break;
                }

                // A contract copied from the right side is kept; the assignment becomes the
                // contract only when none was copied.
                if (intPriorVirtualValue.ContractExpression is null)
                    intPriorVirtualValue.SetContract(assignment, ContractType.Explicit);

                // A ComparedToZero annotation is dropped once zero lies outside the new range, for
                // example after the value becomes [1, 5].
                if (intPriorVirtualValue.ContainsAnnotation(UtilizationEventType.ComparedToZero) && !intPriorVirtualValue.IsInRange(0))
                    intPriorVirtualValue.RemoveAnnotations(UtilizationEventType.ComparedToZero);
            }

            if (specialTypeAssignment is SpecialType.System_String)
            {
                // String branch: it follows the boolean rules, but it copies the whole evaluated
                // string value instead of a constant.
                StringVirtualValue stringPriorVirtualValue = GetOrCreateStringVirtualValue(model, container, assignment.Left, cancellationToken);
                virtualValues.Add(stringPriorVirtualValue);
                stringPriorVirtualValue.Assigned = true;

                StringVirtualValue stringVirtualValue = GetStringVirtualValue(model, container, right, true, cancellationToken);

                preAssignmentCallback.Invoke();

                // Compound string assignments such as += reset the value, because they are not
                // evaluated here.
                if (assignment.Kind() == SyntaxKind.SimpleAssignmentExpression)
                {
                    bool bodyMayNotBeExecuted = false;
                    if (assignment.IsInsideLoop())
                    {
                        var constantValue = model.GetConstantValue(right);
                        if (!constantValue.HasValue)
                        {
                            foreach (var expression in assignedLoopVariables)
                            {
                                if (AreNodesEqual(model, right, expression))
                                {
                                    bodyMayNotBeExecuted = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (bodyMayNotBeExecuted)
                    {
                        stringPriorVirtualValue.ResetToDefault();
                    }
                    else
                    {
                        stringPriorVirtualValue.CopyFrom(stringVirtualValue);
                    }
                }
                else
                {
                    stringPriorVirtualValue.ResetToDefault();
                }

                if (stringPriorVirtualValue.ContractExpression is null)
                    stringPriorVirtualValue.SetContract(assignment, ContractType.Explicit);
            }

            // assignment for reference types
            if (typeAssignment.IsReferenceTypeOrNullable())
            {
                // Access and null-check tracking for the left side is cleared before it receives a
                // new value, so earlier checks do not carry over to it.
                ResetLastAccessAndLastNullCheckNode(model, assignment.Left, container);

                ReferenceVirtualValue refenceVirtualValue = GetOrCreateReferenceVirtualValue(model, container, assignment.Left, cancellationToken);

                virtualValues.Add(refenceVirtualValue);
                // ReAssigned is set only here, for reference values, in addition to Assigned.
                refenceVirtualValue.Assigned = refenceVirtualValue.ReAssigned = true;

                ReferenceVirtualValue refenceVirtualValueToSet = GetReferenceVirtualValue(model, container, right, true, cancellationToken);

                preAssignmentCallback.Invoke();

                if (refenceVirtualValueToSet.State == VirtualState.Unknown &&
                    typeAssignment.IsNullable() &&
                    !typeValueToSet.IsReferenceTypeOrNullable())
                {
                    // it means nullable value type is assigned
                    // we create new handmade not nullable refenceVirtualValue, so that we can
                    // properly create virtual value in VirtualState.Default
                    refenceVirtualValueToSet = new ReferenceVirtualValue(isNull: false,
                                                                    contractExpression: refenceVirtualValueToSet.ContractExpression,
                                                                    contractType: refenceVirtualValueToSet.ContractType);
                }

                // our struct are not known so far
                // we actually may get to here (eg. virtual value may be in null check state)
                if (refenceVirtualValueToSet.State != VirtualState.Set &&
                    right is ConditionalAccessExpressionSyntax)
                {
                    // The value produced by a conditional access is kept in a null-condition state
                    // with unknown nullness, unless it was already resolved to Set.
                    refenceVirtualValueToSet = new ReferenceVirtualValue(VirtualState.NullCondition, NullState.Unknown, null, ContractType.Explicit);
                }

                if (assignment.Kind() == SyntaxKind.SimpleAssignmentExpression)
                {
                    bool bodyMayNotBeExecuted = false;
                    // The same loop rule as in the boolean and string branches applies: a
                    // non-constant right side that matches a loop-assigned expression resets the
                    // left side's value.
                    if (assignment.IsInsideLoop())
                    {
                        var constantValue = model.GetConstantValue(right);
                        if (!constantValue.HasValue)
                        {
                            foreach (var expression in assignedLoopVariables)
                            {
                                if (AreNodesEqual(model, right, expression))
                                {
                                    bodyMayNotBeExecuted = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (bodyMayNotBeExecuted)
                    {
                        refenceVirtualValue.ResetToDefault();
                    }
                    else
                    {
                        refenceVirtualValue.CopyFrom(refenceVirtualValueToSet);

                        // Only locals and parameters keep member tables, so when the target is
                        // anything else, such as a field or property, the member values copied
                        // from the right side are dropped.
                        if (!IsValidOwnerForMemberContainingValue(model, assignment.Left))
                            refenceVirtualValue.ResetMemberValues();
                    }
                }
                else
                {
                    TaintAnnotation taintAnnotationToReset = null;
                    // For += the taint of the right side is carried over, or the left side's own
                    // taint if the right side has none; all other compound operators leave the
                    // value reset without taint.
                    if (assignment.IsKind(SyntaxKind.AddAssignmentExpression))
                        taintAnnotationToReset = refenceVirtualValueToSet.GetTaintAnnotation() ?? refenceVirtualValue.GetTaintAnnotation();

                    refenceVirtualValue.ResetToDefault();

                    // save taint annotation on the left
                    if (taintAnnotationToReset != null)
                        refenceVirtualValue.AppendTaintAnnotation(taintAnnotationToReset.Site, taintAnnotationToReset.SanitizationType);
                }

                if (refenceVirtualValue.ContractExpression is null)
                    refenceVirtualValue.SetContract(assignment, ContractType.Explicit);

                // handling taint propagation for relation properties
                if (refenceVirtualValue.GetTaintAnnotation() is TaintAnnotation taintAnnotation &&
                    assignment.Left is MemberAccessExpressionSyntax memberAccessExpression &&
                    model.TryGetSymbol(memberAccessExpression, out IPropertySymbol memberAccessSymbol))
                {
                    // When the assigned property is annotated as a property-to-object taint
                    // relation, the taint is also added to the object that owns the property, so
                    // obj.Prop = tainted marks obj.
                    var annotation = model.GetPropertyAnnotation(memberAccessSymbol);
                    if (annotation?.IsPropertyToObjectTaintRelation ?? false)
                    {
                        GetOrCreateReferenceVirtualValue(model, container, memberAccessExpression.Expression, CancellationToken.None)
                            .AppendTaintAnnotation(taintAnnotation.OriginatingNode, taintAnnotation.SanitizationType);
                    }
                }
            }

            // When the left side's type could not be resolved, every container variable whose node
            // equals the left side is reset, since none of the typed branches ran.
            if (typeAssignment is null)
            {
                foreach (var virtualVariable in container)
                {
                    if (AreNodesEqual(model, virtualVariable.GetNode(), assignment.Left))
                        virtualVariable.GetValue().ResetToDefault();
                }
            }

            // This runs after every branch so that the owner's member table receives the final
            // stored values.
            AppendMemberValues(model, virtualValues, container, assignment.Left);

            AppendInterproceduralAnnotations(assignment, model, container, cancellationToken);
        }

        /// <summary>
        /// Collects taint annotations on the right if left is marked as LDAPInjectionTarget
        /// </summary>
        private static void AppendInterproceduralAnnotations(AssignmentExpressionSyntax node, SemanticModelAdapter model, VirtualValuesContainer container, CancellationToken cancellationToken)
        {
            // Only property assignments through a member access whose property has a containing
            // type and an annotation are checked; other assignments add no events.
            if (node.Left is MemberAccessExpressionSyntax propertyAccess && model.TryGetSymbol(propertyAccess, out IPropertySymbol property) && property.ContainingType is not null)
            {
                var annotation = model.GetPropertyAnnotation(property);
                if (annotation is null)
                    return;

                if (annotation.LdapInjectionTaget)
                {
                    // the safest and the fastest way to collect taint annotations is 
                    // to get reference type virtual value ouf of the node
                    // and then as a result it will have needed annotations.
                    // Please note that we will mark an object not string if it has a property marked as sink

                    AppendUtilizationEventForValue<ReferenceVirtualValue>(model, container, node.Right, cancellationToken, UtilizationEventType.LDAPInjectionTarget, node);
                }

                if (annotation.UsedAsSessionExpirationTime)
                {
                    // The event is recorded only when the right side has a known, non-default
                    // range that reaches below 0 or above 119; [0, 120] records it, [10, 60] does
                    // not.
                    IntegerVirtualValue valueToCheck = GetIntegerVirtualValueOrNull(model, container, node.Right, true, cancellationToken);
                    if (valueToCheck != null && !valueToCheck.IsOneOfDefaultRanges())
                    {
                        if (valueToCheck.GetMinBound() < 0 || valueToCheck.GetMaxBound() > 119)
                        {
                            AppendUtilizationEventForValue<IntegerVirtualValue>(model, container, node.Right, cancellationToken, UtilizationEventType.UsedAsSessionExpirationTime, node);
                        }
                    }
                }

                if (annotation.ConfigurationAttackTarget)
                {
                    AppendUtilizationEventForValue<ReferenceVirtualValue>(model, container, node.Right, cancellationToken, UtilizationEventType.ConfigurationAttackTarget, node);
                }
            }
        }


        /// <summary>
        /// Adding value member item for CSharpVirtualValue of the left operand of assignment expression
        /// </summary>
        private static void AppendMemberValues(SemanticModelAdapter model, List<IVirtualValue> values, VirtualValuesContainer container, SyntaxNode assignedNode)
        {
            // An empty list means no typed branch ran, so there is nothing to attach.
            if (!values.Any())
                return;

            if (IsValidMemberForMemberContainingValue(model, assignedNode))
            {
                if (assignedNode is MemberAccessExpressionSyntax memberAccessExpression)
                {
                    // For obj.Prop = ..., this is the type of obj, which must be a reference or
                    // nullable type to own a member table.
                    var typeMemberAccessExpression = model.GetSymbol(memberAccessExpression.Expression).GetTypeSymbol();
                    // this declaration : label.text = ...
                    // goes into this if
                    if (!(memberAccessExpression.Expression is ThisExpressionSyntax ||
                          memberAccessExpression.Expression is BaseExpressionSyntax) &&
                          // label in label.text
                          IsValidOwnerForMemberContainingValue(model, memberAccessExpression.Expression) &&
                          typeMemberAccessExpression.IsReferenceTypeOrNullable())
                    {
                        // A copy of the list is handed over, so the owner does not share the
                        // caller's list.
                        GetOrCreateReferenceVirtualValue(model, container, memberAccessExpression.Expression, CancellationToken.None)
                            .AddOrUpdateMemberValues(model, memberAccessExpression, values.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Adding member values to virtual values of owner in virtual value table.
        /// </summary>
        private static void UpdateOwnerVariableWithMemberValues(SemanticModelAdapter model, IVirtualVariable variable, VirtualValuesContainer container)
        {
            // Rebuilds an owner's member table from the container: it gathers every variable whose
            // owner is this exact node and that is a valid member, groups them by member node, and
            // adds each group's values, one for each kind tracked, under that member node.
            if (variable.GetValue() is MemberContainingValue memberContainingValue && IsValidOwnerForMemberContainingValue(model, variable.GetNode()))
            {
                // Group variables with owner node in container by parent node(property node)
                foreach (var memberVariableGroup in container.AllVariables
                    .Where(var => ReferenceEquals(var.GetOwner(), variable.GetNode()) && IsValidMemberForMemberContainingValue(model, var.GetNode())).GroupBy(var => var.GetNode()))
                {
                    memberContainingValue.AddOrUpdateMemberValues(model, memberVariableGroup.Key,
                        memberVariableGroup.Select(memVar => memVar.GetValue()).ToList());
                }
            }
        }

        /// <summary>
        /// Works in the opposite direction to UpdateOwnerVariableWithMemberValues: it pushes one
        /// member's values into every container variable whose node is the owner, matched either by
        /// reference or by AreNodesEqual.
        /// </summary>
        public static void UpdateMemberValuesInOwnerValues(SemanticModelAdapter model,IVirtualVariable variable, VirtualValuesContainer container)
        {
            var owner = variable.GetOwner();
            if (owner != null && IsValidOwnerForMemberContainingValue(model, owner) && IsValidMemberForMemberContainingValue(model, variable.GetNode()))
            {

                foreach (var ownerVariable in container)
                {
                    if (ReferenceEquals(ownerVariable.GetNode(), owner) ||
                        AreNodesEqual(model, ownerVariable.GetNode(), owner))
                    {
                        if (ownerVariable.GetValue() is MemberContainingValue memberContainingValue)
                        {
                            // The values of all variables sharing this member's node are
                            // collected, so every kind tracked for the member, such as string and
                            // reference, is updated together.
                            memberContainingValue.AddOrUpdateMemberValues(model, variable.GetNode(), container.AllVariables.WhereAndSelectOrNull(@var => ReferenceEquals(@var.GetNode(), variable.GetNode()), @var => @var.GetValue()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one variable for each value kind that the node's type matches, always without an
        /// owner, either with a fresh default value or with valueToSet.
        /// </summary>
        public static List<IVirtualVariable> CreateVariablesForNode(SyntaxNode node, SemanticModelAdapter model, IVirtualValue valueToSet = null)
        {
            var nodeTypeSymbol = model.GetTypeSymbol(node);
            var nodeSpecialType = nodeTypeSymbol.GetSpecialType();
            List<IVirtualVariable> variables = new List<IVirtualVariable>();

            if (nodeSpecialType is SpecialType.System_Boolean)
            {
                // When valueToSet is of a different kind, that kind gets no variable, so the
                // result can be empty; for a node that passes both the string and the reference
                // check, a StringVirtualValue yields only the string variable.
                if (valueToSet == null)
                {
                    variables.Add(new BooleanVariable(node, null, new BooleanVirtualValue()));
                }
                else if (valueToSet is BooleanVirtualValue boolVirtualValue)
                {
                    variables.Add(new BooleanVariable(node, null, boolVirtualValue));
                }
            }
            if (nodeSpecialType.IsIntegerType())
            {
                if (valueToSet == null)
                {
                    // The integer value is built with the node's special type, so its default
                    // range can follow that integer type.
                    variables.Add(new IntegerVariable(node, null, new IntegerVirtualValue(nodeSpecialType)));
                }
                else if (valueToSet is IntegerVirtualValue integerVirtualValueToCreate)
                {
                    variables.Add(new IntegerVariable(node, null, integerVirtualValueToCreate));
                }
            }
            if (nodeSpecialType is SpecialType.System_String)
            {
                if (valueToSet == null)
                {
                    variables.Add(new StringVariable(node, null, new StringVirtualValue()));
                }
                else if (valueToSet is StringVirtualValue stringVirtualValue)
                {
                    variables.Add(new StringVariable(node, null, stringVirtualValue));
                }
            }
            if (nodeTypeSymbol.IsReferenceTypeOrNullable())
            {
                if (valueToSet == null)
                {
                    variables.Add(new ReferenceVariable(node, null, new ReferenceVirtualValue()));
                }
                else if (valueToSet is ReferenceVirtualValue referenceVirtualValue)
                {
                    variables.Add(new ReferenceVariable(node, null, referenceVirtualValue));
                }
            }
            return variables;
        }

        /// <summary>
        /// Applies the same type tests, in the same order, as CreateVariablesForNode and returns
        /// the value types it would create, without building any variables.
        /// </summary>
        public static IEnumerable<Type> GetVirtualValueTypesForNode(SyntaxNode node, SemanticModelAdapter model)
        {
            var types = new List<Type>();
            var nodeTypeSymbol = model.GetTypeSymbol(node);
            var nodeSpecialType = nodeTypeSymbol.GetSpecialType();
            if (nodeSpecialType is SpecialType.System_Boolean)
            {
                types.Add(typeof(BooleanVirtualValue));
            }
            if (nodeSpecialType.IsIntegerType())
            {
                types.Add(typeof(IntegerVirtualValue));
            }
            if (nodeSpecialType is SpecialType.System_String)
            {
                types.Add(typeof(StringVirtualValue));
            }
            if (nodeTypeSymbol.IsReferenceTypeOrNullable())
            {
                types.Add(typeof(ReferenceVirtualValue));
            }
            return types;
        }

        public static bool IsValidOwnerForMemberContainingValue(SemanticModelAdapter model, SyntaxNode owner)
        {
            // Only locals and parameters can own member values; fields, properties, this, and
            // nodes with no symbol give false, because a null symbol falls to the default arm.
            var symb = model.GetSymbol(owner);
            return symb?.Kind switch
            {
                SymbolKind.Local => true,
                SymbolKind.Parameter => true,
                _ => false
            };
        }

        public static bool IsValidMemberForMemberContainingValue(SemanticModelAdapter model, SyntaxNode memberNode)
        {
            // The out result of the full overload is discarded; only the yes or no answer is
            // needed here.
            return IsValidMemberForMemberContainingValue(model, memberNode, out _);
        }
    }
}
