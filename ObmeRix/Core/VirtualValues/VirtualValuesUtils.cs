/*
 * Resets tracked virtual values that a method call or an object creation may have changed, so
 * later analysis does not rely on stale values. ResetOuterScopeValue decides whether an invocation
 * must be assumed to write the variable, then resets the value, the member values held by its
 * owner and each outer owner, and finally hands the call's arguments to ResetArguments.
 * ResetChangedVariables applies the argument rules to every variable in a container after a
 * constructor call. ResetByFunctionCall and ResetByFunctionArgument hold the per-node matching
 * rules that both paths share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues {
	public static partial class VirtualValuesUtils {

		private static void ResetOuterScopeValue(SemanticModelAdapter model, InvocationExpressionSyntax invocation, VirtualValuesContainer container, bool isThreadSync,
			IMethodSymbol methodSymbol,	ISymbol variableSymbol, SyntaxNode variableOwner, SyntaxNode variableNode, IVirtualValue value) {
			// A thread-synchronising call resets the value up front, but processing continues, so
			// owner members and arguments are still handled below.
			if (isThreadSync) {
				value.ResetToDefault();
			}

			// When the owner is a string, the method returns here, which also skips the argument
			// handling at the end.
			if(model.GetTypeSymbol(variableOwner).GetSpecialType() == SpecialType.System_String) {
				return;
			}

			ExpressionSyntax invocationExpression = GetOwner(invocation.Expression);

			bool shouldResetValue;
			// The call counts as analysable only if it always executes, the member or owner is
			// valid, the method belongs to a subclass of the variable's type when there is no
			// owner, and the method allows interprocedural analysis. Even then, a call inside a
			// loop that ShouldOptimizeLoopEvaluation accepts is still reset. Any failed condition
			// forces a reset.
			if (IsMethodAlwaysExecuted(invocation) && (variableOwner != null || IsValidMemberForMemberContainingValue(model, variableNode))
			    && (variableOwner != null || methodSymbol.ContainingType.IsSubclassOf(model, variableSymbol?.ContainingType))
			    && IsMethodValidForInterProceduralAnalysis(invocation.Expression, methodSymbol) 
			    && (variableOwner == null || IsValidOwnerForMemberContainingValue(model, variableOwner))) {
				shouldResetValue = invocation.IsInsideLoop(out var loopNode) && ShouldOptimizeLoopEvaluation(loopNode);
			} else {
				shouldResetValue = true;
			}

			// A variable that callers outside the type can write is reset: a public or internal
			// member that is neither a readonly field nor a property with a private or protected
			// setter.
			if (!shouldResetValue && variableSymbol != null) {
				if (variableSymbol is not IFieldSymbol { IsReadOnly: true }
				    && variableSymbol is not (IPropertySymbol { SetMethod: { DeclaredAccessibility : Accessibility.Private } } or 
						   IPropertySymbol { SetMethod: { DeclaredAccessibility : Accessibility.Protected } })
				    && variableSymbol.DeclaredAccessibility is Accessibility.Public or Accessibility.Internal) {
					shouldResetValue = true;
				}	
			}

			if (!shouldResetValue) {
				List<SyntaxNode> tempNodesVisited;
				var body = GetBodyForExpression(model, invocation, false, out tempNodesVisited, out var modifiers, out _);

				// Interprocedural analysis is abandoned, forcing a reset, when the body cannot be
				// found, holds more than 50 invocations, is marked unsafe, or contains an #if
				// directive.
				if (body is null || TooMuchInvocationsForInterproceduralAnalysis(body) || modifiers.Any(modifier => modifier.Kind() == SyntaxKind.UnsafeKeyword)
				    || body.DescendantTrivia().Any(trivia => trivia.Kind() == SyntaxKind.IfDirectiveTrivia)) {
					shouldResetValue = true;
				}
			}

			if (shouldResetValue) {
				// With compareNodes false, only a static variable or a field or property related
				// by type to the method can trigger the reset.
				ResetByFunctionCall(model, value, methodSymbol, invocationExpression, variableNode, compareNodes: false);
			}

			if(variableOwner != null) {
				if (shouldResetValue) {
					ResetByFunctionCall(model, value, methodSymbol, invocationExpression, variableOwner, compareNodes: true);
				}

				// Member values stored in the owner's MemberContainingValue under this member node
				// are reset unconditionally for thread sync, otherwise only when shouldResetValue
				// is set.
				var memberOwnerVirtualVariable = FindVirtualVariable<IVirtualVariable>(model, container.AllVariables, variableOwner);
				if (memberOwnerVirtualVariable != null && memberOwnerVirtualVariable.GetValue() is MemberContainingValue memberContainingValue) {
					var memberValues = memberContainingValue.GetMemberValue(variableNode, model);
					if (memberValues != null) {
						if (isThreadSync) {
							foreach (var memberValue in memberValues) {
								memberValue.ResetToDefault();
							}
						} else if (shouldResetValue) {
							foreach (var memberValue in memberValues) {
								ResetByFunctionCall(model, memberValue, methodSymbol, invocationExpression, variableOwner, compareNodes: true);
							}
						}
					}
				}

				// This loop runs whether or not shouldResetValue is set, walking each successive
				// owner returned by GetOwner until it yields null.
				for (ExpressionSyntax node = GetOwner(variableOwner); node != null; node = GetOwner(node)) {
					ResetByFunctionCall(model, value, methodSymbol, invocationExpression, node, compareNodes: true);
				}
			}

			// Only invocation expressions are counted, and the scan stops early: the 51st
			// invocation returns true without visiting the rest of the body.
			bool TooMuchInvocationsForInterproceduralAnalysis(SyntaxNode methodBody) {
				var countInvocationsAndCreation = 0;
				foreach (var node in methodBody.DescendantNodes()) {
					if (node.IsKind(SyntaxKind.InvocationExpression)) {
						countInvocationsAndCreation++;
						if (countInvocationsAndCreation > 50) {
							return true;
						}
					}
				}

				return false;
			}

			// Every path through this method reaches here except the early return for a string
			// owner.
			ResetArguments(model, value, variableNode, variableSymbol, variableOwner, invocation.ArgumentList, container);
		}

		private static void ResetChangedVariables(SemanticModelAdapter model, ObjectCreationExpressionSyntax objectCreation, VirtualValuesContainer container) {
			var containingNamespace = model.GetTypeSymbol(objectCreation)?.ContainingNamespace;
			// A null type or namespace becomes an empty string, so the prefix test below simply
			// fails.
			var namespaceString = containingNamespace == null ? null : SymbolNameCache.GetCachedSymbolString(containingNamespace);
			if(namespaceString == null) {
				namespaceString = String.Empty;
			}

			// Creating a type from a namespace starting with System.Collections leaves all tracked
			// values untouched.
			if (namespaceString.StartsWith("System.Collections")) {
				return;
			}

			VirtualValuesCountHelper.ResetCount(model, objectCreation.ArgumentList, container);
			
			foreach (var virtualVariable in container) {
				var symbol = model.GetSymbol(virtualVariable.GetNode());
				// A variable whose node has no symbol is reset outright, except conditional-access
				// nodes, which fall through to the field-or-property test.
				if (symbol == null && !virtualVariable.GetNode().IsKind(SyntaxKind.ConditionalAccessExpression)) {
					virtualVariable.GetValue().ResetToDefault();
					continue;
				}

				// Only fields and properties can be changed by a constructor through its
				// arguments; locals and other symbols are skipped.
				if (!IsFieldOrProperty(symbol)) {
					continue;
				}
				
				var owner = virtualVariable.GetOwner();
				ResetArguments(model, virtualVariable.GetValue(), virtualVariable.GetNode(), symbol, owner, objectCreation.ArgumentList, container);
			}
		}

		private static void ResetArguments(SemanticModelAdapter model, IVirtualValue value, SyntaxNode node, ISymbol variableSymbol, SyntaxNode variableOwner, ArgumentListSyntax argumentList, VirtualValuesContainer container) {
			if(argumentList == null) {
				return;
			}
			// For each argument, the value is compared against the variable node, its owner, the
			// owner's member values and every outer owner.
			foreach (var argument in argumentList.Arguments) {
				var argSymbol = model.GetSymbol(argument.Expression);
				// Arguments with no symbol, such as literals, cannot alias the variable and are
				// skipped.
				if(argSymbol == null) {
					continue;
				}
				// Any ref kind keyword, not only ref and out, marks the argument as by-reference.
				var isArgByRef = argument.RefKindKeyword.Kind() != SyntaxKind.None;
				if (argument.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression) || argument.Expression.IsKind(SyntaxKind.IdentifierName)) {
					// A method group passed as an argument resets the value when the method is an
					// instance method, or when the variable is static.
					if(model.GetSymbol(argument.Expression) is IMethodSymbol argumentMethodSymbol &&
					   (!argumentMethodSymbol.IsStatic || (variableSymbol != null && variableSymbol.IsStatic))) { 
						value.ResetToDefault();
					}
				}

				if (argSymbol.GetTypeSymbol() is {} argumentTypeSymbol) {
					// The variable node itself is compared only when the argument is this or is
					// passed by ref or out; the owner comparison below runs for every typed
					// argument.
					if(argument.Expression.IsKind(SyntaxKind.ThisExpression) ||
						argument.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword) ||
						argument.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword)) {
						ResetByFunctionArgument(model, value, argumentTypeSymbol, argument.Expression, node, isArgByRef);
					}
					if (variableOwner != null) {
						ResetByFunctionArgument(model, value, argumentTypeSymbol, argument.Expression, variableOwner, isArgByRef);
						var memberOwnerVirtualVariable = FindVirtualVariable<IVirtualVariable>(model, container.AllVariables, variableOwner);
						if(memberOwnerVirtualVariable != null && memberOwnerVirtualVariable.GetValue() is MemberContainingValue memberContainingValue) {
							var memberValues = memberContainingValue.GetMemberValue(node, model);
							if (memberValues != null) {
								foreach (var memberValue in memberValues) {
									ResetByFunctionArgument(model, memberValue, argumentTypeSymbol, argument.Expression, variableOwner, isArgByRef);
								}
							}
						}
						for (ExpressionSyntax ownerNode = GetOwner(variableOwner); ownerNode != null; ownerNode = GetOwner(ownerNode)) {
							ResetByFunctionArgument(model, value, argumentTypeSymbol, argument.Expression, ownerNode, isArgByRef);
						}
					}
				}
			}
		}

		private static void ResetByFunctionCall(SemanticModelAdapter model, IVirtualValue value, IMethodSymbol methodSymbol, SyntaxNode callNode, SyntaxNode variableNode, bool compareNodes) {
			var variableSymbol = model.GetSymbol(variableNode);
			// An unresolved symbol resets the value, except when the node belongs to a syntax tree
			// whose FilePath is empty.
			if (variableSymbol == null) {
				if (variableNode?.SyntaxTree.FilePath == String.Empty) {
					return;
				}
				value.ResetToDefault();
				return;
			}

			// Node equality is tested only when the caller asks for it, so a call on a different
			// receiver does not match by value.
			var resetByValue = compareNodes && AreNodesEqual(model, callNode, variableNode);

			// A field or property matches by type when its containing type and the method's
			// containing type are equal or one is a base of the other.
			var resetByField = IsFieldOrProperty(variableSymbol) &&
							   (TypeUtils.IsEqualOrBaseType(methodSymbol.ContainingType, variableSymbol.ContainingType) ||
								TypeUtils.IsEqualOrBaseType(variableSymbol.ContainingType, methodSymbol.ContainingType));
			if (resetByValue || resetByField) {
				// Static variables are shared by every instance, so any match resets them.
				if (variableSymbol.IsStatic) {
					value.ResetToDefault();
					return;
				}

				// For an instance method, a type-only match resets only when the call node is
				// missing; a static method never resets an instance member matched only by type.
				if (!methodSymbol.IsStatic) {
					if (callNode == null) {
						value.ResetToDefault();
						return;
					}
					if (resetByValue) {
						value.ResetToDefault();
					}
				}
			}
		}

		private static void ResetByFunctionArgument(SemanticModelAdapter model, IVirtualValue value, ITypeSymbol argumentTypeSymbol,
			SyntaxNode argumentNode, SyntaxNode variableNode, bool isArgByRef) {
			var variableSymbol = model.GetSymbol(variableNode);
			// Unlike ResetByFunctionCall, an unresolved symbol always resets, with no exception
			// for the syntax tree's file path.
			if (variableSymbol == null) {
				value.ResetToDefault();
				return;
			}

			var resetByValue = AreNodesEqual(model, argumentNode, variableNode);

			var resetByField = IsFieldOrProperty(variableSymbol) &&
							   (TypeUtils.IsEqualOrBaseType(argumentTypeSymbol, variableSymbol.ContainingType) ||
								TypeUtils.IsEqualOrBaseType(variableSymbol.ContainingType, argumentTypeSymbol));
			if (resetByValue || resetByField) {
				if (variableSymbol.IsStatic) {
					value.ResetToDefault();
					return;
				}

				// Passing this exposes every member of the instance, so any match resets the
				// value; other arguments need node equality.
				if (argumentNode.Kind() == SyntaxKind.ThisExpression) {
					value.ResetToDefault();
					return;
				}

				if (resetByValue) {
					value.ResetToDefault();
				}
			}
		}

		/// <summary>
		/// Walks up from the node until a Block and reports whether it lies on a conditionally
		/// evaluated side. For example, in a &amp;&amp; f(), f() is the Right operand and yields
		/// true, while a yields false. The ?? right operand, both ?: branches and a ?. WhenNotNull
		/// part count even when ignoreAndOr is set.
		/// </summary>
		private static bool IsInsideShortCircuitOperator(SyntaxNode node, bool ignoreAndOr) {
			var currentNode = node;

			var parent = node.Parent;
			while (parent != null) {
				if (parent.Kind() == SyntaxKind.Block) {
					break;
				}

				if ((!ignoreAndOr && (parent.Kind() == SyntaxKind.LogicalAndExpression || parent.Kind() == SyntaxKind.LogicalOrExpression) || parent.Kind() == SyntaxKind.CoalesceExpression) &&
					parent is BinaryExpressionSyntax binaryExpression && ReferenceEquals(currentNode, binaryExpression.Right)) {
					return true;
				}

				if (parent.Kind() == SyntaxKind.ConditionalExpression && parent is ConditionalExpressionSyntax conditionalExpression &&
					(ReferenceEquals(currentNode, conditionalExpression.WhenTrue) || ReferenceEquals(currentNode, conditionalExpression.WhenFalse))) {
					return true;
				}

				if (parent.Kind() == SyntaxKind.ConditionalAccessExpression && parent is ConditionalAccessExpressionSyntax conditionalAccessExpression &&
					ReferenceEquals(currentNode, conditionalAccessExpression.WhenNotNull)) {
					return true;
				}

				currentNode = parent;
				parent = parent.Parent;
			}

			return false;
		}

		/// <summary>
		/// Each kind widens the set: InterProceduralJumps holds only throws, ProceduralJumps adds
		/// return and yield break, and SwitchJumps also adds continue but omits break and goto.
		/// </summary>
		public static bool IsJumpStatement(SyntaxKind kind, JumpKind jumpKind = JumpKind.AllJumps) {
			switch (jumpKind) {
				case JumpKind.InterProceduralJumps:
					return kind == SyntaxKind.ThrowStatement || kind == SyntaxKind.ThrowExpression;
				case JumpKind.ProceduralJumps:
					return kind == SyntaxKind.ReturnStatement || kind == SyntaxKind.ThrowStatement ||
						   kind == SyntaxKind.ThrowExpression || kind == SyntaxKind.YieldBreakStatement;
				case JumpKind.SwitchJumps:
					return kind == SyntaxKind.ContinueStatement || kind == SyntaxKind.ReturnStatement ||
						   kind == SyntaxKind.ThrowStatement || kind == SyntaxKind.ThrowExpression || kind == SyntaxKind.YieldBreakStatement;
				case JumpKind.AllJumps:
					// AllJumps is the only set including break and the three goto forms.
					return kind == SyntaxKind.BreakStatement || kind == SyntaxKind.ContinueStatement || kind == SyntaxKind.ReturnStatement ||
					       kind == SyntaxKind.ThrowStatement || kind == SyntaxKind.ThrowExpression || kind == SyntaxKind.YieldBreakStatement ||
					       kind == SyntaxKind.GotoStatement || kind == SyntaxKind.GotoCaseStatement || kind == SyntaxKind.GotoDefaultStatement;
				default:
					// Any enum value not listed above throws instead of returning false.
					throw new NotSupportedException($"Unknown value: {jumpKind}");
			}
		}
	}
}
