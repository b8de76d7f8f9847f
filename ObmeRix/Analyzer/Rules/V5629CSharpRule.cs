/*
 * Scans a whole compilation unit for invisible and bidirectional-control Unicode characters, which
 * can make source text display differently from how it compiles. VisitCompilationUnit gathers all
 * trivia and all descendant nodes once. It hands them, with the shared results, to three steps
 * covering comments, preprocessor directives and string literals.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public partial class V5629CSharpRule : ISingleErrorCodeRule, IVisitCompilationUnitRule, ISASTRuleInfo
	{
		/// <summary>
		/// Maps each watched character to a bracketed readable name that can be used in messages in
		/// place of the invisible character.
		/// </summary>
		private Dictionary<char, string> _dangerousSymbols = new Dictionary<char, string>()
		{
			{'\u061C', $"[ALM]"},
			{'\u200E', $"[LRM]"},
			{'\u200F', $"[RLM]"},
			{'\u202A', $"[LRE]"},
			{'\u202B', $"[RLE]"},
			{'\u202C', $"[PDF]"},
			{'\u202D', $"[LRO]"},
			{'\u202E', $"[RLO]"},
			{'\u2066', $"[LRI]"},
			{'\u2067', $"[RLI]"},
			{'\u2068', $"[FSI]"},
			{'\u2069', $"[PDI]"},
			{'\u200B', $"[ZWSP]"}
		};


		#region Implementation of IRuleId

		public string ErrorCode => "V5629";

		#endregion

		#region Implementation of ILevelData

		public uint Level { get; private set; } = 1;

		#endregion

		#region Implementation of ICWEData
		public uint CWEId => 507;

		#endregion


		#region Implementation of IRuleInfo

		public AnalyzerType AnalyzerType => AnalyzerType.OWASP;

		#endregion

		#region Implementation of ISASTRuleInfo

		/// <summary>
		/// One OWASP identifier, built from three numbers by AnalysisResults.GetOWASPId.
		/// </summary>
		public IEnumerable<string> SASTIds { get; } = new[] { AnalysisResults.GetOWASPId(10, 2, 3) };

		#endregion

		#region Implementation of IVisitCompilationUnitRule

		public void VisitCompilationUnit(SemanticModelAdapter model, VisitInfo visitInfo, CompilationUnitSyntax node, AnalysisResults results)
		{
			// DescendantTrivia covers every nested node, so comments, whitespace and directive
			// trivia anywhere in the file are included. The same sequence feeds both trivia steps.
			var comments = node.DescendantTrivia();
			var descendantNodes = node.DescendantNodes();

			ProcessSyntaxTrivias(comments, results);
			ProcessDirectiveTrivias(comments, results);
			ProcessStringLiteralExpression(descendantNodes, results);
		}

		#endregion
	}
}
