/*
 * Derives virtual values for the two operands of a null-check comparison and records taint or
 * sensitive-data annotations on variables tied to an invocation.
 * CreateAssociationBetweenNullCheckOperation proposes a value for one operand based on the form of
 * the other operand. CalculateVirtualValueForNullCheckOperation joins the values of both sides and
 * combines the result with a proposed value when one is given. The two PropagateSourceSinkVar
 * overloads append a variable to a scope's list only when no entry of its type is present, and
 * they annotate whichever entry holds that slot.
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

using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.TypeUtils;

#nullable enable
namespace BelraVex.ObmeRix.Core.VirtualValues {
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker {
        /// <summary>
        /// The out value stays null unless one of the cases below matches. Every case requires a
        /// known operand variable and an other operand that is not a complex expression.
        /// </summary>
        private void CreateAssociationBetweenNullCheckOperation(
            ReferenceVariable? operandReferenceVariable,
            bool operandIsComplexExpression,
            bool anotherOperandIsComplexExpression,
            ExpressionSyntax operand,
            ExpressionSyntax anotherOperand,
            IVirtualVariable anotherOperandVirtualVariable,
            out ReferenceVirtualValue? newOperandReferenceVirtualValue) {
            newOperandReferenceVirtualValue = null;
            if (operandReferenceVariable != null && !anotherOperandIsComplexExpression) {
                // For `x.HasValue` compared with a bool literal, the new value gets the opposite
                // of the literal. So `HasValue == true` yields false and `HasValue == false`
                // yields true, and both copy the operand's count.
                if (operand is MemberAccessExpressionSyntax accessExpression &&
                    TypeUtils.IsNullableMember(Model, accessExpression, "HasValue")) {
                    // This branch has no return, but the false-literal branch cannot also match,
                    // so control reaches the end of the method either way.
                    if (anotherOperand.Kind() == SyntaxKind.TrueLiteralExpression) {
                        newOperandReferenceVirtualValue = new ReferenceVirtualValue(
                            false,
                            GetContractExpression(null),
                            ContractType.Expression);
                        newOperandReferenceVirtualValue.Count.CopyFrom(
                            operandReferenceVariable.Value.Count);
                    }
                    if (anotherOperand.Kind() == SyntaxKind.FalseLiteralExpression) {
                        newOperandReferenceVirtualValue = new ReferenceVirtualValue(
                            true,
                            GetContractExpression(null),
                            ContractType.Expression);
                        newOperandReferenceVirtualValue.Count.CopyFrom(
                            operandReferenceVariable.Value.Count);
                        return;
                    }
                }
                else {
                    // When a complex operand in the NullCondition state is compared with a
                    // reference variable, a NotNull other side gives a false-valued expression
                    // contract. A Null other side keeps NullCondition with an Unknown null state.
                    // Any other null state returns with no value and skips the value-type check
                    // below.
                    if (operandIsComplexExpression && operandReferenceVariable.Value.State == VirtualState.NullCondition &&
                        anotherOperandVirtualVariable is ReferenceVariable anotherOpRefVar) {
                        if (anotherOpRefVar.Value?.ValueNullState == NullState.NotNull) {
                            newOperandReferenceVirtualValue = new ReferenceVirtualValue(
                                false,
                                GetContractExpression(null),
                                ContractType.Expression);
                            newOperandReferenceVirtualValue.Count.CopyFrom(
                                operandReferenceVariable.Value.Count);
                            return;
                        }
                        if (anotherOpRefVar.Value?.ValueNullState == NullState.Null) {
                            newOperandReferenceVirtualValue = new ReferenceVirtualValue(
                                VirtualState.NullCondition,
                                NullState.Unknown,
                                contractType: ContractType.Explicit);
                            newOperandReferenceVirtualValue.Count.CopyFrom(
                                operandReferenceVariable.Value.Count);
                            return;
                        }
                        return;
                    }
                    // Comparing against a non-nullable value type, such as an int, yields the same
                    // false-valued contract as the NotNull case.
                    var operandTypeSymbol = Model.GetTypeSymbol(anotherOperand);
                    if (operandTypeSymbol is {IsValueType: true} && !operandTypeSymbol.IsReferenceTypeOrNullable()) {
                        newOperandReferenceVirtualValue = new ReferenceVirtualValue(
                            false,
                            GetContractExpression(null),
                            ContractType.Expression);
                        newOperandReferenceVirtualValue.Count.CopyFrom(
                            operandReferenceVariable.Value.Count);
                    }
                }
            }
        }

        private ReferenceVirtualValue CalculateVirtualValueForNullCheckOperation(
            ReferenceVariable curSideReferenceVariable,
            ReferenceVariable anotherSideReferenceVariable,
            ReferenceVirtualValue? newCurSideReferenceVirtualValue,
            out bool joinPrevented) {
            // When the merge exception holds, the current side keeps its own value instead of
            // taking the & join with the other side.
            joinPrevented = CheckConditionalAccessMergeException(
                curSideReferenceVariable,
                anotherSideReferenceVariable);
            var result = joinPrevented
                ? curSideReferenceVariable.Value
                : curSideReferenceVariable.Value & anotherSideReferenceVariable.Value;
            // When this side is NullCondition and the other side is Set, an IsNull of true or
            // false replaces the result. An IsNull of null leaves the joined or kept value in
            // place. In every case the result's count becomes the & of both sides' counts.
            if (curSideReferenceVariable.Value.State == VirtualState.NullCondition &&
                anotherSideReferenceVariable.Value.State == VirtualState.Set) {
                if (anotherSideReferenceVariable.Value.IsNull == true) {
                    result = new ReferenceVirtualValue(
                        VirtualState.NullCondition,
                        NullState.Unknown,
                        contractType: ContractType.Explicit);
                } else if (anotherSideReferenceVariable.Value.IsNull == false) {
                    result = new ReferenceVirtualValue(
                        false,
                        GetContractExpression(null),
                        ContractType.Expression);
                }
                result.Count.CopyFrom(
                    curSideReferenceVariable.Value.Count & anotherSideReferenceVariable.Value.Count);
            }
            // An optional value supplied for this side is & combined with the computed result.
            return newCurSideReferenceVirtualValue != null
                ? newCurSideReferenceVirtualValue & result
                : result;
        }

        /// <summary>
        /// Looks up the first list entry of type TVariable. If there is none, the new variable gets
        /// a taint annotation at scope.node with no sanitization and is appended. Otherwise only
        /// the existing entry is annotated, and variableToCreate is neither annotated nor stored.
        /// Values that are not a ReferenceVirtualValue are skipped without an annotation.
        /// annotatedValues must be non-null, because FirstOrDefault is called on it.
        /// </summary>
        private static void PropagateSourceSinkVar<TVariable>(TVariable variableToCreate, ref
            HandleSourceSinkVar scope) where TVariable : IVirtualVariable {
            var existingVar =
                scope.annotatedValues.FirstOrDefault(val => val is TVariable);
            
            if (existingVar == null)
            {
                (variableToCreate.GetValue() as ReferenceVirtualValue)?.AppendTaintAnnotation(
                    scope.node,
                    SanitizationType.None);
                
                scope.annotatedValues.Add(variableToCreate);
            }
            else
            {
                (existingVar.GetValue() as ReferenceVirtualValue)?.AppendTaintAnnotation(
                    scope.node,
                    SanitizationType.None);
            }
        }
        
        /// <summary>
        /// Follows the same lookup-or-add rule as the taint overload, but marks the value's origin
        /// as sensitive data at scope.node.
        /// </summary>
        private static void PropagateSourceSinkVar<TVariable>(TVariable variableToCreate, ref
            HandleSensDataVar scope) where TVariable : IVirtualVariable {
            var existingVar =
                scope.annotatedValues.FirstOrDefault(val => val is TVariable);
            
            if (existingVar == null)
            {
                (variableToCreate.GetValue() as ReferenceVirtualValue)?.AppendOrigin(
                    scope.node,
                    OriginType.SensitiveData);
                
                scope.annotatedValues.Add(variableToCreate);
            }
            else
            {
                (existingVar.GetValue() as ReferenceVirtualValue)?.AppendOrigin(
                    scope.node,
                    OriginType.SensitiveData);
            }
        }

        /// <summary>
        /// Bundles the list to update with the invocation that the annotations point to. The two
        /// overloads are told apart only by this struct's type.
        /// </summary>
        private struct HandleSourceSinkVar {
            public List<IVirtualVariable> annotatedValues;
            public InvocationExpressionSyntax node;
        }

        /// <summary>
        /// Has the same fields as HandleSourceSinkVar, but passing it selects the sensitive-data
        /// overload.
        /// </summary>
        private struct HandleSensDataVar {
            public List<IVirtualVariable> annotatedValues;
            public InvocationExpressionSyntax node;
        }
    }
}
#nullable disable
