/*
 * Reports an assignment whose right side applies a postfix ++ or -- to the variable being
 * assigned, as in x = x++. It looks only at value-type targets. The scan walks the right side's
 * nodes in order and stops at the first postfix node that names the same variable, whether or not
 * it reports.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules {
	public class V3133CSharpRule : ISingleErrorCodeRule, IVisitAssignmentExpressionRule {
		public const string errorCode = "V3133";

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => errorCode;
		public uint Level => 1;
		public uint CWEId => 682;

		public void VisitAssignmentExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			AssignmentExpressionSyntax node,
			AnalysisResults results) {
			// Holds the word "increment" or "decrement", set from the kind of the postfix node
			// being checked, and passed into both messages.
			string identifier = null;

			// DescendantNodesAndSelf includes the right side itself and nested nodes, so x = x++
			// and x = x++ + 1 are both reached.
			foreach (var dNode in node.Right.DescendantNodesAndSelf()) {
				if (!(dNode is PostfixUnaryExpressionSyntax unaryNode)) { continue; }
				if (unaryNode.Kind() == SyntaxKind.PostIncrementExpression) { identifier = "increment"; }
				else if (unaryNode.Kind() == SyntaxKind.PostDecrementExpression) { identifier = "decrement"; }
				else { continue; }

				// The semantic model decides whether the operand and the left side are the same
				// variable. In x = y++ they differ, so the loop moves on to later nodes.
				if (SyntaxNodeUtils.AreNodesTheSameVariable(model, unaryNode.Operand, node.Left)) {
					var type = model.GetTypeSymbol(node.Left);
					// A null type is treated like a reference type, so an unresolved type also
					// ends the visit silently. Later postfix nodes are not checked.
					if (type?.IsReferenceType ?? true) {
						return;
					}
					var message = String.Format(AnalyzerResources.V3133Message,
						identifier);
					// The verbose text takes both the word and the left side's normalized text.
					var verbose = String.Format(AnalyzerResources.V3133VerboseMessage,
						identifier, node.Left.GetNormalizedText());
					results.AppendError(this, node, message, verbose);
					return;
				}
			}
		}
	}
}
