/*
 * Part of a syntax walker that records candidate symbolic values for expressions in Results, a map
 * keyed by syntax node. It collects the receiver and argument values for a call or member access,
 * and copies the caller's variables into a fresh container tagged with the call as origin. It
 * folds simple and some compound assignments into an entry for the whole assignment node. Type
 * names, lambdas and anonymous methods get a placeholder dummy value, so that later lookups on
 * those nodes find an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
	{
		/// <summary>
		/// Returns one tuple per argument: its candidate values, the name when the argument is
		/// named, and its expression. For an extension method called with dot syntax, the receiver
		/// is added first as an unnamed argument. For other instance calls, the receiver goes out
		/// through thisValue and thisTypeSymbol instead.
		/// </summary>
		private List<(List<IVirtualValue> argValues, IdentifierNameSyntax argName, ExpressionSyntax argExpr)> GetArgumentValuesForInvocation(
		    SyntaxNode node, ArgumentListSyntax arguments, ISymbol methodSymbol, bool isPropertySetter, out MemberContainingValue thisValue, out ITypeSymbol thisTypeSymbol)
		{
			var result = new List<(List<IVirtualValue> argValues, IdentifierNameSyntax argName, ExpressionSyntax argExpr)>();
			thisValue = null;
			thisTypeSymbol = null;
			// Only instance method invocations look for a receiver here; static calls leave
			// thisValue and thisTypeSymbol null unless a later branch applies.
			if (node is InvocationExpressionSyntax invocation && methodSymbol is IMethodSymbol methodSym && !methodSym.IsStatic)
			{
				// Because && binds tighter than ||, the extension-method exclusion applies only to
				// this./base. calls, and any bare identifier call takes this branch.
				if (invocation.Expression is MemberAccessExpressionSyntax memberAccessExpression
				    && (memberAccessExpression.Expression is ThisExpressionSyntax || memberAccessExpression.Expression is BaseExpressionSyntax) && !methodSym.IsExtensionMethod
				    || invocation.Expression is IdentifierNameSyntax)
				{
					// The receiver type is the symbol that contains the called method, and its
					// known member values are read from Container.
					thisTypeSymbol = (Model.GetSymbol(node)?.ContainingSymbol as ITypeSymbol);
					var thisValues = FindMemberValues(thisTypeSymbol, Container);

					var thisValueDummy = new ReferenceVirtualValue();
					thisValues.ToList().ForEach(kvp => thisValueDummy.AddOrUpdateMemberValues(kvp.Key, kvp.Value, false));
					thisValue = thisValueDummy;
				}
				else if (invocation.Expression is MemberAccessExpressionSyntax memberAccessExpressionSyntax)
				{
					// Values already computed in Results for the receiver are preferred, with
					// GetVirtualVariables as the fallback; a null from SelectOrNull becomes an
					// empty list.
					var argValues = (Results.ContainsKey(memberAccessExpressionSyntax.Expression)
					       ? Results[memberAccessExpressionSyntax.Expression]
					       : GetVirtualVariables(memberAccessExpressionSyntax.Expression)).SelectOrNull(variable => variable.GetValue().Clone()) ?? new List<IVirtualValue>();
					if (methodSym.IsExtensionMethod)
					{
						result.Add((argValues, null, memberAccessExpressionSyntax.Expression));
					}
					else
					{
						// Only the first member-containing candidate becomes the receiver; any
						// other candidates are ignored.
						thisValue = argValues.Where(val => val is MemberContainingValue).FirstOrDefault() as MemberContainingValue;
						thisTypeSymbol = Model.GetTypeSymbol(memberAccessExpressionSyntax.Expression);
					}
				}
				else if (invocation.Expression is MemberBindingExpressionSyntax && node.Parent is ConditionalAccessExpressionSyntax conditional)
				{
					// For a?.M() the invocation holds only the binding .M, so the receiver values
					// come from the expression of the enclosing conditional access.
					var argValues = GetVirtualVariables(conditional.Expression).SelectOrNull(variable => variable.GetValue().Clone()) ?? new List<IVirtualValue>();
					if (methodSym.IsExtensionMethod)
					{
						result.Add((argValues, null, invocation.Expression));
					}
					else
					{
						thisValue = argValues.Where(val => val is MemberContainingValue).FirstOrDefault() as MemberContainingValue;
						thisTypeSymbol = Model.GetTypeSymbol(conditional.Expression);
					}
				}
			}
			else if (node is MemberAccessExpressionSyntax memberAccessExpressionSyntax1)
			{
				// A plain property or field access takes its receiver from the expression left of
				// the dot, using the same Results-then-variables lookup.
				var varings = Results.ContainsKey(memberAccessExpressionSyntax1.Expression) ? Results[memberAccessExpressionSyntax1.Expression].Select(variable => variable.GetValue().Clone()).ToList() : GetVirtualVariables(memberAccessExpressionSyntax1.Expression).Select(variable => variable.GetValue().Clone()).ToList();
				thisValue = varings.Where(val => val is MemberContainingValue).FirstOrDefault() as MemberContainingValue;
				thisTypeSymbol = Model.GetTypeSymbol(memberAccessExpressionSyntax1.Expression);
			}
			else if (node is ObjectCreationExpressionSyntax && Results.ContainsKey(node))
			{
				// For a constructor call, the first member-containing value already stored for the
				// creation node, cloned, becomes the receiver, so the node must have been visited
				// first.
				foreach (var mv in Results[node])
				{
					var v = mv.GetValue();
					if (v is MemberContainingValue)
					{
						thisValue = (MemberContainingValue) v.Clone();
						thisTypeSymbol = Model.GetTypeSymbol(node);
						break;
					}
				}
			}

			if (arguments != null)
			{
				foreach (var arg in arguments.Arguments)
				{
					// A null literal gets two candidates, a null reference and a string holding a
					// null constant, so it can match either a reference or a string parameter.
					if (arg.Expression.Kind() == SyntaxKind.NullLiteralExpression)
					{
						var v = new StringVirtualValue();
						v.AppendConstant(null, null, ContractType.Explicit);
						result.Add((new List<IVirtualValue>()
						{
							new ReferenceVirtualValue(true),
							v
						}, arg.NameColon?.Name, arg.Expression));
					}
					else if (Results.ContainsKey(arg.Expression))
					{
						// For a binary expression, only values whose runtime type is allowed for
						// the node are kept; for example, if Results held integer and string
						// values but the node allows only strings, just the strings pass.
						IEnumerable<Type> acceptedTypes = null;
						if (arg.Expression is BinaryExpressionSyntax)
							acceptedTypes = VirtualValuesUtils.GetVirtualValueTypesForNode(arg.Expression, Model);

						List<IVirtualValue> argVals = null;
						foreach (var mv in Results[arg.Expression])
						{
							var v = mv.GetValue();
							// argVals is created on the first stored value even if that value is
							// filtered out; when nothing survives the filter, the argument falls
							// back to GetVirtualVariables.
							argVals ??= new List<IVirtualValue>();
							if (acceptedTypes == null || acceptedTypes.Contains(v.GetType()))
								argVals.Add(v.Clone());
						}

						if (argVals != null && argVals.Any())
							result.Add((argVals, arg.NameColon?.Name, arg.Expression));
						else
							result.Add((GetVirtualVariables(arg.Expression).SelectOrNull(variable => variable.GetValue().Clone()) ?? new List<IVirtualValue>(), arg.NameColon?.Name, arg.Expression));
					}
					else
					{
						result.Add((GetVirtualVariables(arg.Expression).SelectOrNull(variable => variable.GetValue().Clone()) ?? new List<IVirtualValue>(), arg.NameColon?.Name, arg.Expression));
					}
				}
			}
			else if (isPropertySetter)
			{
				// A property setter has no argument list, so its single value is the right side of
				// the enclosing assignment, skipping parentheses; the cast requires that parent to
				// be an assignment.
				var valueExpr = ((AssignmentExpressionSyntax) node.ParentSkippingParenthesized()).Right;
				result.Add((GetVirtualVariables(valueExpr).SelectOrNull(variable => variable.GetValue().Clone()) ?? new List<IVirtualValue>(), null, valueExpr));
			}

			// Every returned value gets an Explicit contract with a null first argument before the
			// list goes back to the caller.
			result.ForEach(argVals => argVals.argValues.ForEach(argVal => argVal.SetContract(null, ContractType.Explicit)));
			return result;
		}

		/// <summary>
		/// Builds a new container with a copy of each integer, boolean, reference and string
		/// variable, re-anchored on the invocation node with no symbol; variables of any other kind
		/// are not copied.
		/// </summary>
		private VirtualValuesContainer PrepareInvocationContainer(SyntaxNode node,
			VirtualValuesContainer container)
		{
			var prevcontainer = new VirtualValuesContainer();

			foreach (var variable in container)
			{
				if (variable is IntegerVariable)
				{
					prevcontainer.AddIntegerVariable(new IntegerVariable(node, null, (variable.GetValue() as IntegerVirtualValue).Clone(false)));
				}

				if (variable is BooleanVariable)
				{
					var val = (BooleanVirtualValue) variable.GetValue();
					prevcontainer.AddBooleanVariable(new BooleanVariable(node, null, val.Clone(false)));
				}

				if (variable is ReferenceVariable)
				{
					prevcontainer.AddReferenceVariable(new ReferenceVariable(node, null, (variable.GetValue() as ReferenceVirtualValue).Clone(false)));
				}

				if (variable is StringVariable)
				{
					prevcontainer.AddStringVariable(new StringVariable(node, null, (variable.GetValue() as StringVirtualValue).Clone(false)));
				}
			}

			foreach (var variable in prevcontainer)
			{
				// Tagging each copy with the invocation as origin lets values seen inside the call
				// be traced back to this call site.
				variable.GetValue().AppendOrigin(node, OriginType.Invocation);
			}

			return prevcontainer;
		}

		public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
		{
			// Both sides are visited before use, so Results can hold entries for node.Right and
			// node.Left by the time they are read below.
			node.Right.Accept(this);
			node.Left.Accept(this);

			if (Results.ContainsKey(node.Right))
			{
				var newVars = new List<IVirtualVariable>();

				if (Results[node.Right].Any())
				{
					var newValVar = Results[node.Right].First();

					// A dummy on the right, as produced for type names and lambdas, carries no
					// usable value, so the left side gets fresh variables built from its own type.
					if (newValVar.GetValue() is DummyVirtualValue)
					{
						newVars.AddRange(VirtualValuesUtils.CreateVariablesForNode(node.Left, Model));
					}
					else
					{
						IVirtualVariable newVariable = null;

						if (node.Kind() == SyntaxKind.SimpleAssignmentExpression)
						{
							newVariable = VirtualValuesUtils.GetVariableForValue(newValVar.GetValue(), node.Left);
						}
						else if (newValVar is IntegerVariable newVarInt && node.Kind() != SyntaxKind.DivideAssignmentExpression && node.Kind() != SyntaxKind.ModuloAssignmentExpression)
						{
							// Only += and -= with integer variables on both sides produce a new
							// value, for example left 5 and right 3 give 2 for -= and 8 for +=;
							// other compound operators leave newVariable null.
							if (Results.TryGetValue(node.Left, out var newLeftVars))
							{
								if (newLeftVars.FirstOrDefault() is IntegerVariable newLeftVarInt)
								{
									if (node.Kind() == SyntaxKind.SubtractAssignmentExpression)
									{
										newVariable = VirtualValuesUtils.GetVariableForValue(newLeftVarInt.Value - newVarInt.Value, node.Left);
									}
									else if (node.Kind() == SyntaxKind.AddAssignmentExpression)
									{
										newVariable = VirtualValuesUtils.GetVariableForValue(newLeftVarInt.Value + newVarInt.Value, node.Left);
									}
								}
							}
						}
						else if (node.Kind() == SyntaxKind.DivideAssignmentExpression || node.Kind() == SyntaxKind.ModuloAssignmentExpression)
						{
							// Divide and modulo assignments build no new variable and only record
							// a division annotation from the right side's integer values.
							SetDivisionAnnotation(node.Right, Results[node.Right].OfType<IntegerVariable>());
						}

						if (newVariable != null)
						{
							newVariable.GetValue().Assigned = true;
							newVars.Add(newVariable);

							// When IsNegated(node) holds, the new value is reset to its default
							// with true.
							if (IsNegated(node))
								newVariable.GetValue().ResetToDefault(true);
						}
					}

					// The right side's variables follow the new variable, so the first entry of
					// Results[node] is the left-side result whenever one was built.
					newVars.AddRange(Results[node.Right]);
				}

				// No entry is added when both lists are empty, so Results.ContainsKey(node) then
				// stays false.
				if (newVars.Any())
					Results.Add(node, newVars);
			}

			var leftSymbol = Model.GetSymbol(node.Left);
			// Annotations on a property declared in source are carried from the left side to the
			// whole assignment, merged with any already stored for the node.
			if (leftSymbol?.Kind == SymbolKind.Property && leftSymbol.DeclaringSyntaxReferences.Any() && Annotations.ContainsKey(node.Left))
			{
				Annotations.AddOrUpdate(node, Annotations[node.Left], (oldVal, newVal) => oldVal.AddRange(newVal));
			}
		}

		public override void VisitPredefinedType(PredefinedTypeSyntax node)
		{
			base.VisitPredefinedType(node);
			// Type syntax carries no runtime value, so a dummy entry is stored to mark the node as
			// evaluated.
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}

		public override void VisitNullableType(NullableTypeSyntax node)
		{
			base.VisitNullableType(node);
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}

		public override void VisitGenericName(GenericNameSyntax node)
		{
			base.VisitGenericName(node);
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}

		public override void VisitQualifiedName(QualifiedNameSyntax node)
		{
			base.VisitQualifiedName(node);
			// When GetConstant returns true for the qualified name, no dummy is added.
			if (GetConstant(node))
				return;
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}

		public override void VisitAliasQualifiedName(AliasQualifiedNameSyntax node)
		{
			base.VisitAliasQualifiedName(node);
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}

		public override void VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node)
		{
			// The body is not visited because base is not called, so the anonymous method is
			// represented only by this dummy.
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}

		public override void VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
		{
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}

		public override void VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
		{
			Results.Add(node, new List<IVirtualVariable> {new DummyVariable(node, null, new DummyVirtualValue())});
		}
	}
}
