/*
 * Reports an expression that is dereferenced as a foreach source, a member-access target or an
 * indexed target when its tracked reference value is in the NullCondition state and its value
 * traces back to a conditional access. The three visitor methods pass the dereferenced expression
 * to one shared check. That check then calls a recursive helper, which follows assignments and
 * local initializers backwards inside the enclosing declaration.
 */
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// The V3105 diagnostic rule for C#.
	/// </summary>
	public class V3105CSharpRule : ISingleErrorCodeRule, IVisitForEachStatementRule, IVisitMemberAccessExpressionRule, IVisitElementAccessExpressionRule
	{
		public const string errorCode = "V3105";

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => errorCode;

		public uint Level => 1;

		public uint CWEId => 690;

		public void VisitForEachStatement(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
		{
			ApplyRuleV3105(model, visitInfo, node.Expression, results);
		}

		public void VisitMemberAccessExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
		{
			// Accesses that this helper classifies as Nullable members or extension methods are
			// never reported.
			if (TypeUtils.IsNullableMemberOrExtensionMethod(model, node))
			{
				return;
			}

			ApplyRuleV3105(model, visitInfo, node.Expression, results);
		}

		public void VisitElementAccessExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, ElementAccessExpressionSyntax node, AnalysisResults results)
		{
			ApplyRuleV3105(model, visitInfo, node.Expression, results);
		}

		private void ApplyRuleV3105(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, ExpressionSyntax expression, AnalysisResults results)
		{
			var virtualEntity = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression, true);
			if (virtualEntity.State == VirtualState.NullCondition)
			{
				// The assignment search is scoped to this enclosing declaration, so nothing is
				// reported when none is found.
				var upDeclaration = SyntaxNodeUtils.UpToDeclaration(expression);
				if (upDeclaration != null && IsAssignedWithConditionalAccess(model, upDeclaration, expression))
				{
					results.AppendError(this, expression, string.Format(AnalyzerResources.V3105Message, expression.GetNormalizedText()), "", null, null, "");
				}
			}
		}

		private bool IsAssignedWithConditionalAccess(SemanticModelAdapter model, SyntaxNode declaration, ExpressionSyntax expression)
		{
			if (expression == null)
			{
				return false;
			}

			var results = declaration.DescendantNodes()
				.OfType<AssignmentExpressionSyntax>()
				.Where(assignment => assignment.GetLineNumber() <= expression.GetLineNumber()
					&& SyntaxNodeUtils.AreNodesTheSameVariable(model, expression, assignment.Left, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
				.OrderByDescending(assignment => assignment.GetLineNumber())
				.ToList();

			if (results.Any())
			{
				var assignment = results.First();
				if (assignment.Right.DescendantNodesAndSelf().OfType<ConditionalAccessExpressionSyntax>().Any())
				{
					return true;
				}
				else
				{
					// A plain copy is followed back. For example, with `d = a;` and `var a =
					// b?.C;`, the recursion on `a` reaches the initializer and returns true.
					return IsAssignedWithConditionalAccess(model, declaration, assignment.Right);
				}
			}

			// With no qualifying assignment, a local falls back to its declarator initializer, and
			// the first declaration with an initializer decides.
			var symbol = model.GetSymbol(expression);
			if (symbol != null && symbol.Kind == SymbolKind.Local)
			{
				foreach (var declaringRef in symbol.DeclaringSyntaxReferences)
				{
					var vdNode = declaringRef.GetSyntax() as VariableDeclaratorSyntax;
					var rightPart = vdNode?.Initializer?.Value;
					if (rightPart != null)
					{
						if (rightPart.DescendantNodesAndSelf().OfType<ConditionalAccessExpressionSyntax>().Any())
						{
							return true;
						}
						else
						{
							return IsAssignedWithConditionalAccess(model, declaration, rightPart);
						}
					}
				}
			}
			// Fields, parameters and locals without an initializer end here with false.
			return false;
		}
	}
}
