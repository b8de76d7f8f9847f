/*
 * Evaluates calls to methods, constructors and property accessors whose bodies are in the project,
 * so the caller's virtual values reflect what the callee body does. ProcessInterproceduralNode
 * finds the callee body and gives up, writing interprocedural messages, for calls inside lambdas,
 * unsupported symbols, bodies with too many invocations, direct recursion or unsafe blocks.
 * Otherwise it reuses a cached InvocationResults or runs a nested InvocationVirtualValuesEvaluator
 * while an item for the callee sits on the invocation stack shared by nested evaluations. Before
 * results are appended to the caller, the RestoreOriginAnnotations helpers move origin sites from
 * callee parameter nodes to the matching argument origins.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
	{
		/// <summary>
		/// Handles one call site: node is the call, object creation or property access, expression
		/// is its callee part, and arguments may be null, as for properties.
		/// </summary>
		private void ProcessInterproceduralNode(SyntaxNode node, ExpressionSyntax expression, ArgumentListSyntax arguments)
		{
			var interprocNodeSymbol = Model.GetSymbol(node);
			// Calls made inside a lambda are not followed into; only messages are written for
			// them.
			if (node?.IsInLambda(Root == node ? null : Root) == true ||
				expression?.IsInLambda(Root == expression ? null : Root) == true)
			{
				WriteInterproceduralMessages(node);
				return;
			}
			
			if (node is ObjectCreationExpressionSyntax)
			{
				// An object creation without arguments returns here without writing any messages.
				if (arguments == null || !arguments.Arguments.Any())
				{
					return; // we don't need to process constructors without parameters
				}
			}

			if (!expression.IsMethodValidForInterProceduralAnalysis(interprocNodeSymbol))
			{
				WriteInterproceduralMessages(node);
				return;
			}

			SemanticModelAdapter invokedInProjectModel = null;
			// True when a property is the assignment target, as in obj.P = x; the flag goes to the
			// body and argument lookups so they treat the access as a write.
			var isAssignLeft = interprocNodeSymbol?.Kind == SymbolKind.Property &&
							   node.ParentSkippingParenthesized() is AssignmentExpressionSyntax assign && assign.Left.Contains(node);

			var body = VirtualValuesUtils.GetBodyForExpression(Model, node, isAssignLeft, out var paramList, out var modifiers, out var initializer);
			if (body != null)
			{
				invokedInProjectModel = Model.GetModelAdapter(body);
			}

			if (invokedInProjectModel == null)
			{
				WriteInterproceduralMessages(node);
				return;
			}

			// Callees whose body holds more than MAX_INVOCATIONS_FOR_INTERPROCEDURAL invocations
			// are not evaluated.
			if (body.DescendantNodes().CountOfTypeLargerThan<InvocationExpressionSyntax>(MAX_INVOCATIONS_FOR_INTERPROCEDURAL))
			{
				WriteInterproceduralMessages(node);
				return;
			}

			// Each entry holds the argument's values, the parameter name and the argument
			// expression; container and instMemberValExpr are passed on to the cache and the
			// nested evaluator.
			var arguments2 = GetArgumentValuesForInvocation(node, arguments, interprocNodeSymbol, isAssignLeft, out var container,
				out var instMemberValExpr);

			var stack = Model.GetInvocationEvaluationStackForCurrentThread();

			// Lazy query, so each later FirstOrDefault, Count or cache lookup reads the stack as
			// it is at that moment.
			var calleeRecursionRoot = stack
				.Where(stackItem => SymbolEqualityComparer.Default.Equals(stackItem.InvokingMethod, interprocNodeSymbol));

			var recursionHead = calleeRecursionRoot.FirstOrDefault();
			// Stack.First() is the top, the method now being evaluated. With top-first stack [A,
			// B], A calling A ends here; with [B, A], B calling A gives a head that is not the top
			// and goes to the recursion branch below.
			if (recursionHead != null && ReferenceEquals(recursionHead, stack.First()))
			{
				// there is recursion
				WriteInterproceduralMessages(node);
				return;
			}

			var bodySyntax = GetActualInterproceduralParentNode(node, interprocNodeSymbol);
			ConcurrentBag<InvocationResults> interprocInfo = null;

			// When the flag is set, tainted arguments skip both the cache lookup and the cache
			// store, so each such call is evaluated afresh.
			bool argsContainTaintAnnotation = _ignoreInterprocCachesForTaintArgs && DoesArgumentsContainTaintAnnotations(arguments2);
			if (!argsContainTaintAnnotation)
			{
				// A null argument list becomes an empty one. interprocInfo receives the cached
				// result bag, if any, that a fresh result is later added to.
				var interResult = GetInterproceduralResultFromCache(interprocNodeSymbol, invokedInProjectModel, arguments2.SelectOrNull(argVals => (argVals.Item1, argVals.Item2)) ?? new(), stack, calleeRecursionRoot, recursionHead, container, out interprocInfo);

				// A non-null Container means a usable cached result; it is applied exactly like a
				// fresh one and the method returns.
				if (interResult.Container != null)
				{
					var parameterVariables = CalculateParameterVariables(interprocNodeSymbol, paramList, arguments2, out var paramNodesToArgVals);

					// The Results check keeps results for the same body node from being appended
					// twice.
					if (bodySyntax != null && !Results.ContainsKey(bodySyntax))
					{
						if (interprocNodeSymbol?.Kind != SymbolKind.Property || NeedToAppendInterprocResultsForProperty(expression, interResult.Container))
						{
							if (interResult.Container.AllVariables.Count > 0)
							{
								var variablesForAppend = PrepareInvocationContainer(bodySyntax, interResult.Container).AllVariables.ToList();
								// Origins inside utilization annotations are remapped before the
								// values' own origin annotations.
								RestoreOriginAnnotationsForUtilizationAnnotations(variablesForAppend, paramNodesToArgVals);
								RestoreOriginAnnotations(variablesForAppend, paramNodesToArgVals);
								AppendInterprocResults(expression, interprocNodeSymbol, bodySyntax, variablesForAppend);
							}
							else
							{
								WriteInterproceduralMessages(node);
							}
						}
					}

					AppendInderectResults(node,
						interResult.ParameterAnnotations,
						interResult.ThrowVariables,
						parameterVariables,
						arguments2,
						interResult.ParameterMemberValues,
						interResult.InstanceMemberValues,
						paramNodesToArgVals);

					if (interResult.IsHaltMethod)
						HaltInvocations.Add(node);
					return;
				}
			}
			
			VirtualValuesContainer bodyContainer = null;


			// An empty query means the callee is not on the stack; otherwise recursionHead is
			// non-null and the recursion branch runs.
			if (calleeRecursionRoot.Count() == 0)
			{
				// Methods declared unsafe are not evaluated; the else branch stores an empty
				// result bag for them. Unsafe blocks in the body, outside anonymous functions,
				// write messages instead.
				if (!modifiers.Any(modifier => modifier.Kind() == SyntaxKind.UnsafeKeyword))
				{
					if (body is BlockSyntax &&
						body.DescendantNodes(desc => !(desc is AnonymousFunctionExpressionSyntax)).OfType<UnsafeStatementSyntax>().Any())
					{
						WriteInterproceduralMessages(node);
						return;
					}

					// Pushed so nested calls can detect recursion through this callee; the finally
					// pops it even when evaluation throws. The popped item may carry recursion
					// stacks set by a nested call.
					stack.Push(new InvocationStackItem(interprocNodeSymbol, null, null));

					InvocationStackItem item;
					var parameterVariables2 = CalculateParameterVariables(interprocNodeSymbol, paramList, arguments2, out var paramNodesToArgVals2);

					var container2 = new VirtualValuesContainer(parameterVariables2.Select(paramVariable => paramVariable.Item1));

					var utilizationParamAnnotations = new HashSet<VariableAnnotation<UtilizationEventType>>();
					IList<(SyntaxNode, MemberContainingValue)> paramMemberValues = null;
					Dictionary<ISymbol, List<IVirtualValue>> instMemberValues = null;
					var throwVariables = new List<IVirtualVariable>();

					if (initializer != null)
					{
						ProcessConstructorInitializer(initializer, container2, utilizationParamAnnotations);
					}

					bool isHaltInvocation;
					var evaluator = new InvocationVirtualValuesEvaluator(invokedInProjectModel, body, container2, node, interprocNodeSymbol, Model.GetTypeSymbol(node), interprocNodeSymbol is IMethodSymbol method && method.MethodKind == MethodKind.LocalFunction, container, _cancellationToken, _ignoreInterprocCachesForTaintArgs);
					try
					{
						bodyContainer = evaluator.Evaluate(out isHaltInvocation);
						utilizationParamAnnotations.UnionWith(GetParameterAnnotations(paramList, evaluator));
						ProcessInvocationTerminalContainers(paramList, evaluator, initializer, instMemberValExpr, out paramMemberValues, out var throwVarsInternal, out instMemberValues);
						throwVariables.AddRange(throwVarsInternal);
					}
					finally
					{
						item = stack.Pop();
						evaluator.Dispose();
					}

					// Every value produced by the body is tied to this call node as an invocation
					// contract.
					foreach (var variable in bodyContainer)
					{
						variable.GetValue().SetContract(node, ContractType.Invocation);
					}

					if (!argsContainTaintAnnotation)
					{
						var interProcResult = new InvocationResults()
						{
							Container = bodyContainer,
							StackToRecursionHead = item.StackToCurrentInvocation == null ? null : new Stack<ISymbol>(item.StackToCurrentInvocation.Reverse()),
							FullRecursionStack = item.StackToCurrentInvocation == null ? null : new List<ISymbol>(item.FullRecursionStack),
							ParameterAnnotations = utilizationParamAnnotations,
							ThrowVariables = throwVariables,
							IsHaltMethod = isHaltInvocation,
							ParameterMemberValues = paramMemberValues,
							InstanceMemberValues = instMemberValues
						};

						// A bag from the cache lookup means an entry for this call already exists,
						// so the result joins it instead of creating a new entry.
						if (interprocInfo != null)
						{
							// stack contains one item belonging to the current recursive method
							interprocInfo.Add(interProcResult);
						}
						else
						{
							// Keyed by the callee symbol, all argument values flattened into one
							// list, and the container.
							invokedInProjectModel.AddVirtualValuesToCache(interprocNodeSymbol, arguments2.SelectMany(argValues => argValues.Item1).ToList(), container, new() { interProcResult });
						}
					}

					// Same append rules as for a cached result, using the freshly evaluated
					// container and mappings.
					if (interprocNodeSymbol?.Kind != SymbolKind.Property || NeedToAppendInterprocResultsForProperty(expression, bodyContainer))
					{
						if (bodyContainer.AllVariables.Count > 0 && bodySyntax != null && !Results.ContainsKey(bodySyntax))
						{
							var variablesForAppend = PrepareInvocationContainer(bodySyntax, bodyContainer).AllVariables.ToList();
							RestoreOriginAnnotationsForUtilizationAnnotations(variablesForAppend, paramNodesToArgVals2);
							RestoreOriginAnnotations(variablesForAppend, paramNodesToArgVals2);
							AppendInterprocResults(expression, interprocNodeSymbol, bodySyntax, variablesForAppend);
						}
					}
					AppendInderectResults(node, utilizationParamAnnotations, throwVariables, parameterVariables2, arguments2, paramMemberValues, instMemberValues, paramNodesToArgVals2);

					if (isHaltInvocation)
						HaltInvocations.Add(node);
				}
				else
				{
					invokedInProjectModel.AddVirtualValuesToCache(interprocNodeSymbol, arguments2.SelectMany(argValues => argValues.Item1).ToList(), container, new ConcurrentBag<InvocationResults>());
					return;
				}
			}
			else if (recursionHead != null)
			{
				// Runs when the callee is already on the stack below the top; it only records
				// recursion data and appends no results. Each item from the top down to the head
				// gets its own bodies stack and all share one method list.
				var bodiesInvokedInRecursion = new List<Stack<ISymbol>>();
				var methodsInvokedInRecursion = new List<ISymbol>();

				using var enumerator = stack.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var stackItem = enumerator.Current;
					var bodiesStack = new Stack<ISymbol>();
					stackItem.StackToCurrentInvocation = bodiesStack;
					stackItem.FullRecursionStack = methodsInvokedInRecursion;
					bodiesInvokedInRecursion.Add(bodiesStack);

					// Pushes the current method onto every bodies stack made so far. Top-first [C,
					// B, A] with head A: C's stack ends as [C, B, A] with A on top, B's as [B, A],
					// A's as [A]; the list is C, B, A.
					bodiesInvokedInRecursion.ForEach(stack => stack.Push(stackItem.InvokingMethod));
					methodsInvokedInRecursion.Add(stackItem.InvokingMethod);

					if (ReferenceEquals(stackItem, recursionHead))
						break;
				}
			}
		}

		/// <summary>
		/// IVirtualValue entries are cloned before remapping, so the input values stay unchanged;
		/// other entries are passed through as they are.
		/// </summary>
		private List<(SyntaxNode, MemberContainingValue)> GetRestoredParamMemberValues(IList<(SyntaxNode, MemberContainingValue)> paramMemberValues,
			Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			var retValues = new List<(SyntaxNode, MemberContainingValue)>();

			foreach (var (paramNode, memberVal) in paramMemberValues)
			{
				if (memberVal is IVirtualValue virtVal)
				{
					var fixedValue = virtVal.Clone();
					RestoreOriginAnnotations(fixedValue.Annotations, paramNodesToArgVals);

					var newMemberVal = (MemberContainingValue)fixedValue;
					foreach (var memberValues in newMemberVal.MemberValues)
					{
						RestoreOriginAnnotations(memberValues.Value, paramNodesToArgVals);
					}

					retValues.Add((paramNode, newMemberVal));
				}
				else
				{
					retValues.Add((paramNode, memberVal));
				}
			}

			return retValues;
		}

		private List<IVirtualVariable> GetRestoredThrowVariables(List<IVirtualVariable> variables,
			Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			var retVariables = new List<IVirtualVariable>(variables.Count);
			foreach (var variable in variables)
			{
				// Cloned with true before remapping, so the variables passed in keep their
				// annotation sites.
				retVariables.Add(variable.Clone(true));
			}

			RestoreOriginAnnotations(retVariables, paramNodesToArgVals);

			return retVariables;
		}

		private void RestoreOriginAnnotations(List<IVirtualVariable> variables, Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			foreach (var variable in variables)
			{
				RestoreOriginAnnotations(variable.GetValue().Annotations, paramNodesToArgVals);
			}
		}

		private void RestoreOriginAnnotations(List<IVirtualValue> values, Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			foreach (var value in values)
			{
				RestoreOriginAnnotations(value.Annotations, paramNodesToArgVals);
			}
		}

		/// <summary>
		/// Changes Site in place. An origin whose site is a callee parameter node takes the site of
		/// the single same-Type origin found among that parameter's argument values; with none, or
		/// with two or more, it stays unchanged.
		/// </summary>
		private void RestoreOriginAnnotations(IReadOnlyCollection<IVariableAnnotation> annotationsToRestore, Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			foreach (var annotation in annotationsToRestore)
			{
				if (annotation is VariableAnnotation<OriginType> originAnnotation
					&& paramNodesToArgVals.TryGetValue(originAnnotation.Site, out var values))
				{
					VariableAnnotation<OriginType> restoredAnnotation = null;
					bool hasMoreThanOne = false;
					foreach (var origI in values)
					{
						foreach (var annotation_ in origI.Annotations)
						{
							if (annotation_ is VariableAnnotation<OriginType> originAnnotation_
							 && originAnnotation_.Type == originAnnotation.Type)
							{
								if (restoredAnnotation != null)
								{
									hasMoreThanOne = true;
									// This break only leaves the inner loop; the flag checked
									// below also stops the outer one.
									break;
								}
								restoredAnnotation = originAnnotation_;
							}
						}
						if (hasMoreThanOne)
							break;
					}

					if (!hasMoreThanOne && restoredAnnotation != null)
					{
						originAnnotation.Site = restoredAnnotation.Site;
					}
				}
			}
		}

		private void RestoreOriginAnnotationsForUtilizationAnnotations(IEnumerable<IVirtualVariable> varsToRestore, Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			RestoreOriginAnnotationsForUtilizationAnnotations(varsToRestore.Select(var => var.GetValue()), paramNodesToArgVals);
		}

		private void RestoreOriginAnnotationsForUtilizationAnnotations(IEnumerable<IVirtualValue> valsToRestore, Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			foreach (var value in valsToRestore)
			{
				RestoreOriginAnnotationsForUtilizationAnnotations(value, paramNodesToArgVals);
			}
		}

		private void RestoreOriginAnnotationsForUtilizationAnnotations(IVirtualValue valToRestore, Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			// Collects origin annotations from the ValueAtSite of each utilization annotation so
			// they are remapped like direct origins.
			VariableAnnotation<OriginType>[] originsOfUtilizations = valToRestore.Annotations
				.OfType<VariableAnnotation<UtilizationEventType>>()
				.Select(annotation => annotation.ValueAtSite)
				.SelectMany(utilizationValue => utilizationValue.Annotations.OfType<VariableAnnotation<OriginType>>())
				.ToArray();

			RestoreOriginAnnotations(originsOfUtilizations, paramNodesToArgVals);
		}

		/// <summary>
		/// Returns true on the first reference value carrying a taint annotation; an empty list
		/// gives false.
		/// </summary>
		private bool DoesArgumentsContainTaintAnnotations(List<(List<IVirtualValue> argValues, IdentifierNameSyntax paramName, ExpressionSyntax argTextRepresentation)> argumentsInfo)
		{
			foreach (var (argValues, _, _) in argumentsInfo)
			{
				foreach (var argValue in argValues)
				{
					if (argValue is ReferenceVirtualValue taintedReference)
					{
						if (taintedReference.GetTaintAnnotation() != null)
							return true;
					}
				}
			}

			return false;
		}
	}
}
