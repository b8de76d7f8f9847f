/*
 * Works out the virtual values of a binary expression while the syntax walker visits it. The
 * operands are visited first, and their variable lists in Results are combined according to the
 * operator kind. Under negation the kind is swapped for its complement first. The result list is
 * also given throw variables from the operands, a re-evaluated boolean value for comparisons, the
 * as-cast and division annotations, and member values linked to their owners. Results must already
 * hold both operands' lists, or the node gets only a dummy variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core;
using TypeUtils = BelraVex.ObmeRix.Analyzer.Core.Utils.TypeUtils;

namespace BelraVex.ObmeRix.Core.VirtualValues {
	public partial class VirtualValuesEvaluator : CSharpSyntaxWalker {
		public override void VisitBinaryExpression(BinaryExpressionSyntax node) {
			// When GetConstant reports true, the node is settled there and none of the steps below
			// run.
			if(GetConstant(node))
				return;

			// The base visit fills Results for the left and right operands, and the lookups below
			// depend on those entries.
			base.VisitBinaryExpression(node);

			// A missing operand entry still leaves this node with a one-item list, so later
			// lookups of the node find something.
			if(!Results.ContainsKey(node.Left) || !Results.ContainsKey(node.Right)) {
				Results.Add(node, new List<IVirtualVariable> {
					new DummyVariable(node, null, new DummyVirtualValue())
				});
				return;
			}

			var leftVariables = Results[node.Left];

			var rightVariables = new List<IVirtualVariable>();

			// Right-side variables are dropped when IntermediateValues for this node already holds
			// one with the same node and an equal value.
			foreach(var variable in Results[node.Right]) {
				if(IntermediateValues.ContainsKey(node) &&
					IntermediateValues[node].Any(calcVariable => calcVariable.GetNode() == variable.GetNode() &&
						calcVariable.GetValue().Equals(variable.GetValue())))
					continue;

				rightVariables.Add(variable);
			}

			var kind = node.Kind();

			// Under negation the operator is swapped for its complement, so a negated `a < 5` is
			// evaluated as `a >= 5`, and `&&` becomes `||`. Kinds that are not in the switch, such
			// as the arithmetic ones, keep their own kind.
			var isNegated = IsNegated(node);

			if(isNegated) {
				switch(kind) {
					case SyntaxKind.LessThanExpression:
						kind = SyntaxKind.GreaterThanOrEqualExpression;
						break;

					case SyntaxKind.LessThanOrEqualExpression:
						kind = SyntaxKind.GreaterThanExpression;
						break;

					case SyntaxKind.GreaterThanExpression:
						kind = SyntaxKind.LessThanOrEqualExpression;
						break;

					case SyntaxKind.GreaterThanOrEqualExpression:
						kind = SyntaxKind.LessThanExpression;
						break;

					case SyntaxKind.EqualsExpression:
						kind = SyntaxKind.NotEqualsExpression;
						break;

					case SyntaxKind.NotEqualsExpression:
						kind = SyntaxKind.EqualsExpression;
						break;

					case SyntaxKind.LogicalAndExpression:
						kind = SyntaxKind.LogicalOrExpression;
						break;

					case SyntaxKind.LogicalOrExpression:
						kind = SyntaxKind.LogicalAndExpression;
						break;

					case SyntaxKind.BitwiseAndExpression:
						kind = SyntaxKind.BitwiseOrExpression;
						break;

					case SyntaxKind.BitwiseOrExpression:
						kind = SyntaxKind.BitwiseAndExpression;
						break;
				}
			}

			var nodeVariables = new List<IVirtualVariable>();
			// The list goes into Results before the operation runs and is filled in place, so
			// Results[node] is the same list throughout.
			Results.Add(node, nodeVariables);

			switch(kind) {
				case SyntaxKind.AddExpression:
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, AddBinaryExpression); break;

				case SyntaxKind.SubtractExpression:
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, SubtractBinaryExpression); break;

				case SyntaxKind.LessThanExpression:
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, LessThanBinaryExpression); break;

				case SyntaxKind.LessThanOrEqualExpression:
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, LessThanOrEqualExpressionBinaryExpression); break;

				case SyntaxKind.GreaterThanExpression:
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, GreaterThanExpressionBinaryExpression); break;

				case SyntaxKind.GreaterThanOrEqualExpression:
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, GreaterThanOrEqualExpressionBinaryExpression); break;

				case SyntaxKind.EqualsExpression: {
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, EqualsExpressionBinaryExpression);

					ProcessIsNullOrEmptyOrWhitespaceBinary(node, kind, nodeVariables, leftVariables, rightVariables);

					break;
				}

				case SyntaxKind.NotEqualsExpression: {
					CompareAndDoOperation(node, nodeVariables, leftVariables, rightVariables, NotEqualsExpressionBinaryExpression);

					ProcessIsNullOrEmptyOrWhitespaceBinary(node, kind, nodeVariables, leftVariables, rightVariables);

					break;
				}

				case SyntaxKind.LogicalAndExpression:
					LogicalAndExpressionBinaryExpression(node, nodeVariables, leftVariables, rightVariables); break;

				case SyntaxKind.LogicalOrExpression:
					LogicalOrExpressionBinaryExpression(node, nodeVariables, leftVariables, rightVariables); break;

				// With two boolean operands `&` is handled like `&&`, and with two integer
				// operands it is handled bitwise. Other operand types add nothing here.
				case SyntaxKind.BitwiseAndExpression: {
					var leftType = Model.GetTypeSymbol(node.Left);
					var rightType = Model.GetTypeSymbol(node.Right);

					var leftSpecialType = leftType.GetSpecialType();
					var rightSpecialType = rightType.GetSpecialType();

					if(leftSpecialType == SpecialType.System_Boolean && rightSpecialType == SpecialType.System_Boolean) {
						LogicalAndExpressionBinaryExpression(node, nodeVariables, leftVariables, rightVariables);
					} else if(leftSpecialType.IsIntegerType() && rightSpecialType.IsIntegerType()) {
						BitwiseAndExpression(node, nodeVariables, leftVariables, rightVariables);
					}
				}
					break;

				// Only boolean operands are handled for `|`, so integer `|` adds no value here.
				case SyntaxKind.BitwiseOrExpression: {
					var leftType = Model.GetTypeSymbol(node.Left);
					var rightType = Model.GetTypeSymbol(node.Right);

					var leftSpecialType = leftType.GetSpecialType();
					var rightSpecialType = rightType.GetSpecialType();

					if(leftSpecialType == SpecialType.System_Boolean && rightSpecialType == SpecialType.System_Boolean) {
						LogicalOrExpressionBinaryExpression(node, nodeVariables, leftVariables, rightVariables);
					}
					break;
				}

				case SyntaxKind.CoalesceExpression:
					CoalesceExpressionBinaryExpression(node, nodeVariables, leftVariables, rightVariables, isNegated); break;

				case SyntaxKind.AsExpression:
					AsExpressionBinaryExpression(node, nodeVariables, isNegated, leftVariables); break;

				case SyntaxKind.IsExpression:
					IsExpressionBinaryExpression(node, nodeVariables, isNegated, leftVariables, rightVariables); break;

				// Division and modulo produce no value for the node; only the divisor's integer
				// value gets a Division event.
				case SyntaxKind.DivideExpression:
				case SyntaxKind.ModuloExpression:
					SetDivisionAnnotation(node.Right, rightVariables.OfType<IntegerVariable>());
					break;
			}

			if(kind == SyntaxKind.EqualsExpression || kind == SyntaxKind.NotEqualsExpression || kind == SyntaxKind.IsExpression)
				ProcessVariablesConnectedWithAs(nodeVariables, node);

			// The checks here use the possibly swapped kind. Left throw variables are always kept.
			// For `&&`, the right side's are kept only when reachability is off or some left
			// boolean is known to be true.
			if(kind == SyntaxKind.LogicalAndExpression || kind == SyntaxKind.BitwiseAndExpression || kind == SyntaxKind.BitwiseOrExpression) {
				if(ThrowVariables.ContainsKey(node.Left))
					nodeVariables.AddRange(ThrowVariables[node.Left]);

				if(ThrowVariables.ContainsKey(node.Right) && (kind != SyntaxKind.LogicalAndExpression || !_calculateThrowBasedOnReachability || leftVariables.OfType<BooleanVariable>().Any(leftVar => leftVar.Value.State == VirtualState.Set && leftVar.Value.Value)))
					nodeVariables.AddRange(ThrowVariables[node.Right]);
			} else if(kind == SyntaxKind.LogicalOrExpression) {
				if(ThrowVariables.ContainsKey(node.Left))
					nodeVariables.AddRange(ThrowVariables[node.Left]);

				// For `||`, the right side's throw variables count only when some left boolean is
				// known to be false.
				if(ThrowVariables.ContainsKey(node.Right)) {
					if(leftVariables.OfType<BooleanVariable>().Any(leftVar => leftVar.Value.State == VirtualState.Set && !leftVar.Value.Value))
						nodeVariables.AddRange(ThrowVariables[node.Right]);
				}
			} else if(kind == SyntaxKind.NotEqualsExpression) {
				// For `!=`, the throw variables are merged into ThrowVariables under this node
				// rather than added to its values.
				if(ThrowVariables.ContainsKey(node.Left))
					ThrowVariables.AddOrUpdate(node, ThrowVariables[node.Left], (oldVal, newVal) => oldVal.AddRange(newVal));

				if(ThrowVariables.ContainsKey(node.Right))
					ThrowVariables.AddOrUpdate(node, ThrowVariables[node.Right], (oldVal, newVal) => oldVal.AddRange(newVal));
			}

			// This re-reads the node's own kind, so the check below uses the written operator, not
			// the swapped one.
			var type = node.Kind();

			if(TypeUtils.GetSpecialType(Model.GetTypeSymbol(node)) == SpecialType.System_Boolean && (type == SyntaxKind.EqualsExpression || type == SyntaxKind.NotEqualsExpression || type == SyntaxKind.LessThanExpression || type == SyntaxKind.LessThanOrEqualExpression || type == SyntaxKind.GreaterThanExpression || type == SyntaxKind.GreaterThanOrEqualExpression)) {
				// A clone of the first container is given both operand lists and evaluated as a
				// boolean. When there is no result, the value is Unknown with an Undefined
				// contract.
				var container = Containers.First().Clone(false);

				container.Substitute(leftVariables, Model);
				container.Substitute(rightVariables, Model);

				var calculator = new BooleanVirtualValuesEvaluator(Model, node, container, false, false, _cancellationToken);

				var result = calculator.Evaluate();

				nodeVariables.Add(
					new BooleanVariable(
						node, null,
						result.HasValue
							? new BooleanVirtualValue(result.Value, GetContractExpression(null), ContractType.Expression)
							: new BooleanVirtualValue(VirtualState.Unknown, null, ContractType.Undefined)
					)
				);
			}

			// Each variable that has an owner is recorded as a member value of the owner's
			// variable in the same list, provided that value is a MemberContainingValue.
			foreach(var nodeVar in nodeVariables) {
				var owner = nodeVar.GetOwner();
				if(owner == null)
					continue;

				var foundParentVar =
					nodeVariables.FirstOrDefault(@var => @var.GetNode() == owner)?.GetValue() as MemberContainingValue;

				if(foundParentVar == null)
					continue;

				foundParentVar.AddOrUpdateMemberValues(
					Model,
					nodeVar.GetNode(),
					nodeVariables
						.WhereAndSelectOrNull(@var => @var.GetNode() == nodeVar.GetNode(), @var => @var.GetValue()));
			}

			// A dummy variable keeps the list from being empty when no operation produced a value.
			if(nodeVariables.Count == 0)
				nodeVariables.Add(new DummyVariable(node, null, new DummyVirtualValue()));
		}

		/// <summary>
		/// A non-null reference value whose origin is an `as` expression makes that expression's
		/// source variable get ExcludeConstant at this node. The `as` must start before this node
		/// ends and pass CheckVarNotReassigned. A source variable already in the list is changed in
		/// place. Otherwise a clone from Container is changed, and clones are appended after the
		/// loop so the list being looped over is not altered.
		/// </summary>
		void ProcessVariablesConnectedWithAs(List<IVirtualVariable> sourceVariables, SyntaxNode node) {
			bool CheckVarNotReassigned(SemanticModelAdapter model, ExpressionSyntax expression, SyntaxNode currentNode) {
				// A node without a parent has no block to search, so the check fails.
				if(currentNode.Parent == null)
					return false;

				var value = SyntaxNodeUtils.AnalyzeUsageInBlockAfterValue(
					model, expression, currentNode, SyntaxNodeUtils.UsageAnalysisOptions.WriteValue);

				return value == true;
			}

			var addedVariables = new List<IVirtualVariable>();

			foreach(var sourceVariable in sourceVariables) {
				var variable = sourceVariable as ReferenceVariable;

				if(variable == null || variable.Value.ValueNullState != NullState.NotNull) continue;

				var originAnnotation = variable.Value.FindAnnotation(OriginType.AsCast);

				if(originAnnotation == null)
					continue;

				var annotationSite = originAnnotation.Site;

				if(!(annotationSite is BinaryExpressionSyntax binary) ||
					!binary.IsKind(SyntaxKind.AsExpression))
					continue;

				// An `as` that starts at or after the end of this node cannot feed it.
				if(binary.SpanStart >= node.Span.End ||
					!CheckVarNotReassigned(Model, binary.Left, node))
					continue;

				var existVariable =
					sourceVariables
						.OfType<ReferenceVariable>()
						.FirstOrDefault(variable =>
						SyntaxNodeUtils.AreNodesTheSameVariable(Model, binary.Left, variable.Node));

				if(existVariable != null) {
					existVariable.Value.ExcludeConstant(node, ContractType.Explicit);

					continue;
				}

				var containerVariable = Container.ReferenceVariables.FirstOrDefault(containerVar =>
					SyntaxNodeUtils.AreNodesTheSameVariable(Model, binary.Left, containerVar.Node));

				if(containerVariable == null)
					continue;

				var clonedVariable = containerVariable.Clone();
				clonedVariable.Value.ExcludeConstant(node, ContractType.Explicit);
				addedVariables.Add(clonedVariable);
			}

			sourceVariables.AddRange(addedVariables);
		}

		/// <summary>
		/// The divisor's integer value gets a Division event whose payload is a clone of the value
		/// at that point. When no matching integer variable is found, nothing is recorded.
		/// </summary>
		void SetDivisionAnnotation(ExpressionSyntax expression, IEnumerable<IntegerVariable> container) {
			var value = VirtualValuesUtils.FindVirtualVariable<IntegerVariable>(Model, container, expression)?.Value;

			if(value == null)
				return;

			value.AppendUtilizationEvent(expression, UtilizationEventType.Division, expression, value.Clone(false));
		}

		/// <summary>
		/// Builds a new variable with the given value. A ComparedToZero event is added only when
		/// the source value has none yet, the source is not constant, and the parent expression
		/// compares the result to zero.
		/// </summary>
		IntegerVariable CreateVariableWithOptionalAnnotations(ExpressionSyntax expression, List<IVirtualVariable> virtualValues, IntegerVariable integerVariable, IntegerVirtualValue virtualValue) {
			var result = new IntegerVariable(integerVariable.Node, integerVariable.Owner, virtualValue, integerVariable.IsConstant);

			if(integerVariable.Value.ContainsAnnotation(UtilizationEventType.ComparedToZero))
				return result;

			if(integerVariable.IsConstant)
				return result;

			if(!VirtualValuesUtils.IsVariableComparedToZero(Model, expression.Parent, virtualValues, result))
				return result;

			result.Value.AppendUtilizationEvent(expression, UtilizationEventType.ComparedToZero, expression, virtualValue.Clone(false));

			return result;
		}

		#region Commands
		/// <summary>
		/// Integer operands are summed and string operands are joined. Reference operands give a
		/// reference value with nullness, taint, sensitive-data origin and join annotations. Each
		/// result is constant only when both sides are constant.
		/// </summary>
		void AddBinaryExpression(BinaryExpressionSyntax node, List<IVirtualVariable> listVirtualVariables, IVirtualVariable left, IVirtualVariable right) {
			// A site is of lower priority only when it reads `Message` from an expression whose
			// type derives from Exception. Every other site is high priority.
			bool IsHighPrioritySite(SyntaxNode site) {
				if(site.SkipParenthesize() is MemberAccessExpressionSyntax memberAccess) {
					var typeSymbol = Model.GetTypeSymbol(memberAccess.Expression);

					if(typeSymbol != null && typeSymbol.IsSubclassOf(Model, typeof(Exception))) {
						return memberAccess.Name.Identifier.ValueText != nameof(Exception.Message);
					}
				}

				return true;
			}

			if(left is IntegerVariable leftIntegerVar && right is IntegerVariable rightIntegerVar)
				listVirtualVariables.Add(new IntegerVariable(
					node, null, leftIntegerVar.Value + rightIntegerVar.Value,
					leftIntegerVar.IsConstant && rightIntegerVar.IsConstant)
				);

			if(left is StringVariable leftStringVar && right is StringVariable rightStringVar) {
				var stringValue = leftStringVar.Value + rightStringVar.Value;

				listVirtualVariables.Add(new StringVariable(
					node, null, stringValue,
					leftStringVar.IsConstant && rightStringVar.IsConstant));
			}

			if(left is ReferenceVariable leftReferenceVar && right is ReferenceVariable rightReferenceVar) {
				var virtualValue = new ReferenceVirtualValue();

				// One side that is set and not null makes the whole concatenation non-null, so
				// `"a" + x` counts as explicitly non-null even when x is unknown.
				if(leftReferenceVar.Value.State == VirtualState.Set && leftReferenceVar.Value.IsNull == false
					|| rightReferenceVar.Value.State == VirtualState.Set && rightReferenceVar.Value.IsNull == false) {

					virtualValue = new ReferenceVirtualValue(isNull: false, contractType: ContractType.Explicit);
				}

				// When both sides carry taint, the left annotation is the one copied.
				var taintAnnotation = leftReferenceVar.Value.GetTaintAnnotation()
					?? rightReferenceVar.Value.GetTaintAnnotation();

				if(taintAnnotation != null)
					virtualValue.AppendTaintAnnotation(taintAnnotation.Site, taintAnnotation.SanitizationType);

				var leftType = Model.GetTypeSymbol(leftReferenceVar.Node);
				var rightType = Model.GetTypeSymbol(rightReferenceVar.Node);

				// An operand whose type derives from Exception becomes the sensitive-data origin
				// itself, and the left side is checked first.
				if(leftType != null && leftType.IsSubclassOf(Model, typeof(Exception))) {
					virtualValue.AppendOrigin(leftReferenceVar.Node, OriginType.SensitiveData);
				} else if(rightType != null && rightType.IsSubclassOf(Model, typeof(Exception))) {
					virtualValue.AppendOrigin(rightReferenceVar.Node, OriginType.SensitiveData);
				} else {
					var leftAnnotation = leftReferenceVar.Value.FindAnnotation(OriginType.SensitiveData);
					var rightAnnotation = rightReferenceVar.Value.FindAnnotation(OriginType.SensitiveData);

					if(leftAnnotation != null && rightAnnotation != null) {
						// When both sides carry sensitive origins, the right one wins unless its
						// site is an exception's Message read. For `e.Message + secret`, the right
						// site `secret` is kept.
						var annotation = IsHighPrioritySite(rightAnnotation.Site) ? rightAnnotation : leftAnnotation;

						virtualValue.AppendOrigin(annotation.Site, OriginType.SensitiveData);
					} else {
						var originAnnotation = leftAnnotation ?? rightAnnotation;

						if(originAnnotation != null)
							virtualValue.AppendOrigin(originAnnotation.Site, OriginType.SensitiveData);
					}
				}

				// Joins without a separator already on either side stay with the result; a new one
				// is recorded at this node with the left value as the value at the join.
				virtualValue.AppendAnnotations(leftReferenceVar.Value.FindAnnotations(OriginType.ConcatenationWithoutSeparator)
					.Concat(rightReferenceVar.Value.FindAnnotations(OriginType.ConcatenationWithoutSeparator)));

				// The checker reads each operand's string value from Results and takes the first
				// StringVariable, or null when there is none.
				if(BelraVex.ObmeRix.Core.Utils.IncorrectConcatenationUtils.IsIncorrectConcatenation(Model, node.Left, node.Right,
					expr => Results.TryGetValue(expr, out var vars) ? vars.OfType<StringVariable>().FirstOrDefault()?.Value : null, out _))
					virtualValue.AppendOrigin(node, OriginType.ConcatenationWithoutSeparator, leftReferenceVar.Value);

				listVirtualVariables.Add(new ReferenceVariable(
					node, null, virtualValue,
					leftReferenceVar.IsConstant && rightReferenceVar.IsConstant)
				);
			}
		}
		#endregion
	}
}
