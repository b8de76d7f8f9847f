/*
 * Holds three syntax walkers and the flag enums that configure them. UsageAnalysisWalker decides
 * whether visited code reads MainNode or writes one of KeyNodes, recording a hit in IsExit and
 * IsChangedValue and clearing MaybeTrue when a call or non-trivial property could touch this-class
 * state. ExpressionWalkerForEqualValues gathers element accesses, member accesses and standalone
 * identifiers into KeyNodes. GetMemberNodesWalker collects the outermost member-like expressions
 * under FirstNode, shaped by FindMemberOptions and an optional DescendIntoChildren filter. In
 * UsageAnalysisWalker, a visit that finds a match returns early and skips the base visit of that
 * node's children.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
	/// <summary>
	/// Utils classes for CS files working with roslyn microsoft classes
	/// </summary>
	public static partial class SyntaxNodeUtils
	{
		#region UsageAnalysisWalker

		private partial class UsageAnalysisWalker : CSharpSyntaxWalker
		{
			/// <summary>
			/// A prefix operation on the operand counts as a write; when TestWrite matches, the
			/// children are not visited.
			/// </summary>
			public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
			{
				if (node.IsPrefixOperation() && TestWrite(node.Operand, true))
					return;

				base.VisitPrefixUnaryExpression(node);
			}

			public override void VisitInvocationExpression(InvocationExpressionSyntax node)
			{
				// WriteValue and ReadValue each enable their own branch: in write mode an invocation can mutate its
				// receiver unless the callee is known to keep state unchanged; in read mode the
				// receiver is only tested when the callee is not reentrant.
				if (AreEqualFlags(UsageAnalysisOptions.WriteValue))
				{
					// The result is a nullable bool, and null means unknown. An unknown result is
					// treated as mutating only when IsNullImmutableEquivalentFalse is set, so with
					// WriteValue alone a null result skips this branch.
					var isImmutableState = SyntaxNodeUtils.IsImmutableStateMethod(Model, node);
					if (isImmutableState == false || (!isImmutableState.HasValue && AreEqualFlags(UsageAnalysisOptions.IsNullImmutableEquivalentFalse)))
					{
						// A mutating call may change this-class state, so MaybeTrue is cleared for
						// this-class members.
						TestGlobal();
						// Only the receiver of a member-access call is tested, so `list.Add(x)`
						// tests `list`, while a bare `Foo()` has no receiver here and falls
						// through.
						if ((node.Expression as MemberAccessExpressionSyntax)?.Expression is ExpressionSyntax expression && TestWrite(expression, false))
							return;
					}
				}
				if (AreEqualFlags(UsageAnalysisOptions.ReadValue))
				{
					// Null is handled by the same rule as the write branch: an unknown reentrancy
					// result is tested only when IsNullImmutableEquivalentFalse is set.
					var isReentrantMethod = SyntaxNodeUtils.IsReentrantMethod(Model, node);
					if (isReentrantMethod == false || (!isReentrantMethod.HasValue && AreEqualFlags(UsageAnalysisOptions.IsNullImmutableEquivalentFalse)))
					{
						TestGlobal();
						if ((node.Expression as MemberAccessExpressionSyntax)?.Expression is ExpressionSyntax expression && TestRead(expression))
							return;
					}
				}

				// Runs when neither branch matched, so the callee expression and the arguments are
				// still inspected.
				base.VisitInvocationExpression(node);
			}

			/// <summary>
			/// Returns true when the node reads MainNode. Accessing a property that TypeUtils does
			/// not report as trivial is treated like a call and may clear MaybeTrue.
			/// </summary>
			private bool VisitIdentifierNameOrMemberAccessExpression(ExpressionSyntax node)
			{
				var parent = node.ParentSkippingParenthesized();
				if (Model.TryGetSymbol(parent, out IPropertySymbol property)
					&& !(TypeUtils.IsTrivialProperty(Model, property, false) ?? false))
				{
					TestGlobal();
				}
				// The left side of an assignment is a target and not a read, so it returns false
				// before TestRead.
				if ((parent as AssignmentExpressionSyntax)?.Left == node)
					return false;
				return TestRead(node);
			}

			private void TestGlobal()
			{
				if (IsMemberThisClass)
					MaybeTrue = false;
			}

			/// <summary>
			/// A node matches when it is the same variable as currentMainNode, or when it is this
			/// or base for a this-class member. A tuple that contains the variable also matches, so
			/// `(a, b) = t` matches a main node `a`. Any match sets both IsExit and IsChangedValue.
			/// </summary>
			private bool CheckSimilarityNode(SyntaxNode currentMainNode, SyntaxNode node)
			{
				if (SyntaxNodeUtils.AreNodesTheSameVariable(Model, currentMainNode, node, NodesComparrisonOptions.None, null, null, true)
					|| IsMemberThisClass && (node is ThisExpressionSyntax || node is BaseExpressionSyntax))
				{
					IsExit = true;
					IsChangedValue = true;
					return true;
				}

				if (node is TupleExpressionSyntax tuple &&
					tuple.Arguments.Any(argument =>
						AreNodesTheSameVariable(Model, currentMainNode, argument?.Expression, NodesComparrisonOptions.None, null, null, true)))
				{
					IsExit = true;
					IsChangedValue = true;
					return true;
				}

				return false;
			}

			private bool CheckNode(IEnumerable<SyntaxNode> mainNodes, SyntaxNode currentNode)
			{
				// Stays default unless UsageVariableValueInfo is set; the loop below reads it only
				// under that same flag.
				var allAssignmentsOfExpressions = default(ImmutableArray<SyntaxNode>);
				if (AreEqualFlags(UsageAnalysisOptions.UsageVariableValueInfo))
				{
					var exp = currentNode as ExpressionSyntax;
					// Collects the assignments feeding every subexpression and drops duplicates
					// with EqualityNodeComparer. A variable that got its value from an assignment
					// can then match through that assigned node.
					allAssignmentsOfExpressions = currentNode is ExpressionSyntax
						? ImmutableArray.ToImmutableArray(
							(from e in exp.GetAllExpressions(WrappingExpressions.None, AllExpressionsOptions.ReturnFirstElement)
							 let info = Model.GetVariableValueInfo(e, false)
							 from node in info.GetAllAssignments()
							 where node != null
							 select node)
							.Distinct(new EqualityNodeComparer(Model)))
						: default;
				}

				// Each main node is compared first with currentNode and then with each assigned
				// node, and the first hit returns true.
				foreach (var mainNode in mainNodes)
				{
					if (CheckSimilarityNode(mainNode, currentNode))
						return true;

					if (AreEqualFlags(UsageAnalysisOptions.UsageVariableValueInfo))
					{
						foreach (var node in allAssignmentsOfExpressions)
						{
							if (CheckSimilarityNode(mainNode, node))
								return true;
						}
					}
				}

				return false;
			}

			/// <summary>
			/// Reads are compared only against MainNode, and only when ReadValue is set.
			/// </summary>
			private bool TestRead(SyntaxNode node) =>
				AreEqualFlags(UsageAnalysisOptions.ReadValue) && CheckNode(new[] { MainNode }, node);

			/// <summary>
			/// Writes are compared against every node in KeyNodes. When checkIsLastNode is true,
			/// IncludingLastLine is unset and the node is LastNode, the walk exits without setting
			/// IsChangedValue, so the last line's own write is not counted.
			/// </summary>
			private bool TestWrite(SyntaxNode node, bool checkIsLastNode)
			{
				if (AreEqualFlags(UsageAnalysisOptions.WriteValue))
				{
					if (checkIsLastNode && !AreEqualFlags(UsageAnalysisOptions.IncludingLastLine) && LastNode == node)
					{
						IsExit = true;
						return true;
					}
					return CheckNode(KeyNodes, node);
				}
				return false;
			}

			/// <summary>
			/// Every bit of param must be set. With Options = ReadValue (1), checking
			/// ReadWriteValue (3) gives 1 &amp; 3 = 1 ≠ 3, which is false.
			/// </summary>
			public bool AreEqualFlags(UsageAnalysisOptions param) => (Options & param) == param;
		}
		#endregion

		#region ExpressionWalkerForEqualValues

		private class ExpressionWalkerForEqualValues : CSharpSyntaxWalker
		{
			public List<SyntaxNode> KeyNodes { get; }

			public ExpressionWalkerForEqualValues() : base(SyntaxWalkerDepth.Node) => KeyNodes = new List<SyntaxNode>();

			public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
			{
				KeyNodes.Add(node);
				base.VisitElementAccessExpression(node);
			}

			public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
			{
				KeyNodes.Add(node);
				// For `a.b` this adds `a.b` and `a` and stops. For `a.b.c` it adds `a.b.c` and
				// then descends, so `a.b` and `a` are added as well.
				if (node.Expression is IdentifierNameSyntax)
					KeyNodes.Add(node.Expression);
				else
					base.VisitMemberAccessExpression(node);
			}

			public override void VisitIdentifierName(IdentifierNameSyntax node)
			{
				// Names under a member access are skipped, so the `b` of `a.b` is never recorded
				// on its own.
				if (!(node.Parent is MemberAccessExpressionSyntax))
					KeyNodes.Add(node);

				base.VisitIdentifierName(node);
			}
		}

		#endregion

		[Flags]
		public enum FindMemberOptions
		{
			None = 0,
			Self = 1,
			/// <summary>
			/// Equals 62, which covers the five member kinds but not Self, SkipMemberAccess or
			/// AlwaysParseArguments.
			/// </summary>
			AllMembers = Field | Property | Method | Parameter | Local,
			Field = 1 << 1,
			Property = 1 << 2,
			Method = 1 << 3,
			Parameter = 1 << 4,
			Local = 1 << 5,
			SkipMemberAccess = 1 << 6,
			AlwaysParseArguments = 1 << 7,
		}

		class GetMemberNodesWalker : CSharpSyntaxWalker
		{
			SemanticModelAdapter Model { get; }
			SyntaxNode FirstNode { get; }
			FindMemberOptions FindMemberOptions { get; }
			Func<SyntaxNode, bool> DescendIntoChildren { get; }

			public List<ExpressionSyntax> Expressions { get; }

			public GetMemberNodesWalker(SemanticModelAdapter model, SyntaxNode firstNode, FindMemberOptions findMemberOptions, Func<SyntaxNode, bool> descendIntoChildren)
			: base(depth: SyntaxWalkerDepth.Node)
			{
				this.Model = model;
				this.FirstNode = firstNode;
				this.FindMemberOptions = findMemberOptions;
				this.Expressions = new List<ExpressionSyntax>();
				this.DescendIntoChildren = descendIntoChildren;
			}

			public override void DefaultVisit(SyntaxNode node)
			{
				// A null filter descends everywhere, and a filter that returns false prunes that
				// subtree.
				if (DescendIntoChildren == null || DescendIntoChildren(node))
					base.DefaultVisit(node);
			}

			public override void VisitInvocationExpression(InvocationExpressionSyntax node)
			{
				if (CommonVisitInvocationOrCreationExpression(node, node.ArgumentList))
					base.VisitInvocationExpression(node);
			}

			public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
			{
				// FirstNode itself is always descended so that collection starts inside it rather
				// than recording the root.
				if (FirstNode == node)
					base.VisitElementAccessExpression(node);

				else if (AreEqual(FindMemberOptions, FindMemberOptions.SkipMemberAccess))
					base.VisitElementAccessExpression(node);

				else
				{
					// The whole element access is recorded without descending; its arguments are
					// walked only with AlwaysParseArguments.
					Expressions.Add(node);
					if (AreEqual(FindMemberOptions, FindMemberOptions.AlwaysParseArguments))
						Visit(node.ArgumentList);
				}
			}

			public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
			{
				if (FirstNode == node)
					base.VisitConditionalAccessExpression(node);

				else if (AreEqual(FindMemberOptions, FindMemberOptions.SkipMemberAccess))
				{
					// Under SkipMemberAccess, `a?[i]` is descended while `a?.b` is recorded whole.
					if (node.WhenNotNull is ElementBindingExpressionSyntax)
						base.VisitConditionalAccessExpression(node);
					else
						Expressions.Add(node);
				}

				else
				{
					Expressions.Add(node);
					if (node.WhenNotNull is ElementBindingExpressionSyntax && AreEqual(FindMemberOptions, FindMemberOptions.AlwaysParseArguments))
						Visit(node.WhenNotNull);
				}
			}

			public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
			{
				if (FirstNode == node)
					base.VisitMemberAccessExpression(node);

				else
					Expressions.Add(node);
			}

			/// <summary>
			/// Leaf names are recorded without calling base; nothing beneath them needs visiting.
			/// </summary>
			public override void VisitIdentifierName(IdentifierNameSyntax node) => Expressions.Add(node);

			public override void VisitGenericName(GenericNameSyntax node) => Expressions.Add(node);

			public override void VisitThisExpression(ThisExpressionSyntax node) => Expressions.Add(node);

			public override void VisitBaseExpression(BaseExpressionSyntax node) => Expressions.Add(node);

			public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
			{
				if (CommonVisitInvocationOrCreationExpression(node, node.ArgumentList))
					base.VisitObjectCreationExpression(node);
			}

			/// <summary>
			/// When the Method option is set, the whole call or creation is recorded and false
			/// tells the caller to skip its children. Its arguments are walked only with
			/// AlwaysParseArguments. Without Method it returns true, so `Foo(x)` yields `Foo` and
			/// `x` separately.
			/// </summary>
			bool CommonVisitInvocationOrCreationExpression(ExpressionSyntax node, ArgumentListSyntax argumentList)
			{
				if (AreEqual(FindMemberOptions, FindMemberOptions.Method))
				{
					Expressions.Add(node);

					if (AreEqual(FindMemberOptions, FindMemberOptions.AlwaysParseArguments))
						Visit(argumentList);

					return false;
				}

				return true;
			}
		}

		[Flags]
		public enum NodeComparisonAnnotation
		{
			None = 0,
			SkipNodeInConditionalAccessComparrison = 1 << 0
		}

		[Flags]
		public enum NodesComparrisonOptions
		{
			None = 0,
			/// <summary>
			/// Combines the five compare-by-value bits into 31.
			/// </summary>
			CompareByValueAlways = CompareByExpressionValue | CompareEnumsByValue | CompareConstByValue | CompareLiteralByValue | CompareByValueRest,
			CompareByExpressionValue = 1,
			CompareEnumsByValue = 1 << 1,
			CompareConstByValue = 1 << 2,
			CompareLiteralByValue = 1 << 3,
			CompareByValueRest = 1 << 4,
			IgnoreCircularShift = 1 << 5,
			IgnoreLogicalNot = 1 << 6,
			IgnorePrefix = 1 << 7,
			IgnorePostfix = 1 << 8,
			IgnoreCast = 1 << 9,
			CompareStructPrefixOperation = 1 << 10,
			CompareStructPostfixOperation = 1 << 11,
			CompareStructCast = 1 << 12,
			CompareStructAssignment = 1 << 13,
			IgnoreMethodOwner = 1 << 14,
			IgnoreVolatile = 1 << 15,
			IgnoreArguments = 1 << 16,
			CompareStructConditionalAccessAndMemberAccess = 1 << 17,
			IgnoreOverride = 1 << 18,
			IgnoreCastAs = 1 << 19,
			/// <summary>
			/// Equals bit 20 plus bits 17 and 18, which is 1441792.
			/// CompareIdentifierForVarDeclarator shares bits 20 and 17 but lacks bit 18, so an
			/// all-bits check of IgnoreElementAccess against it fails.
			/// </summary>
			IgnoreElementAccess = (1 << 20) | CompareStructConditionalAccessAndMemberAccess | IgnoreOverride,
			CompareIdentifierForVarDeclarator = (1 << 21) | (1 << 20) | CompareStructConditionalAccessAndMemberAccess,
		}

		[Flags]
		public enum SplitStringByStyleOptions
		{
			OnlyLetters = 1,
			OnlyNumbers = 1 << 1,
			OnlySpecSymbols = 1 << 2,
 			/// <summary>
 			/// OnlyWords is 3 and AllSymbols is 7; the Append flags start at bit 7 and so never
 			/// overlap these.
 			/// </summary>
 			OnlyWords = OnlyLetters | OnlyNumbers,
 			AllSymbols = OnlyLetters | OnlyNumbers | OnlySpecSymbols,
			AppendIgnoredLetters = 1 << 7,
			AppendIgnoredNumbers = 1 << 8,
			AppendIgnoredSpecSymbols = 1 << 9
		}

		[Flags]
		public enum UsageAnalysisOptions
		{
			None = 0,
			/// <summary>
			/// Equals 3, so an all-bits check requires both the read and the write flags.
			/// </summary>
			ReadWriteValue = ReadValue | WriteValue,
			ReadValue = 1,
			WriteValue = 1 << 1,
			IsNullImmutableEquivalentTrue = 1 << 2,
			IsNullImmutableEquivalentFalse = 1 << 3,
			IncludingLastLine = 1 << 4,
			UsageVariableValueInfo = 1 << 5,
		}
	}
}
