/*
 * Reports a class or struct that carries the Serializable attribute when some serialized field or
 * property has a type that SerializationUtils does not judge serializable. Types that implement
 * ISerializable or IXmlSerializable are skipped. The error lines hold the type name followed by
 * the lines of the offending members. Offending members without a declaration node add no line.
 */
namespace BelraVex.ObmeRix.Analyzer.Rules
{
	using Core;
	using Core.Walkers;
	using Core.Utils;

	using System.Linq;
	using System.Collections.Generic;

	using Base;

	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp.Syntax;

	public sealed class V3097CSharpRule : SerializationCSharpBaseRule, IVisitClassDeclarationRule, IVisitStructDeclarationRule
	{
		private const uint RuleLevel = 3;
		/// <summary>
		/// Caps the reported lines, counting the type-name line: with 7 offending members the list
		/// holds 8 lines, and Take(5) keeps the type line plus the first four members.
		/// </summary>
		private const int MaxErrorLinesCount = 5;

		#region Override members

		public override string ErrorCode => "V3097";

		public override uint CWEId => 0;

		#endregion Override members

		public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
				ClassDeclarationSyntax node, AnalysisResults results)
			=> ApplySerializationRule(model, node, results);

		public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
				StructDeclarationSyntax node, AnalysisResults results)
			=> ApplySerializationRule(model, node, results);

		private void ApplySerializationRule(SemanticModelAdapter model, TypeDeclarationSyntax node,
				AnalysisResults results)
		{
			if (!SerializationUtils.IsTypeDeclImplementAttribute(model, node,
					SerializationUtils.SerializableAttributeName))
			{
				return;
			}

			if (!TryGetBaseInfo(model, node, RuleLevel))
				return;

			// The type-name line is always first, which is why ApplyRuleV3097 tests for more than
			// one entry.
			var errorLines = new List<int> { node.Identifier.GetLineNumber() };

			if (ApplyRuleV3097(model, node, errorLines))
			{
				results.AppendError(this, errorLines.Take(MaxErrorLinesCount),
					AnalyzerResources.V3097Message,
					string.Format(AnalyzerResources.V3097VerboseMessage, node.Identifier.ValueText));
			}
		}

		private bool ApplyRuleV3097(SemanticModelAdapter model, TypeDeclarationSyntax node,
				List<int> errMembersLines)
		{
			// The true argument is passed to both interface checks, and either match ends the rule
			// with no report.
			if (SerializationUtils.IsImplementInterface(typeSmb, SerializationMembersUtils.ISerializableName, true)
					|| SerializationUtils.IsImplementInterface(typeSmb, SerializationUtils.IXmlSerializableName, true))
			{
				return false;
			}

			var serializableMembers = SerializationMembersUtils.GetSerializedMembers(typeMembers);

			foreach (var member in serializableMembers)
			{
				// Any member that is not a field is cast as a property, so only fields and
				// properties are expected here.
				var memberType = member.Kind == SymbolKind.Field
					? (member as IFieldSymbol).Type
					: (member as IPropertySymbol).Type;

				// Only an explicit false from IsSerializableType counts as not serializable.
				var isNotSerializable = SerializationUtils.IsSerializableType(memberType) == false;

				if (isNotSerializable)
				{
					var memberNode = SerializationUtils.GetNodeDeclaration(member);

					int? memberLine = memberNode?.GetLineNumber();

					if (memberLine != null)
						errMembersLines.Add(memberLine.Value);
				}
			}

			// True only if at least one member line was added after the type-name line.
			return errMembersLines.Count > 1;
		}
	}
}
