/*
 * Tracks the element count of lists, arrays and strings as an Int64 integer virtual value on each
 * collection's ReferenceVirtualValue. The InitializeCount overloads set that count at creation
 * expressions. ProcessCountCase adjusts it for mutating calls such as Add, Remove and Clear. The
 * ResetCount methods widen it where a call's effect is not computed exactly.
 * SubstituteCountVariables uses IsSpecialCountCase to move constraints recorded on x.Count,
 * x.Length or x.LongLength onto x's own count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues {
	public static class VirtualValuesCountHelper{

		/// <summary>
		/// Matches by simple name only, so IList, IList&lt;T&gt;, IReadOnlyList&lt;T&gt; and any
		/// user type named like them qualify; the type, its base types and all its interfaces are
		/// checked, and a null type contributes no interfaces.
		/// </summary>
		public static bool IsIList(SemanticModelAdapter model, ITypeSymbol collectionType) {
			return model
				.GetBaseTypesAndSelf(collectionType)
				.Concat(collectionType?.AllInterfaces ?? Enumerable.Empty<INamedTypeSymbol>())
				.Where(iFace => iFace.Name == "IList" || iFace.Name == "IReadOnlyList")
				.Any();
		}

		/// <summary>
		/// True when the type or any base type or interface is named IEnumerable, generic or not.
		/// </summary>
		public static bool IsIEnumerable(SemanticModelAdapter model, ITypeSymbol collectionType) {
			return model
				.GetBaseTypesAndSelf(collectionType)
				.Concat(collectionType?.AllInterfaces ?? Enumerable.Empty<INamedTypeSymbol>())
				.Any(iFace => iFace.Name == "IEnumerable");
		}

		public static bool IsString(ITypeSymbol type) {
			return type.GetSpecialType() == SpecialType.System_String;
		}

		/// <summary>
		/// Applies only to IList-like types. The count starts at zero. One constructor argument
		/// replaces it with that argument's Count, and two or more reset it. Collection-initializer
		/// entries are then added, e.g. new List&lt;int&gt;(src) { 1, 2 } with src at count 3 gives
		/// 3 + 2 = 5.
		/// </summary>
		public static void InitializeCount(SemanticModelAdapter model, ObjectCreationExpressionSyntax node, ReferenceVirtualValue virtualValue, VirtualValuesContainer container) {
			var type = model.GetTypeSymbol(node);
			if (!IsIList(model, type)) {
				return;
			}
			var countVV = new IntegerVirtualValue(SpecialType.System_Int64);
			countVV.SetConstant(BigInteger.Zero, null, ContractType.Explicit);
			virtualValue.Count.CopyFrom(countVV);
			if (!(node.ArgumentList is null)) {
				if (node.ArgumentList.Arguments.Count > 0) {
					if (node.ArgumentList.Arguments.Count == 1) {
						ReferenceVirtualValue countVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, container, node.ArgumentList.Arguments[index: 0].Expression);
						virtualValue.Count.CopyFrom(countVirtualValue.Count);
					}
					else {
						virtualValue.Count.ResetToDefault();
					}
				}
			}
			if (!(node.Initializer is null)) {
				var initialCountVV = new IntegerVirtualValue(SpecialType.System_Int64);
				initialCountVV.SetConstant(new BigInteger(node.Initializer.Expressions.Count), null, ContractType.Explicit);
				// Adds to the count the constructor step produced rather than overwriting it.
				virtualValue.Count.CopyFrom(virtualValue.Count + initialCountVV);
			}
		}

		/// <summary>
		/// One rank specifier with one explicit size takes that size's value and ignores any
		/// initializer, e.g. new int[n] gets n. Several rank specifiers, as in new int[2][], reset
		/// the count. An omitted size such as new int[] { 4, 5, 6 }, or a rank like [2, 3], falls
		/// through to the initializer, giving 3 for the first and leaving the count unchanged when
		/// there is no initializer.
		/// </summary>
		public static void InitializeCount(SemanticModelAdapter model, ArrayCreationExpressionSyntax node, ReferenceVirtualValue virtualValue, VirtualValuesContainer container) {
			if(!(node.Type is null)) {
				if (node.Type.RankSpecifiers.Count == 1) {
					var rankSpecifier = node.Type.RankSpecifiers.First();
					if (rankSpecifier.Sizes.Count == 1) {
						var size = rankSpecifier.Sizes.First();
						if (!size.IsKind(SyntaxKind.OmittedArraySizeExpression)) {
							IntegerVirtualValue sizeVirtualValue = VirtualValuesUtils.GetIntegerVirtualValue
								(model, container, size);
							virtualValue.Count.CopyFrom(sizeVirtualValue);
							return;
						}
					}
				}
				else {
					virtualValue.Count.ResetToDefault();
					return;
				}
			}
			if (!(node.Initializer is null)) {
				var initialCountVV = new IntegerVirtualValue(SpecialType.System_Int64);
				initialCountVV.SetConstant(new BigInteger(node.Initializer.Expressions.Count), null, ContractType.Explicit);
				virtualValue.Count.CopyFrom(initialCountVV);
			}
		}

		/// <summary>
		/// new[] { a, b, c } sets the count to exactly 3.
		/// </summary>
		public static void InitializeCount(SemanticModelAdapter model, ImplicitArrayCreationExpressionSyntax node, ReferenceVirtualValue virtualValue, VirtualValuesContainer container) {
			if (!(node.Initializer is null)) {
				var initialCountVV = new IntegerVirtualValue(SpecialType.System_Int64);
				initialCountVV.SetConstant(new BigInteger(node.Initializer.Expressions.Count), null, ContractType.Explicit);
				virtualValue.Count.CopyFrom(initialCountVV);
			}
		}

		/// <summary>
		/// Each qualifying integer variable is copied into its receiver's count and removed from
		/// the list, so the constraint then lives only on the collection.
		/// </summary>
		public static void SubstituteCountVariables(SemanticModelAdapter model, List<IVirtualVariable> variables, VirtualValuesContainer container) {
			for (int i = 0; i < variables.Count; i++) {
				var variable = variables[i] as IntegerVariable;
				if (variable is null) {
					continue;
				}
				if(!IsSpecialCountCase(model, variable.Node)) {
					continue;
				}
				// The cast holds because IsSpecialCountCase accepts only
				// SimpleMemberAccessExpression nodes.
				var memberAccess = (MemberAccessExpressionSyntax)variable.Node;
				ReferenceVirtualValue parentCountVV = null;
				var parentVariable = VirtualValuesUtils.FindVirtualVariable<IVirtualVariable>(model, variables, memberAccess.Expression) as ReferenceVariable;
				if (!(parentVariable is null)) {
					parentCountVV = parentVariable.Value;
				}
				else {
					parentCountVV = new ReferenceVirtualValue();
					if (model.GetTypeSymbol(memberAccess.Expression).IsReferenceTypeOrNullable()) {
						parentVariable = new ReferenceVariable(memberAccess.Expression, memberAccess.Expression.GetOwner(), parentCountVV);
						variables.Add(parentVariable);
					}
				}
				parentCountVV.Count.CopyFrom(variable.Value);
				// RemoveAt shifts the next element into slot i, so i is stepped back to visit it.
				variables.RemoveAt(i);
				i--;
			}
		}

		/// <summary>
		/// list.Count, arr.Length, s.LongLength and "abc".Length qualify; a Count on a type with no
		/// IList or IReadOnlyList in its hierarchy does not. A string literal receiver is accepted
		/// by its syntax kind.
		/// </summary>
		public static bool IsSpecialCountCase(SemanticModelAdapter model, SyntaxNode node) {
			if (!(node is null) && node.Kind() == SyntaxKind.SimpleMemberAccessExpression) {
				var memberAccess = (node as MemberAccessExpressionSyntax);
				bool isCount = !(memberAccess is null) && 
					memberAccess.Name.Identifier.Text == "Count";
				bool isLength = !(memberAccess is null) &&
					(memberAccess.Name.Identifier.Text == "Length" ||
					memberAccess.Name.Identifier.Text == "LongLength");
				if (isCount || isLength) {
					var collectionType = model.GetSymbol(memberAccess.Expression).GetTypeSymbol();
					if (IsIList(model, collectionType)
						|| IsString(collectionType)
						|| memberAccess.Expression.Kind() == SyntaxKind.StringLiteralExpression) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Handles only receiver.Method(...) calls on an IList-like receiver, matching method names
		/// as text. Each branch is a separate if, and the name-fragment branches exclude the exact
		/// names already handled, so a call is applied once. Every branch that fires sets Assigned.
		/// </summary>
		public static void ProcessCountCase(SemanticModelAdapter model, InvocationExpressionSyntax invocation, VirtualValuesContainer container) {
			if (!(invocation.Expression is MemberAccessExpressionSyntax methodAccess)) {
				return;
			}
			var containingType = model.GetSymbol(methodAccess.Expression).GetTypeSymbol();
			var countUnitVirtualValue = new IntegerVirtualValue(SpecialType.System_Int64);
			countUnitVirtualValue.SetConstant(BigInteger.One, contractExpression: null, contractType: ContractType.Explicit);

			if (IsIList(model, containingType)) {
				var parentVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, container, methodAccess.Expression);
				var methodName = methodAccess.Name.Identifier.Text;
				if (methodName == nameof(List<object>.Clear)) {
					parentVirtualValue.Count.SetConstant(BigInteger.Zero, contractExpression: null, contractType: ContractType.Explicit);
					parentVirtualValue.Assigned = true;
				}
				if (methodName == nameof(List<object>.Add) || methodName == nameof(List<object>.Insert)) {
					// Inside a loop the count is widened to the maximum, with the maximum itself
					// excluded when it is the upper bound, and then one is added; outside a loop
					// one is added, e.g. 2 becomes 3.
					if (invocation.IsInsideLoop()) {
						parentVirtualValue.Count.ExpandToMaxValue();
						if(parentVirtualValue.Count.MaxBoundNotTooBigForOverflow() && parentVirtualValue.Count.GetMaxBound() == parentVirtualValue.Count.GetMaxValue()) {
							parentVirtualValue.Count.ExcludeConstant(parentVirtualValue.Count.GetMaxValue());
						}
						parentVirtualValue.Count.CopyFrom(parentVirtualValue.Count + countUnitVirtualValue);
					}
					else {
						parentVirtualValue.Count.CopyFrom(parentVirtualValue.Count + countUnitVirtualValue);
					}
					parentVirtualValue.Assigned = true;
				}
				if (methodName == nameof(List<object>.AddRange)) {
					if (invocation.IsInsideLoop()) {
						parentVirtualValue.Count.ExpandToMaxValue();
					}
					else {
						// Outside a loop the count grows by the argument's Count; with any other
						// argument count it is left unchanged but still marked Assigned.
						if (invocation.ArgumentList.Arguments.Count == 1) {
							var incrementVV = VirtualValuesUtils.GetReferenceVirtualValue(model, container, invocation.ArgumentList.Arguments[index: 0].Expression);
							parentVirtualValue.Count.CopyFrom(parentVirtualValue.Count + incrementVV.Count);
						}
					}
					parentVirtualValue.Assigned = true;
				}
				if (methodName == nameof(List<object>.InsertRange)) {
					if (invocation.IsInsideLoop()) {
						parentVirtualValue.Count.ExpandToMaxValue();
					}
					else {
						if (invocation.ArgumentList.Arguments.Count == 2) {
							var incrementVV = VirtualValuesUtils.GetReferenceVirtualValue(model, container, invocation.ArgumentList.Arguments[index: 1].Expression);
							parentVirtualValue.Count.CopyFrom(parentVirtualValue.Count + incrementVV.Count);
						}
					}
					parentVirtualValue.Assigned = true;
				}
				// Other adding methods, such as one named Push, only widen the count to the
				// maximum.
				if (methodName.Contains("Add") || methodName.Contains("Insert") || methodName.Contains("Push")) {
					if (!(methodName == nameof(List<object>.Add) || methodName == nameof(List<object>.AddRange) || methodName == nameof(List<object>.Insert) || methodName == nameof(List<object>.InsertRange))) {
						parentVirtualValue.Count.ExpandToMaxValue();
						parentVirtualValue.Assigned = true;
					}
				}
				if (methodName == nameof(List<object>.Remove) || methodName == nameof(List<object>.RemoveAt)) {
					// In a loop the count may fall to anything down to zero; outside it drops by
					// one, e.g. 3 becomes 2.
					if (invocation.IsInsideLoop()) {
						parentVirtualValue.Count.ExpandToZero();
					}
					else {
						parentVirtualValue.Count.CopyFrom(parentVirtualValue.Count - countUnitVirtualValue);
					}
					parentVirtualValue.Assigned = true;
				}
				if (methodName == nameof(List<object>.RemoveAll)) {
					if (invocation.IsInsideLoop()) {
						parentVirtualValue.Count.ExpandToZero();
					}
					else {
						// RemoveAll can remove none to all elements, so a range from zero to the
						// current upper bound is subtracted.
						var removeCountVirtualValue = new IntegerVirtualValue(SpecialType.System_Int64);
						removeCountVirtualValue.SetRange(BigInteger.Zero, parentVirtualValue.Count.GetMaxBound(), false, false);
						parentVirtualValue.Count.CopyFrom(parentVirtualValue.Count - removeCountVirtualValue);
					}
					parentVirtualValue.Assigned = true;
				}
				if (methodName == nameof(List<object>.RemoveRange)) {
					if (invocation.IsInsideLoop()) {
						parentVirtualValue.Count.ExpandToZero();
					}
					else {
						if (invocation.ArgumentList.Arguments.Count == 2) {
							var removedCountVirtualValue = VirtualValuesUtils.GetIntegerVirtualValue(model, container, invocation.ArgumentList.Arguments[index: 1].Expression);
							// The second argument of RemoveRange is the number removed; if it has
							// no defined value the count is only widened down to zero.
							if (!removedCountVirtualValue.Undefined()) {
								parentVirtualValue.Count.CopyFrom(parentVirtualValue.Count - removedCountVirtualValue);
							}
							else {
								parentVirtualValue.Count.ExpandToZero();
							}
						}
					}
					parentVirtualValue.Assigned = true;
				}
				// Other removing methods, such as one named Pop, widen the count down to zero.
				if (methodName.Contains("Remove") || methodName.Contains("Extract") || methodName.Contains("Pop")) {
					if (!(methodName == nameof(List<object>.Remove) || methodName == nameof(List<object>.RemoveAt) || methodName == nameof(List<object>.RemoveAll) || methodName == nameof(List<object>.RemoveRange))) {
						parentVirtualValue.Count.ExpandToZero();
						parentVirtualValue.Assigned = true;
					}
				}
			}
		}

		/// <summary>
		/// Every invocation in the lambda, including the lambda node itself, has its receiver and
		/// arguments widened by ResetCount instead of the exact updates ProcessCountCase makes.
		/// </summary>
		public static void ResetCountInLambda(SemanticModelAdapter model, SyntaxNode lambda, VirtualValuesContainer container) {
			var invocations = lambda.DescendantNodesAndSelf()
				.OfType<InvocationExpressionSyntax>();
			foreach (var invocation in invocations) {
				ResetCount(model, invocation.Expression, container);
				ResetCount(model, invocation.ArgumentList, container);
			}
		}

		/// <summary>
		/// Every IList-like leaf expression of an argument has its count reset to default. Each
		/// leaf is also passed to the expression overload for receiver.Method accesses.
		/// </summary>
		public static void ResetCount(SemanticModelAdapter model, ArgumentListSyntax argumentList, VirtualValuesContainer container) {
			if (argumentList is null) {
				return;
			}

			foreach (var argument in argumentList.Arguments) {
				var nodesCollector = new LeafExpressionsCollector(argument.Expression, model);
				var expressions = nodesCollector.Collect();
				foreach (var node in expressions) {
					var type = model.GetSymbol(node).GetTypeSymbol();
					if (IsIList(model, type)) {
						var parentVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, container, node);
						parentVirtualValue.Count.ResetToDefault();
						parentVirtualValue.Assigned = true;
					}
					ResetCount(model, node, container);
				}
			}
		}

		/// <summary>
		/// Coarser than ProcessCountCase. Clear resets to default instead of setting zero, names
		/// containing Add or Insert widen to the maximum, and names containing Remove or Extract
		/// widen down to zero.
		/// </summary>
		static void ResetCount(SemanticModelAdapter model, ExpressionSyntax expression, VirtualValuesContainer container) {
			if (!(expression is MemberAccessExpressionSyntax methodAccess)) {
				return;
			}
			var containingType = model.GetSymbol(methodAccess.Expression).GetTypeSymbol();
			if (IsIList(model, containingType)) {
				var parentVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, container, methodAccess.Expression);
				var methodName = methodAccess.Name.Identifier.Text;
				if (methodName == nameof(List<object>.Clear)) {
					parentVirtualValue.Count.ResetToDefault();
					parentVirtualValue.Assigned = true;
				}
				if (methodName.Contains("Add") || methodName.Contains("Insert")) {
					parentVirtualValue.Count.ExpandToMaxValue();
					parentVirtualValue.Assigned = true;
				}
				if (methodName.Contains("Remove") || methodName.Contains("Extract")) {
					parentVirtualValue.Count.ExpandToZero();
					parentVirtualValue.Assigned = true;
				}
			}
		}
	}
}
