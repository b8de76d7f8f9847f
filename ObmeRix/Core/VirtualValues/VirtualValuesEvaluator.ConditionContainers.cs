/*
 * Derives, for the condition rooted at Root, two cloned copies of Container that describe variable
 * state when the condition is true and when it is false. It also merges annotation-driven results
 * of invocations (side effects, throw contracts, halt calls and member values) into a container.
 * The shared dictionaries Annotations, ThrowVariables, HaltInvocations, ArgumentMembers,
 * InstanceValues and Results are filled by Evaluate, which prepares the evaluator and walks Root.
 * The public merge, throw and annotation entry points call Evaluate first. The container getters
 * do not call it; they read Container and GetConditionVariables directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	/// <summary>
	/// Основной класс, отвечающий за выполнение виртуальной обработки кода.
	/// </summary>
	public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
	{
		/// <summary>
		/// Marks member and element access owners as not null in the branch containers, choosing
		/// branches by which logical operators occur anywhere under Root.
		/// </summary>
		private void SetOwnersNotNull(
			ListEnumerable<ReferenceVariable> whenTrueVars,
			ListEnumerable<ReferenceVariable> whenFalseVars,
			bool considerAsAssignments = false
		)
		{
			// Collect() yields the access nodes under Root whose owners are treated as not null;
			// only member accesses and element accesses are used below.
			var ownersNotNullCollector = new OwnersNotNullCollector(Model, Root);
			var notNullOwnersNodes = ownersNotNullCollector.Collect();

			var accessNodes =
				notNullOwnersNodes.OfType<MemberAccessExpressionSyntax>().ToList();
			var elementAccessNodes =
				notNullOwnersNodes.OfType<ElementAccessExpressionSyntax>().ToList();

			// These flags look at the whole condition tree, not only the top-level operator, so a
			// nested || or ! anywhere changes which branches receive the calls with true.
			var anyLogicalOr = Root.DescendantNodesAndSelf().Where(item =>
										item.Kind() == SyntaxKind.LogicalOrExpression)
									.Any();
			var anyLogicalAnd = Root.DescendantNodesAndSelf().Where(item =>
										item.Kind() == SyntaxKind.LogicalAndExpression)
									.Any();
			var anyLogicalNot = Root.DescendantNodesAndSelf().Where(item =>
										item.Kind() == SyntaxKind.LogicalNotExpression)
									.Any();

			// The true branch gets the calls with the fourth argument true only for pure-&& (or
			// operator-free) conditions. For example, a.B != null && c > 0 has no || or !, so
			// whenTrueVars is updated here.
			if (!(anyLogicalOr || anyLogicalNot))
			{
				foreach (var node in accessNodes)
					VirtualValuesUtils.SetOwnersNotNull(
						Model, whenTrueVars, node,
						true, considerAsAssignments);
				foreach (var node in elementAccessNodes)
					VirtualValuesUtils.SetOwnersNotNull(
						Model, whenTrueVars, node,
						true, considerAsAssignments);
			}
			// Symmetrically, the false branch gets the true-flag calls only when there is no &&
			// and no !. For example, a.B == null || c > 0 qualifies, but the && example above does
			// not.
			if (!(anyLogicalAnd || anyLogicalNot))
			{
				foreach (var node in accessNodes)
					VirtualValuesUtils.SetOwnersNotNull(
						Model, whenFalseVars, node,
						true, considerAsAssignments);
				foreach (var node in elementAccessNodes)
					VirtualValuesUtils.SetOwnersNotNull(
						Model, whenFalseVars, node,
						true, considerAsAssignments);
			}

			// Whatever the operators are, every collected node is also passed with false to both
			// branches.
			foreach (var node in accessNodes)
			{
				VirtualValuesUtils.SetOwnersNotNull(
					Model, whenTrueVars, node, false, considerAsAssignments);
				VirtualValuesUtils.SetOwnersNotNull(
					Model, whenFalseVars, node, false, considerAsAssignments);
			}
			foreach (var node in elementAccessNodes)
			{
				VirtualValuesUtils.SetOwnersNotNull(
					Model, whenTrueVars, node, false, considerAsAssignments);
				VirtualValuesUtils.SetOwnersNotNull(
					Model, whenFalseVars, node, false, considerAsAssignments);
			}
		}

		/// <summary>
		/// Folds condition variables into a branch container: matches are combined with AND, and
		/// unmatched ones are cloned and added.
		/// </summary>
		private void MergeContainerWithConditionVariables(
			VirtualValuesContainer to, List<IVirtualVariable> from)
		{
			foreach (var variable in from)
			{
				// A null result means the container has no variable for this node yet, so the else
				// branch clones it in.
				var findedVar = VirtualValuesUtils.FindVirtualVariable(Model, to, variable);

				if (findedVar != null)
				{
					// The last access and null check nodes are saved before CopyFrom so that they
					// can be restored or cleared afterwards. They stay null for non-reference
					// variables.
					var referenceVarOfFirstContainer = findedVar as ReferenceVariable;
					var lastAccessNode = referenceVarOfFirstContainer?.Value.LastAccessNode;
					var lastNullCheck = referenceVarOfFirstContainer?.Value.LastNullCheck;

					// Если среди условных переменных что-то было, то при слиянии значений,
					// это будет обработано, как && между значениями. Поэтому ассциированные
					// с переменной условия не стираем (если бы они были, их бы перезаписали)
					findedVar.GetValue().CopyFrom(
						variable.GetValue().AndOperator(findedVar.GetValue())
					);

					// Если переменная была определена при слиянии, как присвоенная,
					// то в тех местах, где она используется в условных операторах, будет
					// использовано её значение после присвоения, что неверно, т.к.
					// сравнение может быть выполнено и до присвоения.
					// Поэтому необходимо разрешить обращения к переменной до её присвоения,
					// даже если до этого она не была присвоена.
					findedVar.GetValue().Assigned = variable.GetValue().Assigned;

					// Example: if the condition variable is assigned, both nodes are cleared to
					// null; otherwise the values captured before the AND merge are put back.
					if (referenceVarOfFirstContainer != null)
					{
						referenceVarOfFirstContainer.Value.LastAccessNode =
							variable.GetValue().Assigned ? null : lastAccessNode;
						referenceVarOfFirstContainer.Value.LastNullCheck =
							variable.GetValue().Assigned ? null : lastNullCheck;
					}
				}
				else
				{
					// A clone is added so the container never shares a value object with the
					// condition list.
					findedVar = variable.Clone();
					to.Add(findedVar);
				}
			}
			// Runs once after all variables are merged, so member values see the final state of
			// every owner.
			to.SyncMemberValues(Model);
		}

		/// <summary>
		/// Order matters: clone, add absent condition variables, reset, mark access and null-check
		/// nodes, mark owners, merge conditions, reset again, then fix integer ranges. A branch
		/// that is not calculated is returned as null.
		/// </summary>
		private Tuple<VirtualValuesContainer, VirtualValuesContainer>
		GetTrueAndFalseContainersInternal(
			bool setLastAccessNodeAndNullCheck,
			bool preserveAssignments = false,
			bool resetControlFlowSensitiveVariables = true,
			bool calculateTrueBranch = true,
			bool calculateFalseBranch = true,
			bool mergeInderectResults = false
		)
		{
			// Invocations are gathered once and reused for both branches when indirect results are
			// merged.
			var invocations =
				Root.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>().ToList();
			List<IVirtualVariable> conditionVariablesForTrueBranch = null;
			List<IVirtualVariable> conditionVariablesForFalseBranch = null;
			// The out list stays null when a branch is skipped; every later use of it is guarded
			// by the matching calculate flag.
			var trueConditionVariables =
				calculateTrueBranch
					? GetConditionVariables(true, out conditionVariablesForTrueBranch)
					: new List<IVirtualVariable>();
			// Throw variables recorded for Root are added to both branches, even to a skipped
			// branch's unused empty list.
			if (ThrowVariables.ContainsKey(Root))
				trueConditionVariables.AddRange(ThrowVariables[Root]);
			// Each branch gets its own clone of Container, so changes made for one branch never
			// reach the other.
			var clonedContainerTrue =
				Container.Clone(preserveAssignments);
			// Indirect results of each invocation in the condition are merged into the true clone
			// before the condition variables are applied.
			if (calculateTrueBranch && mergeInderectResults)
				invocations.ForEach(inv =>
				{
					MergeInterproceduralInderectResultsInternal(
						inv, true, clonedContainerTrue, out _);
				});
			var falseConditionVariables =
				calculateFalseBranch
					? GetConditionVariables(false, out conditionVariablesForFalseBranch)
					: new List<IVirtualVariable>();
			if (ThrowVariables.ContainsKey(Root))
				falseConditionVariables.AddRange(ThrowVariables[Root]);
			var clonedContainerFalse =
				Container.Clone(preserveAssignments);
			if (calculateFalseBranch && mergeInderectResults)
				invocations.ForEach(inv =>
				{
					MergeInterproceduralInderectResultsInternal(
						inv, true, clonedContainerFalse, out _);
				});

			// Condition variables missing from the clone are added first, so that the later merge
			// finds them by node.
			if (calculateTrueBranch)
			{
				VirtualValuesUtils.AddAbsentVariablesToContainer(
					Model, clonedContainerTrue, conditionVariablesForTrueBranch
				);
				VirtualValuesUtils.EnsureVirtualVariables(
					Model, Container, conditionVariablesForTrueBranch, false
				);
				// This first reset always uses true, true; the second reset, after merging, uses
				// the caller's resetControlFlowSensitiveVariables and false.
				VirtualValuesUtils.ResetChangedVariables(
					Model, Root, clonedContainerTrue, true, true
				);
			}
			if (calculateFalseBranch)
			{
				VirtualValuesUtils.AddAbsentVariablesToContainer(
					Model, clonedContainerFalse, conditionVariablesForFalseBranch
				);
				VirtualValuesUtils.EnsureVirtualVariables(
					Model, Container, conditionVariablesForFalseBranch, false
				);
				VirtualValuesUtils.ResetChangedVariables(
					Model, Root, clonedContainerFalse, true, true
				);
			}

			// Помечаем узлы, которые могли приводить к null,
			// чтобы проверить в IsExpressionNull, что узел
			// относится сам с себе, а не к чему-то другому.
			if (setLastAccessNodeAndNullCheck)
			{
				// Marks both clones together, so each branch has its access and null-check nodes
				// set in the same pass.
				SetLastAccessNode(clonedContainerTrue, clonedContainerFalse, true);
				SetLastNullCheck(clonedContainerTrue, clonedContainerFalse);
			}

			// Помечаем узлы для членов классов, которые стали not null
			// по какому-то условию.
			SetOwnersNotNull(
				clonedContainerTrue.ReferenceVariables,
				clonedContainerFalse.ReferenceVariables,
				preserveAssignments
			);

			// Merging happens after owners are marked, so that the AND with condition values acts
			// on the marked state.
			if (calculateTrueBranch)
				MergeContainerWithConditionVariables(
					clonedContainerTrue, trueConditionVariables);
			if (calculateFalseBranch)
				MergeContainerWithConditionVariables(
					clonedContainerFalse, falseConditionVariables);

			if (calculateTrueBranch)
				VirtualValuesUtils.ResetChangedVariables(
					Model, Root,
					clonedContainerTrue,
					resetControlFlowSensitiveVariables, false);
			if (calculateFalseBranch)
				VirtualValuesUtils.ResetChangedVariables(
					Model, Root,
					clonedContainerFalse,
					resetControlFlowSensitiveVariables, false);

			// На случай, если утверждения такие:
			// if (a && b || c)
			// || может обнулить переменные, относящиеся к условиям, стоящим до него, т.е. a и b.
			// Чтобы избежать этого, после основных операций со значениями (слияния),
			// зафиксируем результат их действия.
			var usedExpressions =
				Root.DescendantNodesAndSelf().OfType<ExpressionSyntax>().ToList();
			// Only integer variables are considered; reference and other variable kinds keep their
			// ranges as merged.
			var variablesAffectedFromConditions = new List<IntegerVariable>();
			if (calculateTrueBranch)
				variablesAffectedFromConditions.AddRange(
					clonedContainerTrue.IntegerVariables
				);
			if (calculateFalseBranch)
				variablesAffectedFromConditions.AddRange(
					clonedContainerFalse.IntegerVariables
				);
			// Example: for if (i > 0 || j < 5), the variables for i and j match expressions under
			// Root, so their ranges become precise in both clones.
			foreach (var variable in variablesAffectedFromConditions)
			{
				bool IsUsed(ExpressionSyntax expression)
				{
					return SyntaxNodeUtils.AreNodesTheSameVariable(
						Model, expression, variable.Node, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null,
						null, true
						);
				}
				// Matching compares by value, so a different syntax node that refers to the same
				// variable still counts as used.
				if (usedExpressions.Any(IsUsed))
				{
					variable.Value.MarkRangesAsPrecise();
				}
			}

			return Tuple.Create(
				calculateTrueBranch ? clonedContainerTrue : null,
				calculateFalseBranch ? clonedContainerFalse : null
			);
		}

		/// <summary>
		/// This is the only wrapper that merges indirect invocation results; all three wrappers
		/// keep control-flow-sensitive variables and mark last access and null-check nodes.
		/// </summary>
		public Tuple<VirtualValuesContainer, VirtualValuesContainer>
		GetTrueAndFalseContainers(bool preserveAssignments = false)
		{
			return GetTrueAndFalseContainersInternal(
				setLastAccessNodeAndNullCheck: true,
				preserveAssignments: preserveAssignments,
				resetControlFlowSensitiveVariables: false,
				mergeInderectResults: true
			);
		}

		/// <summary>
		/// Skips the false branch, so Item2 is null and only Item1 is meaningful.
		/// </summary>
		public VirtualValuesContainer GetTrueContainer(bool preserveAssignments = false)
		{
			return GetTrueAndFalseContainersInternal(
				setLastAccessNodeAndNullCheck: true,
				preserveAssignments: preserveAssignments,
				resetControlFlowSensitiveVariables: false,
				calculateFalseBranch: false
			).Item1;
		}

		/// <summary>
		/// Skips the true branch, so Item1 is null and only Item2 is meaningful.
		/// </summary>
		public VirtualValuesContainer GetFalseContainer(bool preserveAssignments = false)
		{
			return GetTrueAndFalseContainersInternal(
				setLastAccessNodeAndNullCheck: true,
				preserveAssignments: preserveAssignments,
				resetControlFlowSensitiveVariables: false,
				calculateTrueBranch: false
			).Item2;
		}

		public List<IVirtualVariable> GetReachableThrowVariables()
		{
			// The flag is set before Evaluate so that the walk records throws based on
			// reachability; it is not reset here.
			_calculateThrowBasedOnReachability = true;
			Evaluate();

			var throwVariables = new List<IVirtualVariable>();
			// Results are filtered to Throw contracts, and then every throw variable recorded for
			// Root is appended.
			if (Results.ContainsKey(Root))
				foreach(var variable in Results[Root])
			{
					if (variable.GetValue().ContractType == ContractType.Throw)
						throwVariables.Add(variable);
			}
			if (ThrowVariables.ContainsKey(Root))
				throwVariables.AddRange(ThrowVariables[Root]);

			return throwVariables;
		}

		public void MergeInterproceduralInderectResults(
			ExpressionSyntax invocation,
			bool resetDereferencedVars,
			out bool isHaltInvocation,
			Func<IVirtualVariable, bool> mergeVariablePredicate = null
		)
		{
			// Evaluate runs first so that Annotations and the other per-invocation dictionaries
			// are filled before the merge reads them into Container.
			Evaluate();
			MergeInterproceduralInderectResultsInternal(
				invocation, resetDereferencedVars, Container, out isHaltInvocation,
				mergeVariablePredicate);
		}

		private void
		MergeInterproceduralInderectResultsInternal(
			ExpressionSyntax invocation,
			bool resetDereferencedVars,
			VirtualValuesContainer container,
			out bool isHaltInvocation,
			Func<IVirtualVariable, bool> mergeVariablePredicate = null
		)
		{
			// The out value starts as false and becomes true only when the invocation is always
			// executed and is a recorded halt invocation.
			isHaltInvocation = false;
			var modifiableVariables =
				Annotations.ContainsKey(invocation)
					? Annotations[invocation]
					: null;

			if (modifiableVariables != null)
				foreach (var variable in modifiableVariables)
				{
					// With a null predicate every variable is merged; a variable is skipped only
					// when the predicate returns false.
					if (mergeVariablePredicate?.Invoke(variable) == false)
						continue;

					var findedVariable =
						VirtualValuesUtils.FindVirtualVariable(Model, container, variable);

					// Если переменной нет, то могло так случиться, что не была создана переменная,
					// в тот момент, когда она была задействована, поэтому создадим её и добавим
					// в контейнер, чтобы изменения появлись в нужном контейнере.
					if (findedVariable == null)
					{
						// Only a created variable of the same runtime type as the annotated one is
						// accepted; otherwise nothing is added and the variable is skipped.
						findedVariable =
							VirtualValuesUtils.CreateVariablesForNode(
								variable.GetNode(), Model)
								.FirstOrDefault(x => variable.GetType() == x.GetType());

						if (findedVariable != null)
							container.Add(findedVariable);
					}
					if (findedVariable != null)
					{
						// Тут используем значения, созданные на основе аннотаций, поэтому можно
						// наследовать аннотации (аннотации сайтов далее никуда не используются).
						var parentValue = findedVariable.GetValue();
						// Utilization events are copied onto the container's value using each
						// annotation's originating node.
						var parentAnnotations =
							from annotation in variable.GetValue().Annotations.OfType
								<VariableAnnotation<UtilizationEventType>>()
							select annotation;
						parentAnnotations.ToList()
							.ForEach(
								annotation =>
									parentValue.AppendUtilizationEvent(
										annotation.OriginatingNode, annotation));

						// The reset applies only to reference variables that may be null, are not
						// inside a return statement and were dereferenced by the called code.
						if (resetDereferencedVars
							&& findedVariable is ReferenceVariable isNullableVariable
							&& !findedVariable.GetNode().AncestorsAndSelf(true)
										.OfType<ReturnStatementSyntax>().Any()
							&& isNullableVariable.Value.isNullOrPotentialNull)
						{
							if (variable.GetValue().Annotations.Any(annotation =>
									annotation is VariableAnnotation<UtilizationEventType>
									utilizationAnnotation
									&& utilizationAnnotation.Type ==
									UtilizationEventType.Dereference))
							{
								// Assignments, counts and annotations survive the reset; only the
								// last null check is dropped.
								isNullableVariable.Value.ResetToDefault(
									preserveAssignments: true, preserveCount: true, preserveLastNullCheck: false, preserveAnnotations: true);
							}
						}
					}
				}
			// Throw contracts, halt status, argument members and instance values are applied only
			// for invocations that always execute.
			if (VirtualValuesUtils.IsMethodAlwaysExecuted(invocation))
			{
				var throwVariables =
					ThrowVariables.ContainsKey(invocation)
						? ThrowVariables[invocation]
						: null;

				if (throwVariables != null)
				{
					VirtualValuesUtils.EnsureVirtualVariables(
						Model, container, throwVariables, false
					);
					foreach (var variable in throwVariables)
					{
						var findedVariable =
							VirtualValuesUtils.FindVirtualVariable(
								Model, container, variable
							);

						if (findedVariable != null)
						{
							// Same rule as for annotations: a null predicate merges, and false
							// skips.
							if (!(mergeVariablePredicate?.Invoke(findedVariable) ?? true))
								continue;

							// A throw value is not copied when a dereference of a possibly null
							// value is recorded at a site inside the same method or property as
							// the invocation.
							if (
								findedVariable is ReferenceVariable refVar
								&& refVar.Value.Annotations.OfType
									<VariableAnnotation<UtilizationEventType>>()
									.Any(
										annotation =>
											annotation.Type ==
											UtilizationEventType.Dereference
											&& annotation.ValueAtSite is
												ReferenceVirtualValue annotationValue
											&& annotationValue.isNullOrPotentialNull
											&& (invocation.FirstAncestorOrSelf<SyntaxNode>(
													anc =>
														anc.Kind() == SyntaxKind.MethodDeclaration ||
														anc.Kind() == SyntaxKind.PropertyDeclaration)
													?.Contains(annotation.Site)
												?? false)
								)
							)
							{
								continue;
							}
							// Copies the throw contract value onto the container's variable.
							findedVariable.GetValue()
								.CopyFrom(variable.GetValue(), false, false);
						}
					}
				}

				if (HaltInvocations.Contains(invocation))
				{
					isHaltInvocation = true;
				}

				// For each argument node, member values recorded by the call are synced into that
				// argument's member-containing value.
				var argumentMembers =
					ArgumentMembers.ContainsKey(invocation)
						? ArgumentMembers[invocation]
						: null;

				if (argumentMembers != null)
				{
					foreach (var memberValues in argumentMembers)
					{
						var containingValuesForFoundVariables =
							VirtualValuesUtils.GetOrCreateVirtualVariables(
								Model, memberValues.Key, container, _cancellationToken)
								.Select(var => var.GetValue())
								.OfType<MemberContainingValue>()
								.FirstOrDefault();

						containingValuesForFoundVariables?
							.SyncMemberValues(memberValues.Value, Model);
					}
				}

				var instanceValuesEach =
					InstanceValues.ContainsKey(invocation)
						? InstanceValues[invocation]
						: null;

				if (instanceValuesEach != null)
				{
					// The instance whose members change: x for x.M(), the member access target,
					// the left side of an assignment or the declarator for new T(). For this.M()
					// and base.M() it stays null.
					SyntaxNode sourceNode = null;

					if (invocation is InvocationExpressionSyntax invocationSyntax)
					{
						if (invocationSyntax.Expression
							is MemberAccessExpressionSyntax { Expression: not ThisExpressionSyntax and not BaseExpressionSyntax } memberAccess)
						{
							sourceNode = memberAccess.Expression;
						}
					}
					else if (invocation is MemberAccessExpressionSyntax memberAccess)
					{
						sourceNode = memberAccess.Expression;
					}
					else if (invocation is ObjectCreationExpressionSyntax)
					{
						if (invocation.Parent is AssignmentExpressionSyntax assignmentExpression)
						{
							sourceNode = assignmentExpression.Left;
						}
						else if (invocation.ParentSkippingParenthesized()?.Parent is VariableDeclaratorSyntax variableDeclarator)
						{
							sourceNode = variableDeclarator;
						}
					}

					// инстанс
					if (sourceNode != null)
					{
						// Instance values are applied only when the source node can own a
						// member-containing value.
						if (VirtualValuesUtils.IsValidOwnerForMemberContainingValue(Model, sourceNode))
						{
							MemberContainingValue targetMemberObject =
								VirtualValuesUtils.GetOrCreateVirtualVariables(
									Model, sourceNode, container, _cancellationToken)
									.Select(var => var.GetValue()).OfType<MemberContainingValue>()
									.FirstOrDefault();

							if (targetMemberObject != null)
								foreach (var instanceVal in instanceValuesEach)
									targetMemberObject.AddOrUpdateMemberValues(
										instanceVal.Key, instanceVal.Value, true);
						}
					}
					else
					{	// в случае обращения к инстансу объекта - напрямую переменной, и объекту через this
						// With no source node, calls such as M() and this.M() change members of
						// the current instance, so container variables are matched to each
						// instance value key by symbol.
						if (invocation is InvocationExpressionSyntax invNode &&
							(invNode.Expression is IdentifierNameSyntax ||
							invNode.Expression is MemberAccessExpressionSyntax
															{ Expression: ThisExpressionSyntax or BaseExpressionSyntax }))
						{
							var vars = container.AllVariables;
							foreach (var instanceVal in instanceValuesEach)
							{
								// This query is lazy and is re-run on each Any and FirstOrDefault
								// below.
								var filteredVars = vars.Where(var =>
									(mergeVariablePredicate?.Invoke(var) ?? true) &&
										Model.GetSymbol(var.GetNode())
										.EqualsSymbol(instanceVal.Key, true)
										).Select(var => var.GetValue());

								if (filteredVars.Any())
								{
									foreach (var val in instanceVal.Value)
									{
										// For each recorded value, only a container value of the
										// same runtime type receives it.
										var var = filteredVars.FirstOrDefault(v => v.GetType() == val.GetType());

										if (var != null)
										{
											// The assigned and reassigned flags and the last nodes
											// are saved so that CopyFrom cannot clear them: true
											// flags are restored, and the nodes are restored when
											// the incoming value is unassigned.
											var wasAssigned = var.Assigned;

											bool wasReassigned = false;
											SyntaxNode wasLastAccessNode = null;
											SyntaxNode wasNullCheck = null;
											if (var is ReferenceVirtualValue referenceVar)
											{
												wasReassigned = referenceVar.ReAssigned;
												wasLastAccessNode = referenceVar.LastAccessNode;
												wasNullCheck = referenceVar.LastNullCheck;
											}

											var.CopyFrom(val, true, false);
											if (wasAssigned)
												var.Assigned = wasAssigned;
											if (var is ReferenceVirtualValue referenceVirtualValue)
											{
												if (wasReassigned)
													referenceVirtualValue.ReAssigned = wasReassigned;
												if (!val.Assigned)
													VirtualValuesUtils.SetLastOfNodes(referenceVirtualValue, wasLastAccessNode, wasNullCheck, false, true);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public void Evaluate(bool branch = true)
		{
			// When cancellation is requested, nothing runs and the dictionaries keep their earlier
			// contents.
			if (_cancellationToken.IsCancellationRequested)
			{
				return;
			}

			// PrepareEvaluator must run before the walk; Visit then descends from Root through the
			// syntax walker.
			PrepareEvaluator(branch);
			Visit(Root);
		}

		public List<IVirtualVariable> GetAnnotatedVariables(
			ExpressionSyntax invocation
		)
		{
			Evaluate();
			var annotatedNodes =
				Annotations.ContainsKey(invocation)
					? Annotations[invocation]
					: new List<IVirtualVariable>();
			// The returned list is the instance stored in Annotations when one exists, so
			// contracts set here are visible through that dictionary too.
			SetContractsFromVariables(annotatedNodes, Container, Model);

			return annotatedNodes;
		}
	}
}
