/*
 * Flags Equals overrides and ==/!= operators whose bodies can throw, either by dereferencing a
 * reference-type parameter that may be null or through an explicit throw. Visiting a qualifying
 * declaration stores a RuleData in Target holding its reference-type parameters. The expression
 * visitors then share that state while the body is walked: they add aliases, drop parameters once
 * they are compared, and collect dereference and throw sites. An AfterNodeVisit handler reports
 * the collected sites and clears Target, so each declaration is judged on its own, while a
 * declaration that does not qualify sets Disable for the length of its visit.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3115CSharpRule : ISingleErrorCodeRule,
		IVisitMethodDeclarationRule, IVisitOperatorDeclarationRule,
		IVisitMemberAccessExpressionRule, IVisitThrowStatementRule, IVisitInvocationExpressionRule,
		IVisitAssignmentExpressionRule, IVisitVariableDeclaratorRule, IVisitCastExpressionRule,
		IDisableableRule
	{
		public AnalyzerType AnalyzerType => AnalyzerType.General;
		public string ErrorCode => "V3115";
		public uint Level => 2;
		public uint CWEId => 684;

		/// <summary>
		/// Per-declaration state: Objects holds tracked nodes (parameters plus variables assigned
		/// from them), NullTargets possible null dereferences and unboxings, ThrowTargets throw
		/// statements, and Description the member text inserted into both messages.
		/// </summary>
		private class RuleData
		{
			public BaseMethodDeclarationSyntax Declaration { get; set; }
			public List<SyntaxNode> Objects { get; set; }
			public List<SyntaxNode> NullTargets { get; set; } = new List<SyntaxNode>();
			public List<SyntaxNode> ThrowTargets { get; set; } = new List<SyntaxNode>();
			public string Description { get; set; } = string.Empty;
		}

		/// <summary>
		/// Non-null only while a qualifying declaration is being walked; the visitors return early
		/// or record nothing when it is null.
		/// </summary>
		private RuleData Target
		{
			get;
			set;
		}

		public bool Disable { get; set; }

		/// <summary>
		/// Emits at most two errors per declaration: one listing the line of each possible null
		/// dereference at the rule's Level, and one listing each throw at level 3. Null data or
		/// empty lists produce nothing.
		/// </summary>
		private void ShowError(RuleData data, AnalysisResults results)
		{
			if (data?.NullTargets?.Any() == true)
			{
				var msg = string.Format(AnalyzerResources.V3115Message2, data.Description);
				results.AppendError(
					this,
					lines: data.NullTargets.Select(x => x.GetLineNumber()),
					message: msg);
			}

			if (data?.ThrowTargets?.Any() == true)
			{
				var msg = string.Format(AnalyzerResources.V3115Message1, data.Description);
				results.AppendError(
					this,
					lines: data.ThrowTargets.Select(x => x.GetLineNumber()),
					message: msg,
					level: 3);
			}
		}

		/// <summary>
		/// An ordinary method is accepted only when it overrides a virtual instance Equals declared
		/// on System.Object and takes exactly one parameter; operators skip this test. Then at most
		/// the first two parameters are checked, and those of reference type become tracked. For
		/// example, operator ==(Foo a, Foo b) with Foo a class tracks a and b, while a struct Foo
		/// tracks neither, so Target goes back to null and false is returned.
		/// </summary>
		private bool CheckBaseMethodDeclaration(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			BaseMethodDeclarationSyntax node,
			AnalysisResults results)
		{
			if (node is MethodDeclarationSyntax mds)
			{
				var on = model.GetSymbol(node) as IMethodSymbol;

				if (on == null || !on.IsOverride ||
					on.Parameters.Length != 1 ||
					!on.GetOverridenMethods().Any(m => m.IsVirtual && !m.IsStatic
											  && m.ContainingType?.FullName()
												   ?.Equals(typeof(object).FullName, StringComparison.InvariantCulture) == true
												   && m.Name.Equals("Equals", StringComparison.InvariantCulture)))
				{
					return false;
				}
			}

			if (node.ParameterList == null || node.ParameterList.Parameters.Count < 1)
				return false;

			Target = new RuleData();
			Target.Declaration = node;
			Target.Objects = new List<SyntaxNode>();

			for (int i = 0; i < 2 && i < node.ParameterList.Parameters.Count; i++)
			{
				var parameter = node.ParameterList.Parameters[i];
				var exp = parameter;
				var typeSymbol = model.GetTypeSymbol(exp);
				if (typeSymbol?.IsReferenceType == true)
				{
					Target.Objects.Add(parameter);
				}
			}

			if (Target.Objects.Any() != true)
			{
				Target = null;
				return false;
			}

			return true;

		}

		/// <summary>
		/// Climbs the parent chain and returns true only when some ancestor is the Block of a try
		/// statement, so code in catch or finally clauses still counts as unprotected. The climb
		/// stops at the enclosing method declaration.
		/// </summary>
		private bool IsNodeInTryBlock(SemanticModelAdapter model, SyntaxNode node)
		{
			if (node is null || node.Parent is null || node.Parent is BaseMethodDeclarationSyntax) //out of target method body
			{
				return false;
			}

			if (node.Parent is TryStatementSyntax trySyntax && node == trySyntax.Block) //node in try block
			{
				return true;
			}

			return IsNodeInTryBlock(model, node.Parent);
		}

		/// <summary>
		/// Two expressions count as the same variable even when one of them is wrapped in a cast,
		/// an as-cast or an element access.
		/// </summary>
		private bool AreNodesSameVariable(SemanticModelAdapter model, SyntaxNode exp1, SyntaxNode exp2)
		{
			return SyntaxNodeUtils.AreNodesTheSameVariable(model, exp1, exp2, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCast | SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCastAs | SyntaxNodeUtils.NodesComparrisonOptions.IgnoreElementAccess);
		}

		/// <summary>
		/// Both handlers run after the whole declaration has been visited: the first reports and
		/// resets Target, the second turns the rule back on after Disable switched it off for a
		/// declaration that does not qualify.
		/// </summary>
		private void VisitBaseMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, BaseMethodDeclarationSyntax node, string desc, AnalysisResults results)
		{
			if (CheckBaseMethodDeclaration(model, visitInfo, node, results))
			{
				Target.Description = desc;
				visitInfo.AfterNodeVisit += (sender, e) =>
				{
					ShowError(Target, e.Results);
					Target = null;
				};
			}
			else
			{
				visitInfo.AfterNodeVisit += (sender, e) =>
				{
					Disable = false;
				};
				Disable = true;
			}
		}

		/// <summary>
		/// Tracks aliases: when the unwrapped right-hand side is a tracked object whose virtual
		/// value is null or in the default state, the target node joins Objects. With var o = obj;
		/// a later o.X is then checked as well. Assignments inside try blocks or lambdas are
		/// ignored.
		/// </summary>
		private void VisitAssignment(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode node, ExpressionSyntax exp, AnalysisResults results)
		{
			if (node == null || exp == null || Target == null ||
				IsNodeInTryBlock(model, node) ||
				node.IsInLambda())
				return;

			exp = exp.RetrieveExpression(WrappingExpressions.All);

			if (Target.Objects.FirstOrDefault(x => AreNodesSameVariable(model, exp, x)) == null)
				return;

			var virtVal = model.GetReferenceVirtualValue(visitInfo.ParentContainer, exp);
			if (virtVal?.IsNull == true || virtVal?.State == default(VirtualState))
			{
				Target.Objects.Add(node);
			}
		}

		public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
		{
			VisitBaseMethodDeclaration(model, visitInfo, node, "'" + node.Identifier.ValueText + "' method", results);
		}

		public void VisitOperatorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, OperatorDeclarationSyntax node, AnalysisResults results)
		{
			// Only the equality and inequality operators are examined; every other operator
			// declaration is left alone.
			var coll = new[] { "==", "!=" };
			if (coll.Any(x => x.Equals(node.OperatorToken.ValueText, StringComparison.InvariantCulture)))
				VisitBaseMethodDeclaration(model, visitInfo, node, "'" + node.OperatorToken.ValueText + "' operator", results);
		}

		/// <summary>
		/// On a nullable value type receiver, only accesses to these members are considered;
		/// accesses to any other member of such a receiver are skipped.
		/// </summary>
		private readonly string[] _nullableMembersAccessCanThrowNRE = new[]
		{
			"GetType", "Value",
		};

		/// <summary>
		/// Records a.b dereferences whose receiver is a tracked object once parentheses and casts
		/// are unwrapped, for example ((Foo)obj).X inside Equals(object obj).
		/// </summary>
		public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
		{
			var isNullable = model.GetTypeSymbol(node.Expression).IsNullable();

			if (node.Kind() != Microsoft.CodeAnalysis.CSharp.SyntaxKind.SimpleMemberAccessExpression
				|| Target is null
				|| IsNodeInTryBlock(model, node)
				|| node.IsInLambda()
				|| (isNullable && !_nullableMembersAccessCanThrowNRE.Contains(node.Name.Identifier.Text)))
			{
				return;
			}

			var exp = node.Expression.RetrieveExpression(WrappingExpressions.All);
			if (Target.Objects.FirstOrDefault(x => AreNodesSameVariable(model, exp, x)) == null)
				return;

			// Extension method calls are skipped because the receiver is passed as an argument
			// rather than dereferenced.
			if ((model.GetSymbol(node) as IMethodSymbol)?.IsExtensionMethod == true)
				return;

			// For non-nullable receivers, the access is skipped when some other visible variable
			// contains the receiver among its descendant nodes.
			if (!isNullable && visitInfo.VisibleVariables.Any(x =>
				!AreNodesSameVariable(model, x, exp) &&
				x.DescendantNodesAndSelf().Any(y => AreNodesSameVariable(model, y, exp))))
			{
				return;
			}

			// Reports when the flow value is null, is in the default state, or is set but possibly
			// null with an as-cast origin annotation.
			var virtVal = model.GetReferenceVirtualValue(visitInfo.ParentContainer, exp);
			if (virtVal?.IsNull == true || virtVal?.State == default(VirtualState)
				|| (virtVal?.State == VirtualState.Set && virtVal.isNullOrPotentialNull && virtVal.ContainsAnnotation(OriginType.AsCast)))
			{
				Target.NullTargets.Add(exp);
			}
		}

		/// <summary>
		/// Any throw outside a try block is recorded, except one whose first enclosing block is the
		/// declaration's body holding that single child, and one inside a switch section with a
		/// default label.
		/// </summary>
		public void VisitThrowStatement(SemanticModelAdapter model, VisitInfo visitInfo, ThrowStatementSyntax node, AnalysisResults results)
		{
			if (Target == null || IsNodeInTryBlock(model, node))
				return;

			var pft = node.ParentFirstBlock();

			if (pft.Parent == Target.Declaration && pft.ChildNodes().Count() == 1)
				return;

			var sws = node.Ancestors().OfType<SwitchSectionSyntax>().FirstOrDefault();
			if (sws != null)
			{
				if (sws.Labels.Any(x => x.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.DefaultSwitchLabel))
					return;
			}

			Target.ThrowTargets.Add(node);
		}

		/// <summary>
		/// Removes tracked objects once the body compares them. A static Equals or ReferenceEquals
		/// call with a null literal argument clears every tracked object, because the predicate
		/// ignores obj; ReferenceEquals(obj, null) therefore empties Objects.
		/// </summary>
		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
		{
			if (Target == null)
				return;

			if ((model.GetSymbol(node) as IMethodSymbol) is IMethodSymbol symbol)
			{
				Func<IMethodSymbol, bool> equalsKnowns = a =>
				{
					var equals = a.Name.Equals("Equals", StringComparison.InvariantCulture);
					var rf = a.Name.Equals("ReferenceEquals", StringComparison.InvariantCulture);

					return equals || rf;
				};

				Target.Objects.RemoveAll(obj =>
				{
					if (symbol.IsStatic && equalsKnowns(symbol))
					{
						return node.ArgumentList.Arguments.Any(x => x.Expression.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.NullLiteralExpression);
					}

					return false;
				});

				// Matches a virtual instance Equals or ReferenceEquals whose containing type is
				// System.Object.
				Func<IMethodSymbol, bool> isObjectEquals = m => m.IsVirtual && !m.IsStatic
											  && m.ContainingType?.FullName()
												   ?.Equals(typeof(object).FullName, StringComparison.InvariantCulture) == true
												   && equalsKnowns(m);

				// A one-parameter call that is or overrides object.Equals drops each tracked
				// object whose symbol matches an argument after casts and parentheses are
				// stripped, so base.Equals(obj) stops obj from being reported.
				if (symbol.Parameters.Length == 1 &&
					(symbol.GetOverridenMethods().Any(isObjectEquals) || isObjectEquals(symbol)))
				{
					if (node.ArgumentList == null)
						return;

					Target.Objects.RemoveAll(obj =>
					{
						var argList = node.ArgumentList;
						if (argList == null)
							return false;

						return argList.Arguments.Any(x =>
						{
							var exp = x.Expression.RetrieveExpression(Core.Utils.WrappingExpressions.Cast | Core.Utils.WrappingExpressions.CastAs | Core.Utils.WrappingExpressions.Parenthesize);
							var expSymbol = model.GetSymbol(exp);
							return expSymbol != null && expSymbol.EqualsSymbol(model.GetSymbol(obj));
						});
					});
				}
			}
		}

		/// <summary>
		/// Forwards the left side as the target and the right side as the value.
		/// </summary>
		public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
		{
			VisitAssignment(model, visitInfo, node.Left, node.Right, results);
		}

		public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax node, AnalysisResults results)
		{
			// A declarator without an initializer passes a null value, which VisitAssignment
			// ignores.
			VisitAssignment(model, visitInfo, node, node?.Initializer?.Value, results);
		}

		/// <summary>
		/// Flags unboxing casts from a non-value type to a value type, such as (int)obj, when the
		/// source is null or in the default state and no enclosing container is a try. The source
		/// is not matched against tracked objects, and nothing is recorded while Target is null.
		/// </summary>
		public void VisitCastExpression(SemanticModelAdapter model, VisitInfo visitInfo, CastExpressionSyntax node, AnalysisResults results)
		{
			if (model.GetTypeSymbol(node)?.IsValueType != true)
				return;

			if (model.GetTypeSymbol(node.Expression)?.IsValueType == true)
				return;

			if (visitInfo.ParentContainer.Any(x => x is TryVisitInfo))
				return;

			var expSymbol = model.GetReferenceVirtualValue(visitInfo.ParentContainer, node.Expression);
			if (expSymbol?.IsNull == true || expSymbol?.State == default(VirtualState))
			{
				Target?.NullTargets.Add(node);
			}
		}
	}
}
