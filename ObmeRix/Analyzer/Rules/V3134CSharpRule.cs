/*
 * Checks shift operations. Both the binary forms << and >> and the compound forms <<= and >>= go
 * to one shared ApplyRule. Each visitor filters by syntax kind and passes the shifted operand, the
 * shift count and the resolved operator method to that check. Because of this, x << n and x <<= n
 * are judged the same way.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules {
	public partial class V3134CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule, IVisitAssignmentExpressionRule {
		public const string errorCode = "V3134";

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => errorCode;
		public uint Level => 2;
		public uint CWEId => 128;

		public void VisitBinaryExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			BinaryExpressionSyntax node,
			AnalysisResults results) {
			// Any other binary operator returns before the semantic lookup, so ApplyRule only ever
			// sees shifts from this path.
			if (!node.IsKind(SyntaxKind.LeftShiftExpression) && !node.IsKind(SyntaxKind.RightShiftExpression)) { return; }
			// The as cast gives null when the resolved symbol is not an IMethodSymbol, and
			// ApplyRule receives that null as is.
			ApplyRule(model, visitInfo, node.Left, node.Right, model.GetSymbol(node) as IMethodSymbol, results);
		}

		public void VisitAssignmentExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			AssignmentExpressionSyntax node,
			AnalysisResults results) {
			// For <<= and >>=, Left is both the shifted value and the target, and Right is the
			// count. That matches the argument order used for the binary form.
			if (!node.IsKind(SyntaxKind.LeftShiftAssignmentExpression) &&
				!node.IsKind(SyntaxKind.RightShiftAssignmentExpression)) { return; }
			ApplyRule(model, visitInfo, node.Left, node.Right, model.GetSymbol(node) as IMethodSymbol, results);
		}
	}
}
