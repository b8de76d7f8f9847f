/*
 * Tracks, for each reference variable of a flow-analysis container, the last syntax node where it
 * was dereferenced and the last node where it was compared with null, and merges these facts
 * between containers. MergeVirtualValuesContainers folds one container into another and keeps the
 * later node of each pair through GetLastOfNodes and SetLastOfNodes. The SetLastAccessNode
 * overloads pass member access, element access and foreach expressions to SetLastAccessNodeCore.
 * The SetLastNullCheck overloads recognise null comparisons, coalesce,
 * IsNullOrEmpty/IsNullOrWhiteSpace, ReferenceEquals, HasValue and conditional access, and record
 * them through SetLastNullCheckInternal. EnsureVirtualVariables and SetOwnersNotNull add or
 * constrain variables, and a few predicates classify invocations by name.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;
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
		/// For each variable of from, a matching variable in to receives the OrOperator of both
		/// values; with no match, a clone is added, or a default-valued clone when
		/// initializeWithDefault is set. Assigned flags are ORed when mergeAssigned is set and
		/// cleared otherwise. SyncOwnerValues runs once, after every variable is merged.
		/// </summary>
		public static void MergeVirtualValuesContainers(
			SemanticModelAdapter model,
			VirtualValuesContainer from,
			VirtualValuesContainer to,
			bool initializeWithDefault,
			bool mergeAssigned = true,
			bool twoWayAssignmentMerge = true,
			bool intersectParamAnnotations = false,
			bool ensureVariables = false)
		{
			// EnsureVirtualVariables is called with from as the container and to's variable list
			// as input, so from can gain variables derived from to's list before the loop walks
			// from.
			if (ensureVariables)
			{
				EnsureVirtualVariables(model, from, to._allVariables, true);
			}

			foreach (var fromVar in from)
			{
				// The to-side nodes are read before CopyFrom runs, so the later-of comparison at
				// the end uses the nodes to held before this merge.
				SyntaxNode toLastAccessNode = null, toLastNullCheck = null;
				var fromRVar = fromVar as ReferenceVariable;
				var toVar = FindVirtualVariable(model, to, fromVar);
				var toRVar = toVar as ReferenceVariable;

				if (toVar != null)
				{
					toLastAccessNode = toRVar?.Value.LastAccessNode;
					toLastNullCheck = toRVar?.Value.LastNullCheck;
					HashSet<VariableAnnotation<OriginType>> toParameterAnnotations = null;
					HashSet<VariableAnnotation<OriginType>> fromParameterAnnotations = null;
					// Only origins of type Parameter are gathered; the from side is collected only
					// if to had any, because an intersection with an empty set has nothing to
					// keep.
					if (intersectParamAnnotations)
					{
						foreach (var annotation in toVar.GetValue().Annotations)
						{
							if (annotation is VariableAnnotation<OriginType> va && va.Type == OriginType.Parameter)
							{
								if (toParameterAnnotations == null)
								{
									toParameterAnnotations = new HashSet<VariableAnnotation<OriginType>>();
								}

								toParameterAnnotations.Add(va);
							}
						};

						if (toParameterAnnotations != null)
						{
							foreach (var annotation in fromVar.GetValue().Annotations)
							{
								if (annotation is VariableAnnotation<OriginType> va && va.Type == OriginType.Parameter)
								{
									if (fromParameterAnnotations == null)
									{
										fromParameterAnnotations = new HashSet<VariableAnnotation<OriginType>>();
									}

									fromParameterAnnotations.Add(va);
								}
							};
						}
					}

					var virtVal = toVar.GetValue();
					// CopyFrom writes the combined value into the object to already holds, so
					// virtVal and toVar keep pointing at the merged value.
					virtVal.CopyFrom(toVar.GetValue().OrOperator(fromVar.GetValue()));

					// Parameter origins become the intersection of both sides: to with {p1, p2}
					// and from with {p2} ends with only p2. If either side had none, every
					// parameter origin is removed.
					if (intersectParamAnnotations)
					{
						virtVal.RemoveAnnotations(OriginType.Parameter);

						if (fromParameterAnnotations != null && toParameterAnnotations != null)
						{
							fromParameterAnnotations.IntersectWith(toParameterAnnotations);
							foreach (var annotation in fromParameterAnnotations)
							{
								virtVal.AppendOrigin(annotation.OriginatingNode, annotation.Type);
							}
						}
					}
				}
				else
				{
					// A default-valued clone starts with no nodes. A full clone keeps from's
					// nodes, which are then compared with themselves by GetLastOfNodes and stay
					// unchanged.
					if (initializeWithDefault)
					{
						toVar = fromVar.CloneWithDefaultValue();
						toRVar = toVar as ReferenceVariable;
						toLastAccessNode = null;
						toLastNullCheck = null;
					}
					else
					{
						toVar = fromVar.Clone();
						toRVar = toVar as ReferenceVariable;
						toLastAccessNode = fromRVar?.Value.LastAccessNode;
						toLastNullCheck = fromRVar?.Value.LastNullCheck;
					}
					to.Add(toVar);
				}

				// With mergeAssigned, ReAssigned on to is ORed before the later SetLastOfNodes
				// call reads it.
				if (mergeAssigned)
				{
					toVar.GetValue().Assigned |= fromVar.GetValue().Assigned;
					if (toRVar != null)
					{
						toRVar.Value.ReAssigned |= fromRVar.Value.ReAssigned;
					}
				}
				else
				{
					toVar.GetValue().Assigned = false;
					if (toRVar != null)
					{
						toRVar.Value.ReAssigned = false;
					}
				}

				// Each node becomes the later of the from and to nodes. Both nodes are cleared
				// when from was reassigned, or when to was reassigned and twoWayAssignmentMerge is
				// set.
				if (toRVar != null)
				{
					SetLastOfNodes(
						toRVar,
						GetLastOfNodes(fromRVar.Value.LastAccessNode, toLastAccessNode),
						GetLastOfNodes(fromRVar.Value.LastNullCheck, toLastNullCheck),
						fromRVar.Value.ReAssigned || (twoWayAssignmentMerge && toRVar.Value.ReAssigned));
				}
			}

			to.SyncOwnerValues();
		}

		public static void SetLastOfNodes(
			ReferenceVariable toVar,
			SyntaxNode lastAccessNode,
			SyntaxNode lastNullCheck,
			bool setToNullCondition,
			bool rewriteCondition = true)
		{
			SetLastOfNodes(toVar.Value, lastAccessNode, lastNullCheck, setToNullCondition, rewriteCondition);
		}

		/// <summary>
		/// setToNullCondition takes precedence and clears both nodes whatever is passed. Without
		/// it, rewriteCondition false leaves the value untouched.
		/// </summary>
		public static void SetLastOfNodes(
			ReferenceVirtualValue toVal,
			SyntaxNode lastAccessNode,
			SyntaxNode lastNullCheck,
			bool setToNullCondition,
			bool rewriteCondition = true)
		{
			if (setToNullCondition)
			{
				toVal.LastAccessNode = null;
				toVal.LastNullCheck = null;
				return;
			}

			if (rewriteCondition)
			{
				toVal.LastAccessNode = lastAccessNode;
				toVal.LastNullCheck = lastNullCheck;
			}
		}

		/// <summary>
		/// Picks the node with the higher GetLineNumber value, counting a null node as 0; ties go
		/// to leftNode. For example, left at 12 and right at 30 returns right, while both at 12
		/// returns left.
		/// </summary>
		public static SyntaxNode GetLastOfNodes(SyntaxNode leftNode, SyntaxNode rightNode)
		{
			if (leftNode == null && rightNode == null) return null;

			var leftLine = leftNode != null ? leftNode.GetLineNumber() : 0;
			var rightLine = rightNode != null ? rightNode.GetLineNumber() : 0;

			if (leftLine < rightLine)
			{
				return rightNode;
			}
			else
			{
				return leftNode;
			}
		}

		/// <summary>
		/// Records expression as the last dereference point of its reference variable. Nothing is
		/// recorded inside for-loop incrementors.
		/// </summary>
		private static void SetLastAccessNodeCore(
			SemanticModelAdapter model, ExpressionSyntax expression,
			VirtualValuesContainer container,
			bool analyzeFullExpression,
			CancellationToken cancellationToken)
		{
			if (expression.IsInsideForIncrementors())
			{
				return;
			}

			// If the same expression is passed by ref or out to any invocation within its full
			// expression, the call can assign it, so nothing is recorded.
			var fullExpression = GetFullExpression(expression, true);
			var invocations = fullExpression?.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>().ToList();

			if (invocations != null)
			{
				foreach (var invocation in invocations)
				{
					foreach (var arg in invocation.ArgumentList.Arguments)
					{
						if (arg.RefOrOutKeyword.IsKindEqual(SyntaxKind.RefKeyword, SyntaxKind.OutKeyword)
						 && AreNodesEqual(model, arg.Expression, expression))

						{
							return;
						}
					}
				}
			}

			// Only reference or nullable types are tracked. A value already Set and known non-null
			// is skipped, as is an Empty state, a volatile expression or one inside nameof.
			// Otherwise the variable is ensured, looked up and given the new LastAccessNode.
			if (model.GetSymbol(expression).GetTypeSymbol().IsReferenceTypeOrNullable())
			{
				var refValVal = GetReferenceVirtualValue(model, container, expression, analyzeFullExpression, cancellationToken);
				if (refValVal.State == VirtualState.Set && refValVal.IsNull == false)
				{
				}
				else if (refValVal.State != VirtualState.Empty && !IsVolatile(model, expression) && !expression.IsInsideNameof())
				{
					container.EnsureReferenceVariable(model, expression);
					var varToSet = FindVirtualVariable<ReferenceVariable>(model, container.ReferenceVariables, expression);
					if (varToSet != null)
					{
						varToSet.Value.LastAccessNode = expression;
					}
				}
			}
		}

		/// <summary>
		/// Returns early when IsNullableMemberOrExtensionMethod holds. Otherwise the receiver, not
		/// the whole access, is passed on.
		/// </summary>
		public static void SetLastAccessNode(
			SemanticModelAdapter model,
			MemberAccessExpressionSyntax memberAccess,
			VirtualValuesContainer container,
			bool analyzeFullExpression,
			CancellationToken cancellationToken)
		{
			if (model.IsNullableMemberOrExtensionMethod(memberAccess))
				return;

			SetLastAccessNodeCore(model, memberAccess.Expression, container, analyzeFullExpression, cancellationToken);
		}

		/// <summary>
		/// The expression being indexed is what gets recorded.
		/// </summary>
		public static void SetLastAccessNode(
			SemanticModelAdapter model,
			ElementAccessExpressionSyntax elementAccess,
			VirtualValuesContainer container,
			bool analyzeFullExpression,
			CancellationToken cancellationToken)
		{
			SetLastAccessNodeCore(model, elementAccess.Expression, container, analyzeFullExpression, cancellationToken);
		}

		/// <summary>
		/// The collection expression of the foreach is what gets recorded.
		/// </summary>
		public static void SetLastAccessNode(
			SemanticModelAdapter model,
			CommonForEachStatementSyntax forEach,
			VirtualValuesContainer container,
			bool analyzeFullExpression,
			CancellationToken cancellationToken)
		{
			SetLastAccessNodeCore(model, forEach.Expression, container, analyzeFullExpression, cancellationToken);
		}

		/// <summary>
		/// Returns true for check sites that SetLastNullCheckInternal stores as null: inside an
		/// assert method, a declaration or assignment, a complex expression or a query body. It
		/// also returns true for a simple member access containing any invocation whose
		/// IsReentrantMethod result is not true, which covers both false and null.
		/// </summary>
		private static bool IsBadNodeForLastNullCheck(SyntaxNode lastNullCheckNode, SyntaxNode variableNode, SemanticModelAdapter model)
		{
			if (lastNullCheckNode.IsInsideAssertMethod(model))
			{
				return true;
			}

			if (lastNullCheckNode.IsInsideDeclarationOrAssignment())
			{
				return true;
			}

			if (lastNullCheckNode.IsInsideComplexExpression())
			{
				return true;
			}

			if (lastNullCheckNode.IsInsideQueryBody())
			{
				return true;
			}

			if (variableNode.IsKind(SyntaxKind.SimpleMemberAccessExpression) &&
				variableNode.DescendantNodes().OfType<InvocationExpressionSyntax>().Any(invocation => model.IsReentrantMethod(invocation) != true))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Any binary expression with a null literal on either side counts, after
		/// SkipSuppressNullable, so both a == null and null != a record a. For ?? the left operand
		/// is recorded. Each recorded side is ensured first, and volatile sides are skipped.
		/// </summary>
		public static void SetLastNullCheck(
			SemanticModelAdapter model,
			BinaryExpressionSyntax binary,
			VirtualValuesContainer container,
			bool ignoreAssigned = false)
		{
			var leftSkip = binary.Left.SkipSuppressNullable();
			var rightSkip = binary.Right.SkipSuppressNullable();
			if (leftSkip.Kind() == SyntaxKind.NullLiteralExpression)
			{
				if (!IsVolatile(model, binary.Right))
				{
					container.EnsureReferenceVariable(model, binary.Right);
					SetLastNullCheckInternal(model, binary, binary.Right, container, ignoreAssigned);
				}
			}
			if (rightSkip.Kind() == SyntaxKind.NullLiteralExpression || binary.IsKind(SyntaxKind.CoalesceExpression))
			{
				if (!IsVolatile(model, binary.Left))
				{
					// The return only affects the left operand, because the right-hand null case
					// has already been handled above.
					if (binary.Left is InvocationExpressionSyntax) return;

					container.EnsureReferenceVariable(model, binary.Left);
					SetLastNullCheckInternal(model, binary, binary.Left, container, ignoreAssigned);
				}
			}
		}

		/// <summary>
		/// Unlike the binary overload, this overload calls no EnsureReferenceVariable, so the value
		/// comes straight from GetReferenceVirtualValue.
		/// </summary>
		public static void SetLastNullCheck(
			SemanticModelAdapter model,
			InvocationExpressionSyntax invocation,
			VirtualValuesContainer container,
			CancellationToken cancellationToken,
			bool ignoreAssigned = false)
		{
			if (invocation.Expression is MemberAccessExpressionSyntax ma)
			{
				// Only the method name is compared, not the containing type. With no arguments the
				// receiver is the checked expression, as in s.IsNullOrEmpty(); with one argument
				// that argument is checked, as in string.IsNullOrEmpty(s).
				if (ma.Name.Identifier.Text == "IsNullOrEmpty"
				 || ma.Name.Identifier.Text == "IsNullOrWhiteSpace")
				{
					ExpressionSyntax expression = null;
					if (invocation.ArgumentList.Arguments.Count == 0)
					{
						expression = ma.Expression;
					}
					if (invocation.ArgumentList.Arguments.Count == 1)
					{
						expression = invocation.ArgumentList.Arguments.First().Expression;
					}
					if (expression != null && !IsVolatile(model, expression))
					{
						SetLastNullCheckInternal(model, invocation, expression, container, ignoreAssigned, cancellationToken);
					}
				}
			}

			// ReferenceEquals is matched as a bare name or through member access, and only with
			// exactly two arguments; a null literal in either position records the other argument.
			var identifier = invocation.Expression as IdentifierNameSyntax;
			SimpleNameSyntax name = identifier;
			if (name == null)
			{
				ma = invocation.Expression as MemberAccessExpressionSyntax;
				if (ma != null)
				{
					name = ma.Name;
				}
			}

			if (name != null)
			{
				if (name.Identifier.Text == "ReferenceEquals")
				{
					if (invocation.ArgumentList.Arguments.Count == 2)
					{
						var arg1 = invocation.ArgumentList.Arguments[0].Expression;
						var arg2 = invocation.ArgumentList.Arguments[1].Expression;
						if (arg1.SkipSuppressNullable().Kind() == SyntaxKind.NullLiteralExpression && !IsVolatile(model, arg2))
						{
							SetLastNullCheckInternal(model, invocation, arg2, container, ignoreAssigned, cancellationToken);
						}

						if (arg2.SkipSuppressNullable().Kind() == SyntaxKind.NullLiteralExpression && !IsVolatile(model, arg1))
						{
							SetLastNullCheckInternal(model, invocation, arg1, container, ignoreAssigned, cancellationToken);
						}
					}
				}
			}
		}

		public static void SetLastNullCheck(
			SemanticModelAdapter model,
			MemberAccessExpressionSyntax memberAccess,
			VirtualValuesContainer container,
			CancellationToken cancellationToken,
			bool ignoreAssigned = false)
		{
			// Only HasValue on a nullable member counts; its receiver is recorded as null-checked.
			if (model.IsNullableMember(memberAccess, nameof(Nullable<bool>.HasValue)))
				SetLastNullCheckInternal(model, memberAccess, memberAccess.Expression, container, ignoreAssigned, cancellationToken);
		}

		public static void SetLastNullCheck(
			SemanticModelAdapter model,
			ConditionalAccessExpressionSyntax conditionalAccess,
			VirtualValuesContainer container,
			bool ignoreAssigned = false)
		{
			// For a?.b, the part before ?. is ensured and recorded as null-checked at the
			// conditional access node.
			container.EnsureReferenceVariable(model, conditionalAccess.Expression);
			SetLastNullCheckInternal(model, conditionalAccess, conditionalAccess.Expression, container, ignoreAssigned);
		}

		/// <summary>
		/// Reads the value without full-expression analysis. When ignoreAssigned is set, values
		/// already marked Assigned are left alone.
		/// </summary>
		private static void SetLastNullCheckInternal(
				SemanticModelAdapter model,
				SyntaxNode lastNullCheckNode,
				ExpressionSyntax variableNode,
				VirtualValuesContainer container,
				bool ignoreAssigned,
				CancellationToken cancellationToken = default)
		{
			var refValVal = GetReferenceVirtualValue(model, container, variableNode, false, cancellationToken);
			if (!ignoreAssigned || !refValVal.Assigned)
			{
				// A filtered check site stores null rather than being skipped, so it also erases
				// any earlier LastNullCheck.
				var toSet = IsBadNodeForLastNullCheck(lastNullCheckNode, variableNode, model) ? null : lastNullCheckNode;
				refValVal.LastNullCheck = toSet;
			}
		}

		/// <summary>
		/// Looks up the declaring syntax for each listed variable and lets FindMatchingVariable
		/// decide whether a new variable results. With ensureVariableDeclarators, the result is
		/// replaced by the out value of IsDeclarationWithoutInitialization.
		/// </summary>
		public static void EnsureVirtualVariables(
					SemanticModelAdapter model,
					VirtualValuesContainer container,
					List<IVirtualVariable> virtualVariables,
					bool ensureVariableDeclarators = false)
		{
			var newVars = new List<IVirtualVariable>();
			void ensureVariablesOfKind<T1, T2>(
							IEnumerable<T1> variables,
							Func<T2> newVirtVal = null)
				where T1 : IVirtualVariable
				where T2 : IVirtualValue
			{
				foreach (var variable in variables)
				{
					// For parameters, only a MethodDeclarationSyntax is searched, so parameters of
					// constructors, lambdas or local functions produce nothing; each of the
					// method's parameters is tried as a match.
					if (model.GetSymbol(variable.GetNode()) is IParameterSymbol par)
					{
						MethodDeclarationSyntax method;
						if (par.ContainingSymbol is IMethodSymbol parentMethodSymbol)
						{
							method = parentMethodSymbol.DeclaringSyntaxReferences.Select(m => m.GetSyntax()).OfType<MethodDeclarationSyntax>().FirstOrDefault();
						}
						else
						{
							method = par.ContainingSymbol.DeclaringSyntaxReferences.Select(m => m.GetSyntax()).OfType<MethodDeclarationSyntax>().FirstOrDefault();
						}
						if (method != null)
						{
							foreach (var parameter in method.ParameterList.Parameters)
							{
								if (FindMatchingVariable(
										variable,
										parameter,
										model,
										virtualVariables,
										newVirtVal,
										out var newVar))
								{
									if (ensureVariableDeclarators)
									{
										model.IsDeclarationWithoutInitialization(parameter, out newVar);
									}
									newVars.Add(newVar);
								}
							}
						}
					}
					else
					{
						// For other symbols, every declaring reference in the same syntax tree as
						// the variable's node is tried. A symbol that cannot be resolved yields an
						// empty sequence.
						var declaringReferences = model.GetSymbol(variable.GetNode())?.DeclaringSyntaxReferences ?? System.Collections.Immutable.ImmutableArray<SyntaxReference>.Empty;
						foreach (var syntaxReference in declaringReferences)
						{
							var syntax = syntaxReference.GetSyntax();
							if (syntax?.SyntaxTree != null && syntax.SyntaxTree == variable.GetNode().SyntaxTree)
							{
								if (FindMatchingVariable(
										variable,
										syntax,
										model,
										virtualVariables,
										newVirtVal,
										out var newVar))
								{
									if (ensureVariableDeclarators)
									{
										model.IsDeclarationWithoutInitialization(syntax, out newVar);
									}
									newVars.Add(newVar);
								}
							}
						}
					}
				}
			}

			// Kinds are processed in a fixed order: boolean, integer, string, then reference. New
			// variables are added to container only after all four passes, in the order they were
			// found.
			ensureVariablesOfKind<BooleanVariable, BooleanVirtualValue>(virtualVariables.OfType<BooleanVariable>());
			ensureVariablesOfKind<IntegerVariable, IntegerVirtualValue>(virtualVariables.OfType<IntegerVariable>());
			ensureVariablesOfKind<StringVariable, StringVirtualValue>(virtualVariables.OfType<StringVariable>());
			ensureVariablesOfKind<ReferenceVariable, ReferenceVirtualValue>(virtualVariables.OfType<ReferenceVariable>());
			newVars.ForEach(var =>
			{
				// Reference variables that carry a contract expression get that value filled from
				// container before they are added.
				if (var is ReferenceVariable refVar && refVar.Value.ContractExpression != null)
				{
					model.FillContractExpressionVirtualValue(
										refVar.Value,
										container);
				}
				container.Add(var);
			});
		}

		public static void EnsureVirtualVariables(
						SemanticModelAdapter model,
						VirtualValuesContainer container,
						IList<VirtualValuesContainer> childContainers)
		{
			foreach (var pc in childContainers)
			{
				// The cast requires each child's AllVariables to be a List<IVirtualVariable> at
				// run time; any other list type throws InvalidCastException.
				EnsureVirtualVariables(model, container, (List<IVirtualVariable>)pc.AllVariables, ensureVariableDeclarators: false);
			}
		}

		public static void SetOwnersNotNull(
					SemanticModelAdapter model,
					ListEnumerable<ReferenceVariable> referenceVariables,
					MemberAccessExpressionSyntax memberAccess,
					bool ignoreAndOr,
					bool considerAsAssignments)
		{
			// Returns early when IsNullableMemberOrExtensionMethod holds, as SetLastAccessNode
			// does.
			if (model.IsNullableMemberOrExtensionMethod(memberAccess))
				return;

			SetOwnersNotNullForOwners(model, referenceVariables.ToList(), memberAccess, ignoreAndOr, considerAsAssignments);
		}

		public static void SetOwnersNotNull(
					SemanticModelAdapter model,
					ListEnumerable<ReferenceVariable> referenceVariables,
					ElementAccessExpressionSyntax elementAccess,
					bool ignoreAndOr,
					bool considerAsAssignments)
		{
			SetOwnersNotNullForOwners(model, referenceVariables.ToList(), elementAccess, ignoreAndOr, considerAsAssignments);
		}

		/// <summary>
		/// Does nothing inside a short-circuit operator, with ignoreAndOr passed through, or when
		/// GetOwner finds no owner.
		/// </summary>
		private static void SetOwnersNotNullForOwners(
					SemanticModelAdapter model,
					IList<ReferenceVariable> referenceVariables,
					ExpressionSyntax expression,
					bool ignoreAndOr,
					bool considerAsAssignments)
		{
			if (IsInsideShortCircuitOperator(expression, ignoreAndOr))
				return;

			var owner = GetOwner(expression);
			if (owner != null)
			{
				SetOwnerNotNullForExpression(model, referenceVariables, expression, owner, considerAsAssignments);
			}
		}

		/// <summary>
		/// An existing variable excludes its constant: its own ContractType is used when the state
		/// is not Unknown and the type is nonzero, otherwise ConstantIsNull. A variable without a
		/// contract then gets an OwnerNotNull contract tied to originalExpression.
		/// </summary>
		private static void SetOwnerNotNullForExpression(
					SemanticModelAdapter model,
					IList<ReferenceVariable> referenceVariables,
					ExpressionSyntax originalExpression,
					ExpressionSyntax notNullExpression,
					bool considerAsAssignments)
		{
			var var = FindVirtualVariable<ReferenceVariable>(model, referenceVariables, notNullExpression);
			if (var != null)
			{
				var.Value.ExcludeConstant(
					var.Value.ContractExpression,
					var.Value.State != VirtualState.Unknown && var.Value.ContractType != 0
					? var.Value.ContractType
					: ContractType.ConstantIsNull);
				if (var.Value.ContractExpression == null)
				{
					var.Value.SetContract(
										originalExpression,
										ContractType.OwnerNotNull);
				}
				// considerAsAssignments marks the variable as assigned by this access.
				if (considerAsAssignments)
				{
					var.Value.Assigned = true;
				}
			}
			else if (model.GetTypeSymbol(notNullExpression).IsReferenceTypeOrNullable())
			{
				var refVal = new ReferenceVirtualValue(false, originalExpression, ContractType.OwnerNotNull);
				referenceVariables.Add(new ReferenceVariable(notNullExpression, GetOwner(notNullExpression), refVal));
			}
		}

		/// <summary>
		/// Checks the name and argument count only. Any method named ReferenceEquals that is called
		/// bare or through member access with two arguments returns true.
		/// </summary>
		public static bool IsReferenceEquals(
					this InvocationExpressionSyntax invocation)
		{
			SimpleNameSyntax identifier = null;
			if (invocation.Expression.IsKind(SyntaxKind.IdentifierName))
			{
				identifier = invocation.Expression as IdentifierNameSyntax;
			}
			if (invocation.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression))
			{
				var ma = invocation.Expression as MemberAccessExpressionSyntax;
				if (ma != null)
				{
					identifier = ma.Name;
				}
			}
			if (identifier != null)
			{
				if (identifier.Identifier.Text == "ReferenceEquals")
				{
					return invocation.ArgumentList.Arguments.Count == 2;
				}
			}

			return false;
		}

		/// <summary>
		/// Detects ToString called as x.ToString() or x?.ToString(), whatever its arguments, on a
		/// receiver type treated as system.
		/// </summary>
		public static bool IsSystemToString(
					this SemanticModelAdapter model,
					InvocationExpressionSyntax invocation)
		{
			bool isSystem()
			{
				var typeReceiver = model.GetTypeSymbol(GetOwner(invocation));
				if (typeReceiver != null)
				{
					// Arrays and enums count as system types whatever their namespace.
					if (typeReceiver.TypeKind == TypeKind.Array || typeReceiver.TypeKind == TypeKind.Enum)
					{
						return true;
					}

					// The name is checked before the namespace, so a type named Object returns
					// false even in System.
					if (typeReceiver.Name == "Object")
					{
						return false;
					}

					var ns = typeReceiver.ContainingNamespace;
					var nsString = ns?.GetCachedSymbolString() ?? string.Empty;
					// This is a prefix test on the namespace string, so any namespace beginning
					// with System or Microsoft qualifies. A receiver without a type symbol returns
					// false.
					if (nsString.StartsWith("System") || nsString.StartsWith("Microsoft"))
					{
						return true;
					}
				}

				return false;
			}

			if (invocation.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression))
			{
				var ma = invocation.Expression as MemberAccessExpressionSyntax;
				if (ma != null)
				{
					if (ma.Name.Identifier.Text == nameof(ToString))
					{
						return isSystem();
					}
				}
			}

			if (invocation.Expression.IsKind(SyntaxKind.MemberBindingExpression))
			{
				var ma = invocation.Expression as MemberBindingExpressionSyntax;
				if (ma != null)
				{
					if (ma.Name.Identifier.Text == nameof(ToString))
					{
						return isSystem();
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Matches ToLower or ToLowerInvariant by name through plain member access only;
		/// x?.ToLower() and bare calls return false, and the receiver type is not checked.
		/// </summary>
		public static bool IsToLower(this InvocationExpressionSyntax invocation)
		{
			if (invocation.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression))
			{
				var ma = invocation.Expression as MemberAccessExpressionSyntax;
				if (ma != null)
				{
					if (ma.Name.Identifier.Text == "ToLower" ||
						ma.Name.Identifier.Text == "ToLowerInvariant")
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
