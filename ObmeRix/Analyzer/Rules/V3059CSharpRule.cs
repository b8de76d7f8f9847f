/*
 * Reports enums that look like bit flags but lack FlagsAttribute, either at the enum declaration
 * or where an enum value is used with a bitwise operator or compound bitwise assignment. The visit
 * methods forward only enum-typed nodes, and ApplyRuleV3059 reads the enum's field constants to
 * decide whether to report.
 */
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;
using System.Collections.Generic;
using System;
using Microsoft.CodeAnalysis.CSharp;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3059CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule, IVisitEnumDeclarationRule, IVisitAssignmentExpressionRule
	{
		public const string errorCode = "V3059";

		private const uint defaultLevel = 3;

		/// <summary>
		/// Holds "System.FlagsAttribute", which is compared with the full names of the enum's
		/// attributes.
		/// </summary>
		private static readonly string FlagsAttributeName = typeof(FlagsAttribute).FullName;

		private static readonly SyntaxKind[] BitwiseOperators = new[]
		{
			SyntaxKind.BitwiseAndExpression,
			SyntaxKind.BitwiseOrExpression,
			SyntaxKind.ExclusiveOrExpression,
			SyntaxKind.AndAssignmentExpression,
			SyntaxKind.OrAssignmentExpression,
			SyntaxKind.ExclusiveOrAssignmentExpression
		};

		private uint level = defaultLevel;

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => errorCode;

		public uint Level => level;

		public uint CWEId => 0;

		public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			BinaryExpressionSyntax node, AnalysisResults results)
		{
			if (model.GetTypeSymbol(node)?.TypeKind == Microsoft.CodeAnalysis.TypeKind.Enum)
			{
				ApplyRuleV3059(model, node, results);
			}
		}

		public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			AssignmentExpressionSyntax node, AnalysisResults results)
		{
			if (model.GetTypeSymbol(node)?.TypeKind == Microsoft.CodeAnalysis.TypeKind.Enum)
			{
				ApplyRuleV3059(model, node, results);
			}
		}

		public void VisitEnumDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
			EnumDeclarationSyntax node, AnalysisResults results)
		{
			ApplyRuleV3059(model, node, results);
		}

		private void ApplyRuleV3059(SemanticModelAdapter model, Microsoft.CodeAnalysis.SyntaxNode node, AnalysisResults results)
		{
			// Binary and assignment visits also arrive here for arithmetic or plain assignment, so
			// only the listed bitwise kinds and declarations go on.
			bool isBitwiseOp = BitwiseOperators.Any(p => node.IsKind(p));
			bool isEnumDecl = node.IsKind(SyntaxKind.EnumDeclaration);

			if (!isBitwiseOp && !isEnumDecl)
			{
				return;
			}

			var nodeTypeSmb = model.GetTypeSymbol(node);
			if (nodeTypeSmb == null)
			{
				return;
			}

			if (GetAttributesNames(nodeTypeSmb).Any(p => string.Equals(p, FlagsAttributeName)))
			{
				return;
			}

			var members = nodeTypeSmb.GetMembers().OfType<Microsoft.CodeAnalysis.IFieldSymbol>().ToList();
			// A member without a constant, or one whose value does not parse as a long, yields
			// null and stops the check.
			var membersConstValues = GetEnumMembersConstValues(members);
			if(membersConstValues == null)
			{
				return;
			}

			if (membersConstValues.Count < 2)
			{
				return;
			}

			// Small enums with at most three distinct values, all below 4, such as 0, 1, 2 or 1,
			// 2, 3, are not reported.
			if (membersConstValues.Distinct().Count() <= 3)
			{
				if(membersConstValues.TrueForAll(p => p < 4))
				{
					return;
				}
			}

			// A bitwise use is reported by itself; a declaration only when every value is zero or
			// a power of two, so {0, 1, 2, 4, 8} is reported and {1, 2, 4, 5} is not.
			if (isBitwiseOp || membersConstValues.TrueForAll(p => IsTwoDegree(p)))
			{
				string message, verboseMessage;
				int line;

				if (isEnumDecl)
				{
					message = AnalyzerResources.V3059EnDeclMessage;
					verboseMessage = string.Format(AnalyzerResources.V3059EnDeclVerboseMessage, nodeTypeSmb.Name);
					line = (node as EnumDeclarationSyntax).Identifier.GetLineNumber();
				}
				else
				{
					message = AnalyzerResources.V3059BitwiseOpMessage;
					verboseMessage = string.Format(AnalyzerResources.V3059BitwiseOpVerboseMessage, nodeTypeSmb.Name);
					line = node.GetLineNumber();
				}
				results.AppendError(this, new List<int> { line }, message, verboseMessage);
			}
		}

		private bool IsTwoDegree(long val)
		{
			// Clearing the lowest set bit leaves zero only for zero or a single bit: 8 & 7 = 0,
			// but 6 & 5 = 4.
			return (val & (val - 1)) == 0;
		}

		private List<string> GetAttributesNames(Microsoft.CodeAnalysis.ITypeSymbol nodeTypeSmb)
		{
			return nodeTypeSmb.GetAttributes().Select(p => p.AttributeClass.FullName()).ToList();
		}

		private List<long> GetEnumMembersConstValues(List<Microsoft.CodeAnalysis.IFieldSymbol> members)
		{
			if (!members.TrueForAll(p => p.HasConstantValue))
			{
				return null; 
			}

			long constVal;
			var membersConstValues = new List<long>(members.Count);

			foreach (var m in members)
			{
				// Parsing the constant's text as long rejects ulong values above long.MaxValue,
				// and the whole enum is then skipped.
				if (!long.TryParse(m.ConstantValue.ToString(), out constVal))
				{
					return null;
				}

				membersConstValues.Add(constVal);
			}

			return membersConstValues;
		}
	}
}
