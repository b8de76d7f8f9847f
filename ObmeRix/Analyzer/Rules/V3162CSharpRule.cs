/*
 * Reports a local collection that is returned while its tracked element count is exactly zero.
 * VisitReturnStatement runs ApplyRule3162, which records every returned IEnumerable expression in
 * _allReturnExpressions. Candidates that pass the local, exception, emptiness and usage checks
 * also go into _warningNodes. Each method or property declaration attaches AfterBlockVisit to
 * visitInfo.AfterNodeVisit. That handler turns candidates into errors and then clears both lists,
 * so data gathered in one declaration does not carry over into the next.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3162CSharpRule : ISingleErrorCodeRule, IVisitReturnStatementRule, IVisitMethodDeclarationRule, IVisitPropertyDeclarationRule
	{
		public string ErrorCode => "V3162";
		public uint Level => 2;
		public uint CWEId => 0;
		public AnalyzerType AnalyzerType => AnalyzerType.General;

		/// <summary>
		/// Candidates found by ApplyRule3162, kept until AfterBlockVisit decides whether to report
		/// them.
		/// </summary>
		private readonly List<ExpressionSyntax> _warningNodes = new List<ExpressionSyntax>();
		/// <summary>
		/// Every returned enumerable expression, used to tell whether the same variable is returned
		/// more than once.
		/// </summary>
		private readonly List<SyntaxNode> _allReturnExpressions = new List<SyntaxNode>();

		public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
		}

		public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
		{
			visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
		}

		public void VisitReturnStatement(SemanticModelAdapter model, VisitInfo visitInfo, ReturnStatementSyntax node, AnalysisResults results) =>
			ApplyRule3162(model, visitInfo, node);

		private void ApplyRule3162(SemanticModelAdapter model, VisitInfo visitInfo, ReturnStatementSyntax node)
		{
			var expression = node.Expression;
			if (expression is null || !ImplementsInterestingInterface(model, expression))
				return;

			_allReturnExpressions.Add(expression);

			var expressionSymbol = model.GetSymbol(expression);
			var declaration = expressionSymbol?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
			// Only locals with a declaring syntax continue, and only those not excluded by
			// CheckDiagnosticOnExceptions.
			if (declaration is null || !expression.IsLocal(model) || CheckDiagnosticOnExceptions(model, expression, expressionSymbol, declaration))
				return;

			// A candidate is added only when the count range is exactly zero and both usage
			// analyses return true.
			if (CollectionIsEmpty(model, visitInfo, expression) &&
				!NodeWasUsedBetweenDeclarationAndSelf(model, expression, declaration) &&
				!NodeWasUsedAfterSelf(model, expression, declaration))
			{
				_warningNodes.Add(expression);
			}
		}

		private void AfterBlockVisit(SemanticModelAdapter model, AnalysisResults results)
		{
			if (_warningNodes.Count <= 0)
			{
				ClearData();
				return;
			}

			foreach (var warningNode in _warningNodes)
			{
				var area = GetAreaInWhichIsLocated(warningNode);
				// The candidate counts only when at most one recorded return refers to the same
				// variable. A variable returned from two return statements is never reported.
				if (_allReturnExpressions.Where(node => SyntaxNodeUtils.AreNodesTheSameVariable(model, node, warningNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)).Count() <= 1)
				{
					if (warningNode.UpToKind(SyntaxKind.Block) is BlockSyntax block)
					{
						var syntax = model.GetSymbol(warningNode)?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
						var firstStatement = syntax.UpTo<StatementSyntax>();
						var secondStatement = warningNode.UpTo<StatementSyntax>();

						if (!(firstStatement is null))
						{
							var indexOfFirst = block.Statements.IndexOf(firstStatement);
							var indexOfSecond = block.Statements.IndexOf(secondStatement);

							// A declaration statement or return statement that is not a direct
							// statement of the return's nearest block is reported straight away.
							if (indexOfFirst == -1 || indexOfSecond == -1)
							{
								AppendError(results, warningNode);
							}
							else if (indexOfFirst != indexOfSecond - 1 && indexOfFirst != indexOfSecond)
							{
								AppendError(results, warningNode);
							}
						}
					}
				}
			}

			ClearData();
		}

		private bool CheckDiagnosticOnExceptions(SemanticModelAdapter model, ExpressionSyntax expression, ISymbol expressionSymbol, SyntaxNode declaration)
		{
			// Skips `this`, a variable captured by a lambda or local function, and any case where
			// data-flow analysis returns null.
			if (expression.IsKind(SyntaxKind.ThisExpression) || model.AnalyzeDataFlow(expression)?.Captured.Contains(expressionSymbol, SymbolEqualityComparer.Default) != false)
				return true;

			var expressionTypeSymbol = model.GetTypeSymbol(expression);
			// A non-string local is also skipped when it has no initializer or when its
			// initializer is anything other than an object creation or the null literal. Strings
			// bypass this test.
			if (expressionTypeSymbol?.SpecialType != SpecialType.System_String
				&& declaration is VariableDeclaratorSyntax vd
				&& !(vd.Initializer?.Value is ObjectCreationExpressionSyntax)
				&& !(vd.Initializer?.Value is LiteralExpressionSyntax vl && vl.Token.IsKind(SyntaxKind.NullKeyword)))
			{
				return true;
			}

			return false;
		}

		private static bool ImplementsInterestingInterface(SemanticModelAdapter model, ExpressionSyntax node)
		{
			var rootPropertyType = model.GetTypeSymbol(node);
			if (rootPropertyType is null)
				return false;

			// String also implements IEnumerable, so returned strings pass this filter.
			return rootPropertyType.AllInterfaces.Any(e => e.SpecialType == SpecialType.System_Collections_IEnumerable);
		}

		private bool CollectionIsEmpty(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node)
		{
			var referenceRange = VirtualValuesUtils
				.GetReferenceVirtualValue(model, visitInfo.ParentContainer, node)
				.Count
				.GetRanges();

			// Only a single range of 0..0 counts as empty. For example, a fresh `new List<int>()`
			// that is never filled passes, while a count range of 0..5 does not.
			return referenceRange.Count == 1
				&& referenceRange[0].Low == 0
				&& referenceRange[0].High == 0;
		}

		private static bool NodeWasUsedBetweenDeclarationAndSelf(SemanticModelAdapter model, SyntaxNode node, SyntaxNode nodeDeclaration)
		{
			// The result is the negation of "analysis returned true", so it is also true when the
			// analysis returns null or false.
			return SyntaxNodeUtils.AnalyzeUsageBetween(model, nodeDeclaration, node, SyntaxNodeUtils.UsageAnalysisOptions.ReadWriteValue) != true;
		}

		private static bool NodeWasUsedAfterSelf(SemanticModelAdapter model, SyntaxNode node, SyntaxNode nodeDeclaration)
		{
			var block = nodeDeclaration.UpTo<BlockSyntax>();
			// Without an enclosing block the method returns true, and the caller's negation then
			// blocks the warning.
			if (block is null)
				return true;

			return SyntaxNodeUtils.AnalyzeUsageInBlockAfterValue(model, node, block, SyntaxNodeUtils.UsageAnalysisOptions.ReadWriteValue) != true;
		}

		private static SyntaxNode GetAreaInWhichIsLocated(SyntaxNode node)
		{
			return node.UpToKind(
				SyntaxKind.MethodDeclaration,
				SyntaxKind.PropertyDeclaration,
				SyntaxKind.ConstructorDeclaration,
				SyntaxKind.AnonymousMethodExpression,
				SyntaxKind.LocalFunctionStatement,
				SyntaxKind.SimpleLambdaExpression,
				SyntaxKind.ParenthesizedLambdaExpression,
				SyntaxKind.StructDeclaration,
				SyntaxKind.ClassDeclaration);
		}

		private void AppendError(AnalysisResults results, SyntaxNode node)
		{
			var message = string.Format(AnalyzerResources.V3162Message);
			var messageEx = string.Format(AnalyzerResources.V3162MessageVerbose, node.GetNormalizedText());

			results.AppendError(this, node, message, messageEx);
		}

		private void ClearData()
		{
			_warningNodes.Clear();
			_allReturnExpressions.Clear();
		}
	}
}
