/*
 * Evaluates binary expressions for the syntax walker: subtraction, the four ordered comparisons,
 * ==, !=, bitwise & and the storing of intermediate values. Each handler receives the already
 * evaluated left and right virtual variables and appends new, narrowed variables to the caller's
 * result list. It does not change the inputs. Integer comparisons call back into
 * GetVirtualVariables for the opposite operand, and the null-check paths go through
 * CreateAssociationBetweenNullCheckOperation and CalculateVirtualValueForNullCheckOperation. The
 * Model, Results and IntermediateValues members of the walker are read or written here, so these
 * handlers expect the operands to have been visited first.
 */
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
	{
		/// <summary>
		/// Produces a result only when both operands are IntegerVariable; in every other case
		/// nothing is added. When both variables refer to equal nodes, the difference keeps the
		/// left node, owner and constness. Otherwise a new variable is attached to the subtraction
		/// node itself, with no owner, and is constant only if both sides are. Example: constants
		/// 10 and 3 on different nodes give a constant variable on this node with value 10 - 3.
		/// </summary>
		private void SubtractBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables, IVirtualVariable left, IVirtualVariable right)
		{
			var lvv = left as IntegerVariable;
			var rvv = right as IntegerVariable;

			if (lvv != null && rvv != null)
			{
				// AreNodesEqual compares through the semantic model, so two distinct syntax nodes
				// that are judged equal still take the first branch.
				if (VirtualValuesUtils.AreNodesEqual(Model, lvv.Node, rvv.Node))
				{
					listVirtualVariables.Add(new IntegerVariable(lvv.Node, lvv.Owner,
						lvv.Value - rvv.Value, lvv.IsConstant));
				}
				else
				{
					listVirtualVariables.Add(new IntegerVariable(node, null, lvv.Value - rvv.Value, lvv.IsConstant && rvv.IsConstant));
				}
			}
		}

		/// <summary>
		/// The integer branch and the two reference branches are independent checks, so one call
		/// can add up to four variables. The two integer operands are narrowed separately, left by
		/// left &lt; right and right by the mirrored right &gt; left.
		/// </summary>
		private void LessThanBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables, IVirtualVariable left, IVirtualVariable right)
		{
			var lvv = left as IntegerVariable;
			var rvv = right as IntegerVariable;
			if (lvv != null && rvv != null)
			{
				// The < and > operators are overloaded on the integer value type and return value
				// objects, not bools, which is why SetContract can be called on the results.
				var lvvV = lvv.Value < rvv.Value;
				var rvvV = rvv.Value > lvv.Value;

				lvvV.SetContract(GetContractExpression(lvvV), ContractType.Expression);
				rvvV.SetContract(GetContractExpression(rvvV), ContractType.Expression);

				// Each side is wrapped together with the variables evaluated for the opposite
				// operand, computed from the parent expression and checked. This lets the result
				// carry annotations tied to the other side of the comparison.
				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Left,
					GetVirtualVariables(node.Right, calculateFromParentExpression: true, checkResults: true), lvv, lvvV));
				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Right,
					GetVirtualVariables(node.Left, calculateFromParentExpression: true, checkResults: true), rvv, rvvV));
			}

			var lrv = left as ReferenceVariable;
			// Reference operands are only handled when IsBuiltinOperator holds for this node. A
			// negated comparison gets a default ReferenceVirtualValue, and otherwise the value is
			// built with false and an Explicit contract.
			if (lrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(lrv.Node, lrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), lrv.IsConstant));
			}

			var rrv = right as ReferenceVariable;
			if (rrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(rrv.Node, rrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), rrv.IsConstant));
			}
		}

		/// <summary>
		/// Same structure as the &lt; handler, with the left side narrowed by &lt;= and the right
		/// side by the mirrored &gt;=.
		/// </summary>
		private void LessThanOrEqualExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables, IVirtualVariable left, IVirtualVariable right)
		{
			var lvv = left as IntegerVariable;
			var rvv = right as IntegerVariable;
			if (lvv != null && rvv != null)
			{
				var lvvIv = lvv.Value <= rvv.Value;
				var rvvIv = rvv.Value >= lvv.Value;

				lvvIv.SetContract(GetContractExpression(lvvIv), ContractType.Expression);
				rvvIv.SetContract(GetContractExpression(rvvIv), ContractType.Expression);

				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Left,
					GetVirtualVariables(node.Right, calculateFromParentExpression: true, checkResults: true), lvv, lvvIv));
				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Right,
					GetVirtualVariables(node.Left, calculateFromParentExpression: true, checkResults: true), rvv, rvvIv));
			}

			var lrv = left as ReferenceVariable;
			if (lrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(lrv.Node, lrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), lrv.IsConstant));
			}

			var rrv = right as ReferenceVariable;
			if (rrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(rrv.Node, rrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), rrv.IsConstant));
			}
		}

		/// <summary>
		/// Same structure as the &lt; handler, with the left side narrowed by &gt; and the right
		/// side by the mirrored &lt;.
		/// </summary>
		private void GreaterThanExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables, IVirtualVariable left, IVirtualVariable right)
		{
			var lvv = left as IntegerVariable;
			var rvv = right as IntegerVariable;
			if (lvv != null && rvv != null)
			{
				var lvvIv = lvv.Value > rvv.Value;
				var rvvIv = rvv.Value < lvv.Value;

				lvvIv.SetContract(GetContractExpression(lvvIv), ContractType.Expression);
				rvvIv.SetContract(GetContractExpression(rvvIv), ContractType.Expression);

				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Left,
					GetVirtualVariables(node.Right, calculateFromParentExpression: true, checkResults: true), lvv, lvvIv));
				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Right,
					GetVirtualVariables(node.Left, calculateFromParentExpression: true, checkResults: true), rvv, rvvIv));
			}

			var lrv = left as ReferenceVariable;
			if (lrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(lrv.Node, lrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), lrv.IsConstant));
			}

			var rrv = right as ReferenceVariable;
			if (rrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(rrv.Node, rrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), rrv.IsConstant));
			}
		}

		/// <summary>
		/// Same structure as the &lt; handler, with the left side narrowed by &gt;= and the right
		/// side by the mirrored &lt;=.
		/// </summary>
		private void GreaterThanOrEqualExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables, IVirtualVariable left, IVirtualVariable right)
		{
			var lvv = left as IntegerVariable;
			var rvv = right as IntegerVariable;
			if (lvv != null && rvv != null)
			{
				var lvvIv = lvv.Value >= rvv.Value;
				var rvvIv = rvv.Value <= lvv.Value;

				lvvIv.SetContract(GetContractExpression(lvvIv), ContractType.Expression);
				rvvIv.SetContract(GetContractExpression(rvvIv), ContractType.Expression);

				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Left,
					GetVirtualVariables(node.Right, calculateFromParentExpression: true, checkResults: true), lvv, lvvIv));
				listVirtualVariables.Add(CreateVariableWithOptionalAnnotations(node.Right,
					GetVirtualVariables(node.Left, calculateFromParentExpression: true, checkResults: true), rvv, rvvIv));
			}

			var lrv = left as ReferenceVariable;
			if (lrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(lrv.Node, lrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), lrv.IsConstant));
			}

			var rrv = right as ReferenceVariable;
			if (rrv != null && IsBuiltinOperator(node))
			{
				listVirtualVariables.Add(new ReferenceVariable(rrv.Node, rrv.Owner,
					IsNegated(node) ? new ReferenceVirtualValue() : new ReferenceVirtualValue(false, null, ContractType.Explicit), rrv.IsConstant));
			}
		}

		/// <summary>
		/// Handles ==. Null-check associations are computed for both sides first. The typed
		/// branches for boolean, integer, string and reference values run only when neither operand
		/// is complex, and each typed branch returns as soon as it matches. When either side is
		/// complex, only the association values are added.
		/// </summary>
		private void EqualsExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> resultVariables,
			IVirtualVariable leftVariable, IVirtualVariable rightVariable)
		{
			if (IsComplexBooleanExpression(node.Left) || IsComplexBooleanExpression(node.Right))
			{
				//can't evaluate, but don't change preValues
				return;
			}

			// These flags decide which side may be narrowed from the other and which of the two
			// final branches runs.
			var leftIsComplex = IsComplexExpression(node.Left);
			var rightIsComplex = IsComplexExpression(node.Right);

			var leftReferenceVariable = leftVariable as ReferenceVariable;
			ReferenceVirtualValue virtualValueForLeftVariable;
			// Narrows the left reference against the right operand, and the next call does the
			// same for the right with the arguments swapped. Both results come back through out
			// parameters and may be null.
			CreateAssociationBetweenNullCheckOperation(leftReferenceVariable, leftIsComplex, rightIsComplex, node.Left, node.Right, rightVariable, out virtualValueForLeftVariable);

			var rightReferenceVariable = rightVariable as ReferenceVariable;
			ReferenceVirtualValue virtualValueForRightVariable;
			CreateAssociationBetweenNullCheckOperation(rightReferenceVariable, rightIsComplex, leftIsComplex, node.Right, node.Left, leftVariable, out virtualValueForRightVariable);

			if (!(leftIsComplex || rightIsComplex))
			{
				if (leftVariable != null && rightVariable != null)
				{
					// Converts a null-constant variable to the other side's variable type so that
					// the typed casts below can match. The right side is converted against the
					// already converted left type.
					leftVariable = TryConvertNullConstant(leftVariable, rightVariable.GetType());
					rightVariable = TryConvertNullConstant(rightVariable, leftVariable.GetType());
				}

				var lbVar = leftVariable as BooleanVariable;
				var rbVar = rightVariable as BooleanVariable;

				if (lbVar != null && rbVar != null)
				{
					// Both sides receive the two values combined with the overloaded & operator,
					// computed in each operand order.
					var lvvV = lbVar.Value & rbVar.Value;
					var rvvV = rbVar.Value & lbVar.Value;

					lvvV.SetContract(GetContractExpression(lvvV), ContractType.Expression);
					rvvV.SetContract(GetContractExpression(rvvV), ContractType.Expression);

					resultVariables.Add(new BooleanVariable(lbVar.Node, lbVar.Owner, lvvV, lbVar.IsConstant));
					resultVariables.Add(new BooleanVariable(rbVar.Node, rbVar.Owner, rvvV, rbVar.IsConstant));
					return;
				}

				var lnVar = leftVariable as IntegerVariable;
				var rnVar = rightVariable as IntegerVariable;

				if (lnVar != null && rnVar != null)
				{
					// Same combination as the boolean case. Integers are wrapped with the opposite
					// operand's variables, like the ordered comparisons are.
					var lvvV = lnVar.Value & rnVar.Value;
					var rvvV = rnVar.Value & lnVar.Value;

					lvvV.SetContract(GetContractExpression(lvvV), ContractType.Expression);
					rvvV.SetContract(GetContractExpression(rvvV), ContractType.Expression);

					resultVariables.Add(CreateVariableWithOptionalAnnotations(node.Left,
						GetVirtualVariables(node.Right, calculateFromParentExpression: true, checkResults: true), lnVar, lvvV));
					resultVariables.Add(CreateVariableWithOptionalAnnotations(node.Right,
						GetVirtualVariables(node.Left, calculateFromParentExpression: true, checkResults: true), rnVar, rvvV));

					return;
				}

				var lStrVar = leftVariable as StringVariable;
				var rStrVar = rightVariable as StringVariable;

				if (lStrVar != null && rStrVar != null)
				{
					var lvvV = lStrVar.Value & rStrVar.Value;
					var rvvV = rStrVar.Value & lStrVar.Value;

					lvvV.SetContract(GetContractExpression(lvvV), ContractType.Expression);
					rvvV.SetContract(GetContractExpression(rvvV), ContractType.Expression);

					resultVariables.Add(new StringVariable(lStrVar.Node, lStrVar.Owner, lvvV, lStrVar.IsConstant));
					resultVariables.Add(new StringVariable(rStrVar.Node, rStrVar.Owner, rvvV, rStrVar.IsConstant));

					return;
				}

				// Each flag stays true unless computing the other side's null-check value reports
				// a change. The flag then controls whether a side gets an Expression contract
				// below.
				var madeChangesToLeftValue = true;
				var madeChangesToRightValue = true;

				if (leftReferenceVariable != null && rightReferenceVariable != null)
				{
					bool madeChanges;
					virtualValueForLeftVariable = CalculateVirtualValueForNullCheckOperation(leftReferenceVariable, rightReferenceVariable, virtualValueForLeftVariable, out madeChanges);

					bool madeChanges2;
					virtualValueForRightVariable = CalculateVirtualValueForNullCheckOperation(rightReferenceVariable, leftReferenceVariable, virtualValueForRightVariable, out madeChanges2);

					// The flags cross over: a change made while computing the left value clears
					// the right flag, and the reverse holds for the left flag.
					madeChangesToRightValue &= !madeChanges;
					madeChangesToLeftValue &= !madeChanges2;

					// Called with isNegated true because == against null on an 'as' expression is
					// the negated case in ProcessAsExpressionNotEquals.
					ProcessAsExpressionNotEquals(node, resultVariables, leftReferenceVariable, rightReferenceVariable, isNegated: true);
				}

				if (virtualValueForLeftVariable != null)
				{
					if (madeChangesToRightValue)
					{
						virtualValueForLeftVariable.SetContract(GetContractExpression(null), ContractType.Expression);
					}

					resultVariables.Add(new ReferenceVariable(leftReferenceVariable.Node, leftReferenceVariable.Owner,
						virtualValueForLeftVariable, leftReferenceVariable.IsConstant));
				}

				if (virtualValueForRightVariable != null)
				{
					if (madeChangesToLeftValue)
					{
						virtualValueForRightVariable.SetContract(GetContractExpression(null), ContractType.Expression);
					}

					resultVariables.Add(new ReferenceVariable(rightReferenceVariable.Node, rightReferenceVariable.Owner,
						virtualValueForRightVariable, rightReferenceVariable.IsConstant));
				}
			}
			else
			{
				// With a complex operand, the typed evaluation is skipped and only the non-null
				// association values are added.
				if (leftReferenceVariable != null && virtualValueForLeftVariable != null)
				{
					resultVariables.Add(new ReferenceVariable(leftReferenceVariable.Node, leftReferenceVariable.Owner,
						virtualValueForLeftVariable, leftReferenceVariable.IsConstant));
				}

				if (rightReferenceVariable != null && virtualValueForRightVariable != null)
				{
					resultVariables.Add(new ReferenceVariable(rightReferenceVariable.Node, rightReferenceVariable.Owner,
						virtualValueForRightVariable, rightReferenceVariable.IsConstant));
				}
			}
		}

		/// <summary>
		/// Handles !=. For two reference operands, each side is narrowed by excluding the other
		/// side's value, but only when that other side is not complex. Afterwards the as-expression
		/// helper runs and the method returns. A single reference operand is handled only for
		/// nullable HasValue compared with a true or false literal. Everything else falls through
		/// to the typed branches, and those are skipped when either side is complex.
		/// </summary>
		private void NotEqualsExpressionBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> resultVariables,
			IVirtualVariable leftVariable, IVirtualVariable rightVariable)
		{
			if (IsComplexBooleanExpression(node.Left) || IsComplexBooleanExpression(node.Right))
			{
				// can't evaluate, but don't change preValues
				return;
			}

			var leftIsComplex = IsComplexExpression(node.Left);
			var rightIsComplex = IsComplexExpression(node.Right);

			var leftReferenceVariable = leftVariable as ReferenceVariable;
			var rightReferenceVariable = rightVariable as ReferenceVariable;

			if (leftReferenceVariable != null && rightReferenceVariable != null)
			{
				if (!rightIsComplex)
				{
					// The value is cloned without assignments, so the left variable's own value is
					// left unchanged while the constant is excluded from the copy.
					var virtualValue = leftReferenceVariable.Value.Clone(preserveAssignments: false);
					virtualValue.ExcludeConstant(rightReferenceVariable.Value, GetContractExpression(null), ContractType.Expression);

					// When the left value is a NullCondition and the right value is Set, the
					// result depends on the right value's IsNull. For true or false the excluded
					// clone is replaced by a new value. For null (unknown) the excluded clone is
					// kept. In all three cases the count is set to the & of both counts.
					if (leftReferenceVariable.Value.State == VirtualState.NullCondition &&
						rightReferenceVariable.Value.State == VirtualState.Set)
					{
						if (rightReferenceVariable.Value.IsNull == true)
						{
							virtualValue = new ReferenceVirtualValue(false, GetContractExpression(null), ContractType.Expression);
						}
						else if (rightReferenceVariable.Value.IsNull == false)
						{
							virtualValue = new ReferenceVirtualValue(VirtualState.NullCondition, NullState.Unknown, null, ContractType.Explicit);
						}
						virtualValue.Count.CopyFrom(leftReferenceVariable.Value.Count & rightReferenceVariable.Value.Count);
					}

					resultVariables.Add(new ReferenceVariable(leftReferenceVariable.Node, leftReferenceVariable.Owner,
						virtualValue, leftReferenceVariable.IsConstant));
				}
				// This mirrors the block above, narrowing the right reference against the left
				// operand when the left operand is not complex.
				if (!leftIsComplex)
				{
					var virtualValue = rightReferenceVariable.Value.Clone(preserveAssignments: false);
					virtualValue.ExcludeConstant(leftReferenceVariable.Value, GetContractExpression(null), ContractType.Expression);

					if (rightReferenceVariable.Value.State == VirtualState.NullCondition &&
						leftReferenceVariable.Value.State == VirtualState.Set)
					{
						if (leftReferenceVariable.Value.IsNull == true)
						{
							virtualValue = new ReferenceVirtualValue(false, GetContractExpression(null), ContractType.Expression);
						}
						else if (leftReferenceVariable.Value.IsNull == false)
						{
							virtualValue = new ReferenceVirtualValue(VirtualState.NullCondition, NullState.Unknown, null, ContractType.Explicit);
						}
						virtualValue.Count.CopyFrom(rightReferenceVariable.Value.Count & leftReferenceVariable.Value.Count);
					}

					resultVariables.Add(new ReferenceVariable(rightReferenceVariable.Node, rightReferenceVariable.Owner,
						virtualValue, rightReferenceVariable.IsConstant));
				}
				ProcessAsExpressionNotEquals(node, resultVariables, leftReferenceVariable, rightReferenceVariable, isNegated: false);
				return;
			}
			else if (leftReferenceVariable != null)
			{
				ReferenceVirtualValue virtValue = null;

				// Handles comparisons of the form 'x.HasValue != true' or 'x.HasValue != false',
				// where HasValue is the member of a nullable type. The new value is built with the
				// literal's own bool and keeps the left variable's count.
				if (node.Left is MemberAccessExpressionSyntax &&
						TypeUtils.IsNullableMember(this.Model, (MemberAccessExpressionSyntax)node.Left, "HasValue"))
				{
					if (node.Right.Kind() == SyntaxKind.TrueLiteralExpression)
					{
						virtValue = new ReferenceVirtualValue(true, GetContractExpression(null), ContractType.Expression);
						virtValue.Count.CopyFrom(leftReferenceVariable.Value.Count);
					}

					if (node.Right.Kind() == SyntaxKind.FalseLiteralExpression)
					{
						virtValue = new ReferenceVirtualValue(false, GetContractExpression(null), ContractType.Expression);
						virtValue.Count.CopyFrom(leftReferenceVariable.Value.Count);
					}
				}

				// If no literal matched, virtValue is still null and control falls through to the
				// generic typed handling below.
				if (virtValue != null)
				{
					resultVariables.Add(new ReferenceVariable(leftReferenceVariable.Node, leftReferenceVariable.Owner,
						virtValue, leftReferenceVariable.IsConstant));
					return;
				}
			}
			else if (rightReferenceVariable != null)
			{
				ReferenceVirtualValue virtValue = null;

				if (node.Right is MemberAccessExpressionSyntax &&
						TypeUtils.IsNullableMember(this.Model, (MemberAccessExpressionSyntax)node.Right, "HasValue"))
				{
					if (node.Left.Kind() == SyntaxKind.TrueLiteralExpression)
					{
						virtValue = new ReferenceVirtualValue(true, GetContractExpression(null), ContractType.Expression);
						virtValue.Count.CopyFrom(rightReferenceVariable.Value.Count);
					}

					if (node.Left.Kind() == SyntaxKind.FalseLiteralExpression)
					{
						virtValue = new ReferenceVirtualValue(false, GetContractExpression(null), ContractType.Expression);
						virtValue.Count.CopyFrom(rightReferenceVariable.Value.Count);
					}
				}

				if (virtValue != null)
				{
					resultVariables.Add(new ReferenceVariable(rightReferenceVariable.Node, rightReferenceVariable.Owner,
						virtValue, rightReferenceVariable.IsConstant));
					return;
				}
			}
			// Complex operands are not evaluated by the typed branches of the != handler.
			if (leftIsComplex || rightIsComplex)
			{
				return;
			}

			if (leftVariable != null && rightVariable != null)
			{
				leftVariable = TryConvertNullConstant(leftVariable, rightVariable.GetType());
				rightVariable = TryConvertNullConstant(rightVariable, leftVariable.GetType());
			}

			var lbVar = leftVariable as BooleanVariable;
			var rbVar = rightVariable as BooleanVariable;

			if (lbVar != null && rbVar != null)
			{
				// Each side is cloned without assignments, and the opposite side's value is
				// excluded from it. The same pattern repeats below for integers and strings.
				var lvvV = lbVar.Value.Clone(false);
				var rvvV = rbVar.Value.Clone(false);

				lvvV.ExcludeConstant(rbVar.Value);
				rvvV.ExcludeConstant(lbVar.Value);

				lvvV.SetContract(GetContractExpression(lvvV), ContractType.Expression);
				rvvV.SetContract(GetContractExpression(rvvV), ContractType.Expression);

				resultVariables.Add(new BooleanVariable(lbVar.Node, lbVar.Owner, lvvV, lbVar.IsConstant));
				resultVariables.Add(new BooleanVariable(rbVar.Node, rbVar.Owner, rvvV, rbVar.IsConstant));

				return;
			}

			var lnVar = leftVariable as IntegerVariable;
			var rnVar = rightVariable as IntegerVariable;

			if (lnVar != null && rnVar != null)
			{
				var lvvV = lnVar.Value.Clone(false);
				var rvvV = rnVar.Value.Clone(false);
				lvvV.ExcludeConstant(rnVar.Value);
				rvvV.ExcludeConstant(lnVar.Value);

				lvvV.SetContract(GetContractExpression(lvvV), ContractType.Expression);
				rvvV.SetContract(GetContractExpression(rvvV), ContractType.Expression);

				resultVariables.Add(CreateVariableWithOptionalAnnotations(node.Left,
					GetVirtualVariables(node.Right, calculateFromParentExpression: true, checkResults: true), lnVar, lvvV));
				resultVariables.Add(CreateVariableWithOptionalAnnotations(node.Right,
					GetVirtualVariables(node.Left, calculateFromParentExpression: true, checkResults: true), rnVar, rvvV));

				return;
			}

			var lStrVar = leftVariable as StringVariable;
			var rStrVar = rightVariable as StringVariable;

			if (lStrVar != null && rStrVar != null)
			{
				var lStrVirtValue = lStrVar.Value.Clone(false);
				var rStrVirtValue = rStrVar.Value.Clone(false);

				lStrVirtValue.ExcludeConstant(rStrVar.Value);
				rStrVirtValue.ExcludeConstant(lStrVar.Value);

				lStrVirtValue.SetContract(GetContractExpression(lStrVirtValue), ContractType.Expression);
				rStrVirtValue.SetContract(GetContractExpression(rStrVirtValue), ContractType.Expression);

				resultVariables.Add(new StringVariable(lStrVar.Node, lStrVar.Owner, lStrVirtValue, lStrVar.IsConstant));
				resultVariables.Add(new StringVariable(rStrVar.Node, rStrVar.Owner, rStrVirtValue, rStrVar.IsConstant));
			}
		}

		/// <summary>
		/// Handles an 'as' expression on either side of == or != after parentheses are removed. The
		/// opposite operand's reference variable must have IsNull == true. When Results holds a
		/// reference variable for the converted operand, a clone of it is added to the results. For
		/// '(o as T) != null' the clone has its constant excluded and gets type T appended with
		/// Unknown. With isNegated true, it keeps its constant and gets T appended with
		/// PossibleNot.
		/// </summary>
		private void ProcessAsExpressionNotEquals(BinaryExpressionSyntax node, List<IVirtualVariable> resultVariables,
			ReferenceVariable leftReferenceVariable, ReferenceVariable rightReferenceVariable, bool isNegated)
		{
			BinaryExpressionSyntax asExprNode = null;
			ReferenceVariable variable = null;

			if (node.Left.SkipParenthesize().Kind() == SyntaxKind.AsExpression)
			{
				// In Roslyn an 'as' expression is a BinaryExpressionSyntax: Left is the converted
				// operand and Right is the target type, and both parts are used below.
				asExprNode = (BinaryExpressionSyntax)node.Left.SkipParenthesize();
				variable = rightReferenceVariable;
			}
			else if (node.Right.SkipParenthesize().Kind() == SyntaxKind.AsExpression)
			{
				asExprNode = (BinaryExpressionSyntax)node.Right.SkipParenthesize();
				variable = leftReferenceVariable;
			}

			if (asExprNode != null && variable != null && variable.Value.IsNull == true)
			{
				List<IVirtualVariable> listVar;
				if (Results.TryGetValue(asExprNode.Left, out listVar))
				{
					// Only the first ReferenceVariable stored for the operand is updated; other
					// variables in the stored list are ignored.
					var variableToUpdate = listVar?.OfType<ReferenceVariable>().FirstOrDefault();
					if (variableToUpdate != null)
					{
						var refVariable = variableToUpdate.Clone();

						if (!isNegated)
						{
							refVariable.Value.ExcludeConstant();
						}

						refVariable.Value.AppendTypeAnd(Model,
							asExprNode.Right,
							isNegated ? ObjectTypeInfo.PossibleNot : ObjectTypeInfo.Unknown);
						// The clone is marked as assigned before it is added.
						refVariable.Value.Assigned = true;
						resultVariables.Add(refVariable);
					}
				}
			}
		}

		/// <summary>
		/// Pairs the left and right variables by position, so lists of different lengths produce
		/// nothing. Only pairs where both items are IntegerVariable produce a result, so the output
		/// can be shorter than the inputs. Example: lists [int, reference] and [int, int] give one
		/// result. Each result is attached to the &amp; node and takes the left operand's owner.
		/// </summary>
		private void BitwiseAndExpression(BinaryExpressionSyntax node, List<IVirtualVariable> resultVirtualVariables,
			List<IVirtualVariable> leftValues, List<IVirtualVariable> rightValues)
		{
			if (leftValues.Count != rightValues.Count)
			{
				return;
			}

			for (var i = 0; i < leftValues.Count; i++)
			{
				var ivvLeft = leftValues[i] as IntegerVariable;
				var ivvRight = rightValues[i] as IntegerVariable;

				if (ivvLeft != null && ivvRight != null)
				{
					var iv = ivvLeft.Value.BitwiseAnd(ivvRight.Value);
					resultVirtualVariables.Add(new IntegerVariable(node, ivvLeft.Owner, iv));
				}
			}
		}

		/// <summary>
		/// Stores the variable in the list that IntermediateValues keeps for parentExpression. The
		/// list is created on first use, and a variable with a default value is not stored. Any
		/// entry whose node equals this variable's node is removed first, so the new entry replaces
		/// it. With inverValue, the stored variable has the same node and owner, but its value is a
		/// default value created by the factory with this variable's value excluded. Without
		/// inverValue, a clone of the variable is stored.
		/// </summary>
		private void SetIntermediateVariables(IVirtualVariable varForIntermediate, ExpressionSyntax parentExpression, bool inverValue)
		{
			if (!varForIntermediate.GetValue().IsDefault)
			{
				var listVirtalVars = IntermediateValues.GetOrAdd(parentExpression, key => new List<IVirtualVariable>());
				listVirtalVars.RemoveAll(var =>
					VirtualValuesUtils.AreNodesEqual(Model, var.GetNode(), varForIntermediate.GetNode()));

				if (inverValue)
				{
					var value = VirtualValuesFactory.CreateDefaultVirtualValue<IVirtualValue>(varForIntermediate.GetValue());

					value.ExcludeConstant(varForIntermediate.GetValue());

					listVirtalVars.Add(VirtualValuesFactory.CreateVirtualVariable<IVirtualVariable, IVirtualValue>
						(value, varForIntermediate.GetNode(), varForIntermediate.GetOwner()));
				}
				else
				{
					listVirtalVars.Add(varForIntermediate.Clone());
				}
			}
		}
	}
}
