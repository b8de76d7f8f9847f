/*
 * Evaluates invocation expressions during the virtual-value syntax walk and carries the effects of
 * a call back into the caller's state. VisitInvocationExpression first tries constant folding,
 * then well-known or annotated calls. Otherwise it resets variables the call may have changed,
 * runs interprocedural processing, and copies throw variables, library annotations, taint and XML
 * reader state onto the call's result. AppendInderectResults maps what a callee reported, keyed by
 * its parameters, onto the caller's argument expressions. That covers utilization annotations,
 * parameter member values, throw and contract variables, and instance member values. It stores
 * them per invocation node in the shared Annotations, ArgumentMembers, ThrowVariables and
 * InstanceValues dictionaries.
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

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
	{
		/// <summary>
		/// Finds the region the call can affect and invalidates what it knows there. Climbing stops
		/// when the next ancestor is a loop, lambda, block, argument, assignment, initializer,
		/// await or similar boundary, so parent ends as that boundary's direct child. Inside that
		/// region, results recorded outside the call are reset through ResetOuterScopeVariables.
		/// Variables passed by out or ref that are declared in the region are reset to default.
		/// </summary>
		private void ResetControlFlowSensitiveChangedVariables(InvocationExpressionSyntax invocation)
		{
			var parent = (SyntaxNode)invocation;
			// If no boundary kind is found up to the root, parent becomes null and the method
			// returns without resetting anything.
			while (parent != null)
			{
				var next = parent.Parent;
				if (next != null &&
					(next.IsKind(SyntaxKind.ForStatement) ||
					next.IsKind(SyntaxKind.GlobalStatement) ||
					next.IsKind(SyntaxKind.WhileStatement) ||
					next.IsKind(SyntaxKind.DoStatement) ||
					next.IsKind(SyntaxKind.ConditionalExpression) ||
					next.IsKind(SyntaxKind.ParenthesizedLambdaExpression) ||
					next.IsKind(SyntaxKind.SimpleLambdaExpression) ||
					next.IsKind(SyntaxKind.AnonymousMethodExpression) ||
					next.IsKind(SyntaxKind.MethodDeclaration) ||
					next.IsKind(SyntaxKind.PropertyDeclaration) ||
					next.IsKind(SyntaxKind.EqualsValueClause) ||
					next.IsKind(SyntaxKind.Block) ||
					next.IsKind(SyntaxKind.Argument) ||
					next.IsKind(SyntaxKind.AddAssignmentExpression) ||
					next.IsKind(SyntaxKind.AndAssignmentExpression) ||
					next.IsKind(SyntaxKind.DivideAssignmentExpression) ||
					next.IsKind(SyntaxKind.ExclusiveOrAssignmentExpression) ||
					next.IsKind(SyntaxKind.LeftShiftAssignmentExpression) ||
					next.IsKind(SyntaxKind.ModuloAssignmentExpression) ||
					next.IsKind(SyntaxKind.MultiplyAssignmentExpression) ||
					next.IsKind(SyntaxKind.OrAssignmentExpression) ||
					next.IsKind(SyntaxKind.RightShiftAssignmentExpression) ||
					next.IsKind(SyntaxKind.SimpleAssignmentExpression) ||
					next.IsKind(SyntaxKind.SubtractAssignmentExpression) ||
					next.IsKind(SyntaxKind.ArrowExpressionClause) ||
					next.IsKind(SyntaxKind.ComplexElementInitializerExpression) ||
					next.IsKind(SyntaxKind.ArrayInitializerExpression) ||
					next.IsKind(SyntaxKind.AwaitExpression)))
					break;
				parent = next;
			}

			// A region rooted at an array creation expression is left untouched.
			if (parent == null || parent.IsKind(SyntaxKind.ArrayCreationExpression))
				return;
			
			foreach (var result in Results)
			{
				// Results recorded for the call's own subexpressions are excluded, so values just
				// computed for its arguments survive.
				if (parent.Contains(result.Key) && !invocation.Contains(result.Key))
				{
					VirtualValuesUtils.ResetOuterScopeVariables(Model, invocation,
							new VirtualValuesContainer(result.Value), false);
				}
			}

			foreach (var argument in invocation.ArgumentList.Arguments)
			{
				// The callee may write an out or ref argument, so every stored variable matching
				// that argument expression loses its tracked value.
				if (argument.RefKindKeyword.Kind() == SyntaxKind.OutKeyword ||
					argument.RefKindKeyword.Kind() == SyntaxKind.RefKeyword)
				{
					foreach (var variables in Results.Values)
					{
						var variable = VirtualValuesUtils.FindVirtualVariable<IVirtualVariable>(Model, variables,
							argument.Expression);
						if (variable != null && parent.Contains(variable.GetNode()))
						{
							variable.GetValue().ResetToDefault();
						}
					}
				}
			}
		}

		/// <summary>
		/// Scans the expression and every nested invocation for an out or ref argument naming the
		/// checked variable. On the first match the variable's value is reset to default and the
		/// scan stops.
		/// </summary>
		private void ResetIfChanged(ExpressionSyntax expression, IVirtualVariable variableToCheck)
		{
			var node = variableToCheck.GetNode();
			var methodInvocations = expression.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>();
			foreach (var methodInvocation in methodInvocations)
			{
				foreach (var argument in methodInvocation.ArgumentList.Arguments)
				{
					if (argument.RefKindKeyword.Kind() == SyntaxKind.OutKeyword ||
						argument.RefKindKeyword.Kind() == SyntaxKind.RefKeyword)
					{
						if (VirtualValuesUtils.AreNodesEqual(Model, node, argument.Expression))
						{
							variableToCheck.GetValue().ResetToDefault();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Symbol equality comes first. When both symbols are non-null, two symbols that differ as
		/// objects but render to the same cached name string are also treated as the same method.
		/// </summary>
		private bool CompareMethodSymbols(ISymbol method1, ISymbol method2, bool expandToTypeParams = false)
		{
			if (method1 == null || method2 == null)
			{
				return method1.EqualsSymbol(method2, expandToTypeParams);
			}
			
			return method1.EqualsSymbol(method2, expandToTypeParams) ||
				SymbolNameCache.GetCachedSymbolString(method1) == SymbolNameCache.GetCachedSymbolString(method2);
		}

		/// <summary>
		/// Runs only once per invocation node for the instance values; the other dictionaries gain
		/// entries on every call. Callee-side syntax, such as parameter nodes, is translated to the
		/// caller's argument expressions through parameterVariables. paramNodesToArgVals is used to
		/// restore origin annotations that pointed at callee parameters.
		/// </summary>
		private void AppendInderectResults(SyntaxNode invocationNode, HashSet<VariableAnnotation<UtilizationEventType>> annotations,
			List<IVirtualVariable> throwVariables, List<(IVirtualVariable variable, SyntaxNode node, ExpressionSyntax expression)> parameterVariables,
			List<(List<IVirtualValue> value, IdentifierNameSyntax accessNode, ExpressionSyntax argumentExpression)> argumentValuePairs,
			IList<(SyntaxNode paramNode, MemberContainingValue memberValue)> paramMemberValues,
			Dictionary<ISymbol, List<IVirtualValue>> instanceMemberVals,
			Dictionary<SyntaxNode, List<IVirtualValue>> paramNodesToArgVals)
		{
			// The list is created only when there are annotations. It is the same list object
			// stored in Annotations, so later Adds update the shared dictionary directly.
			List<IVirtualVariable> originalAnnotationsVars = null;
			if (annotations.Count > 0)
			{
				if (Annotations.ContainsKey(invocationNode))
				{
					originalAnnotationsVars = Annotations[invocationNode];
				}
				else
				{
					originalAnnotationsVars = new List<IVirtualVariable>();
					Annotations.Add(invocationNode, originalAnnotationsVars);
				}
			}
			
			foreach (var annotation in annotations)
			{
				// When no parameter matches the annotation's originating node, FirstOrDefault
				// yields a default tuple and expression is null, so the annotation is skipped.
				var annotationExprFromParam = parameterVariables.FirstOrDefault(pair => SyntaxNodeUtils.AreNodesTheSameVariable(
					Model,
					pair.node,
					annotation.OriginatingNode,
					SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)).expression;
				if (annotationExprFromParam != null)
				{
					List<IVirtualValue> downstreamAnnotationValues = null;
					
					// Values of already-annotated variables for this argument are preferred.
					// Without them, the values evaluated for the argument itself are used.
					var annotatedVariables = VirtualValuesUtils.FindVirtualVariables(
						Model, originalAnnotationsVars, annotationExprFromParam);

					if (annotatedVariables.Count > 0)
					{
						foreach (var virtualVariable in annotatedVariables)
						{
							downstreamAnnotationValues ??= new List<IVirtualValue>();
							downstreamAnnotationValues.Add(virtualVariable.GetValue());
						}
					}
					else
					{
						foreach (var (value, _, argumentExpression) in argumentValuePairs)
						{
							// This is a reference comparison, so only the exact argument node
							// found above matches.
							if (argumentExpression == annotationExprFromParam)
							{
								downstreamAnnotationValues ??= new List<IVirtualValue>();
								downstreamAnnotationValues.AddRange(value);
							}
						}
					}

					if (downstreamAnnotationValues != null && downstreamAnnotationValues.Count > 0)
					{
						foreach (var virtValue in downstreamAnnotationValues)
						{
							virtValue.AppendUtilizationEvent(annotationExprFromParam, annotation);
							RestoreOriginAnnotationsForUtilizationAnnotations(virtValue, paramNodesToArgVals);
						
							// For security utilization annotations on a value that is not itself
							// parameter-derived, tainted objects whose taint site is a parameter
							// receive a copy of the annotation. The copy is re-anchored at this
							// invocation, with its value restored to caller arguments.
							if ((annotation is AnnotatedArgumentAnnotation argAnnotation &&
							    AnnotationUtils.SecurityUtilizationAnnotations.Contains(argAnnotation.Type) &&
							    !virtValue.ContainsAnnotation(OriginType.Parameter)))
							{
								var originAnnotations = virtValue.FindAnnotations(OriginType.TaintedObject);
								foreach (var originAnnotation in
									originAnnotations.OfType<TaintAnnotation>().Where(d => d.Site is ParameterSyntax))
								{
									if (VirtualValuesUtils.FindVirtualVariable<ReferenceVariable>(Model,
										    Container.ReferenceVariables, originAnnotation.Site)?.Clone() is not
									    { } refVariable) continue;
									var restoredValue = argAnnotation.ValueAtSite.Clone();
									
									RestoreOriginAnnotations(restoredValue.Annotations, paramNodesToArgVals);
									
									refVariable.Value.AppendUtilizationEvent(new AnnotatedArgumentAnnotation(invocationNode,
										argAnnotation.Type, argAnnotation.Site, restoredValue, argAnnotation.ArgumentIndex));
									originalAnnotationsVars.Add(refVariable);
								}
							}
						}
						
						// There are no original annotation location variables found for this value - 
						// thus we add a new annotation location variable and bind it to the value
						if (annotatedVariables.Count == 0)
						{
							foreach (var virtValue in downstreamAnnotationValues)
							{
								originalAnnotationsVars.Add(VirtualValuesUtils.GetVariableForValue(virtValue, annotationExprFromParam));
							}
						}
					}
				}
			}

			// Member values are keyed by the caller's argument expression. When two parameters map
			// to the same expression, the first mapping is kept.
			if (paramMemberValues != null)
			{
				var nodeToValues = ArgumentMembers.GetOrAdd(invocationNode, 
					(SyntaxNode key) => new Dictionary<ExpressionSyntax, MemberContainingValue>());

				var mappedValues = GetRestoredParamMemberValues(paramMemberValues, paramNodesToArgVals);
				foreach (var (paramNode, memberVal) in mappedValues)
				{
					var downstreamValue = parameterVariables.FirstOrDefault(pair => SyntaxNodeUtils.AreNodesTheSameVariable(
						Model,
						pair.node,
						paramNode,
						SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)).expression;
					
					if (downstreamValue != null && !nodeToValues.ContainsKey(downstreamValue))
						nodeToValues.Add(downstreamValue, memberVal);
				}
			}
			
			List<IVirtualVariable> downstreamOriginVars = null;
			if (throwVariables.Count > 0)
			{
				// downstreamOriginVars is non-null only when throwVariables is non-empty, which is
				// also the only case where the loop below has work.
				throwVariables = GetRestoredThrowVariables(throwVariables, paramNodesToArgVals);
				if (ThrowVariables.ContainsKey(invocationNode))
				{
					downstreamOriginVars = ThrowVariables[invocationNode];
				}
				else
				{
					downstreamOriginVars = new List<IVirtualVariable>();
					ThrowVariables.Add(invocationNode, downstreamOriginVars);
				}
			}
			
			foreach (var variable in throwVariables)
			{
				// A throw variable is linked to the argument whose parameter appears among the
				// variable value's Parameter origins.
				var paramNodes = variable.GetValue().Annotations.OfType<VariableAnnotation<OriginType>>()
					.Where(annotation => annotation.Type == OriginType.Parameter)
					.Select(annotation => annotation.OriginatingNode);
				var annotatedExpression = 
					parameterVariables.FirstOrDefault(paramVar => paramNodes.Contains(paramVar.node)).expression;
				if (annotatedExpression != null)
				{
					var contractValue = variable.GetValue();
					// The contract is re-anchored at the invocation, keeping its contract type.
					contractValue.SetContract(invocationNode, contractValue.ContractType);
					
					// If we have a throw variable assigned to a binary expression, we need to split it apart
					// (propagate contracts to child expressions as well)
					IVirtualVariable variableToAdd = null;
					// For a binary argument whose contract value is a known boolean, the argument
					// is re-evaluated on a clone of the first container. A true contract takes
					// Item1, the true branch, and a false contract takes Item2. Only inner
					// variables whose contract expression is this same argument node are kept.
					if (annotatedExpression is BinaryExpressionSyntax)
					{
						if (contractValue is BooleanVirtualValue
						    {
							    State: VirtualState.Set, 
							    Value: var boolValue
						    })
						{
							var evaluator = new VirtualValuesEvaluator(Model, annotatedExpression, Containers.First().Clone(false), _cancellationToken);
							var containers = evaluator.GetTrueAndFalseContainersInternal(false, false, true, boolValue, !boolValue);
							var containerForContract = boolValue ? containers.Item1 : containers.Item2;

							foreach (var innerVariable in containerForContract)
							{
								if (innerVariable.GetValue().ContractType == ContractType.Expression &&
								    ReferenceEquals(innerVariable.GetValue().ContractExpression, annotatedExpression))
								{
									innerVariable.GetValue().SetContract(annotatedExpression, contractValue.ContractType);
									downstreamOriginVars.Add(innerVariable);
								}
							}
							// Skips the single-variable path below, since the binary expression
							// was already split into its parts.
							continue;
						}
					}
					
					variableToAdd = VirtualValuesUtils.GetVariableForValue(contractValue, annotatedExpression);
					
					if (variableToAdd != null)
					{
						variableToAdd.GetValue().Assigned = true;
						downstreamOriginVars.Add(variableToAdd);
					}
				}
			}

			// The first call recorded for a node wins. A null instanceMemberVals is stored as
			// null.
			if (!InstanceValues.ContainsKey(invocationNode))
			{
				if (instanceMemberVals != null)
				{
					var newMemberVals =
						new Dictionary<ISymbol, List<IVirtualValue>>(instanceMemberVals.Count,
							SymbolEqualityComparer.Default);
					foreach (var memberPair in instanceMemberVals)
					{
						var copyOfValueList = new List<IVirtualValue>(memberPair.Value.Count);
						foreach (var v in memberPair.Value)
						{
							// RestoreOriginAnnotations rewrites annotations, so it works on clones
							// rather than on the callee's lists.
							copyOfValueList.Add(v.Clone(true));
						}

						RestoreOriginAnnotations(copyOfValueList, paramNodesToArgVals);
						newMemberVals.Add(memberPair.Key, copyOfValueList);
					}

					instanceMemberVals = newMemberVals;
				}

				InstanceValues.Add(invocationNode, instanceMemberVals);
			}
		}

		/// <summary>
		/// The order of steps matters here. Children are visited first so argument values exist.
		/// Well-known or annotated calls then bypass the reset and interprocedural steps. Throw
		/// variables recorded on the callee expression are merged into the invocation's entry.
		/// </summary>
		public override void VisitInvocationExpression(InvocationExpressionSyntax node)
		{
			// A call that folds to a constant ends the visit, and its children are not walked.
			if (GetConstant(node)) return;
			
			base.VisitInvocationExpression(node);
			Model.GetMethodAnnotation(node);
			if (CheckForWellKnownInvocations(node, out var newResult) || CheckAnnotaionVisitInvocationExpression(node, out newResult))
			{
				// Only non-empty results are recorded, so callers using Results.ContainsKey see no
				// entry for calls without values.
				if (newResult.Any())
					Results.Add(node, newResult);
				SetLibAnnotationsToVirtual(node);
				TransferTaintAnnotationIfNecessary(node);
				return;
			}

			// Resetting runs before interprocedural processing, so the callee's effects are
			// applied on top of invalidated values rather than overwritten.
			ResetControlFlowSensitiveChangedVariables(node);

			ProcessInterproceduralNode(node, node.Expression, node.ArgumentList);

			if (ThrowVariables.ContainsKey(node.Expression))
				ThrowVariables.AddOrUpdate(node, ThrowVariables[node.Expression], (oldVal, newVal) => { oldVal.AddRange(newVal); });

			SetLibAnnotationsToVirtual(node);
			
			TransferTaintAnnotationIfNecessary(node);

			// XML reader settings found for this call add reader-state annotations to the call's
			// reference value.
			if (GetValueFromResults<ReferenceVirtualValue>(node) is {} refValue)
			{
				var xmlReaderStateAnnotations =
					XmlParsersAnalysisUtils.GetXmlReaderStateFromSettings(Model, node, GetValueFromResults<ReferenceVirtualValue>);
				foreach (var annotation in xmlReaderStateAnnotations)
					refValue.AppendXmlReaderStateAnnotation(annotation);
			}
		}

		/// <summary>
		/// When the library annotation says the return value has to be used, each result value gets
		/// a HasToBeUsed origin at this call. Calls without results or without an annotation are
		/// left unchanged.
		/// </summary>
		private void SetLibAnnotationsToVirtual(InvocationExpressionSyntax node)
		{
			var methodAnnotation = Model.GetMethodAnnotation(node);
			if (!Results.ContainsKey(node) || methodAnnotation == null)
			{
				return;
			}
			if (methodAnnotation.IsGetValueBeSureToUse)
			{
				foreach (var virtualVariable in Results[node])
				{
					virtualVariable.GetValue().AppendOrigin(node, OriginType.HasToBeUsed);
				}
			}
		}

		/// <summary>
		/// Decides whether interprocedural results should be applied for a property access. An
		/// integer value with the single range 5..5 counts as exact and does not block. A range
		/// 0..10, more than one range, more than one string, or a reference with unknown nullness
		/// blocks it when the property already has set values.
		/// </summary>
		private bool NeedToAppendInterprocResultsForProperty(ExpressionSyntax propertyExpression, VirtualValuesContainer container)
		{
			// If there are no values that changed
			if (container.AllVariables.Any(v => v.GetValue().State == VirtualState.Set) == false)
				return false;

			// If there are property sets
			if (GetVirtualVariables(propertyExpression, true, true)
				.Any(var => var.GetValue().State == VirtualState.Set))
			{
				// If there are variables that are set being passed by ref
				// and these are not boolean or integer constants we do not return 
				// to avoid false positive from already existing boolean values in container
				// (e.g. int s; Test(out s); if (s == 5) s is propagated as boolean virtual value)
				if (container.AllVariables.Any(var => var.GetValue() is ReferenceVirtualValue {IsNull: null} ||
				                                      var.GetValue() is StringVirtualValue {Values: { Count: > 1 }} ||
				                                      var.GetValue() is IntegerVirtualValue var2 &&
				                                      (var2.GetRanges().Count > 1 ||
				                                       var2.GetRanges().Any(range => range.High != range.Low))))
					return false;
			}

			// Reached when the container has a set value and either no property variable is set or
			// every container value is exact.
			return true;
		}
	}
}
