/*
 * Reports a class or struct declaration that ISerializable reaches, possibly through base types,
 * whose constructors pass the public-constructor check, that is not abstract, whose own
 * declaration implements ISerializable, and whose symbol lacks the Serializable attribute. Both
 * visitor entry points send the node to ApplySerializationRule. That method calls TryGetBaseInfo
 * before ApplyRuleV3096, which then reads the base members typeMembers and typeSmb.
 */
namespace BelraVex.ObmeRix.Analyzer.Rules
{
	using Core;
	using Core.Walkers;
	using Core.Utils;


	using Base;

	using Microsoft.CodeAnalysis.CSharp.Syntax;

	public sealed class V3096CSharpRule : SerializationCSharpBaseRule, IVisitClassDeclarationRule, IVisitStructDeclarationRule, IConfigurableRule
	{
		#region Override members

		public override string ErrorCode => "V3096";

		public override uint CWEId => 0;

		#endregion Override members

		public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
				StructDeclarationSyntax node, AnalysisResults results)
			=> ApplySerializationRule(model, node, results);

		public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
				ClassDeclarationSyntax node, AnalysisResults results)
			=> ApplySerializationRule(model, node, results);

		private void ApplySerializationRule(SemanticModelAdapter model, TypeDeclarationSyntax node,
				AnalysisResults results)
		{
			// Level 1 is passed to TryGetBaseInfo; if that call fails, nothing is reported.
			const uint level = 1;

			if (!TryGetBaseInfo(model, node, level))
				return;

			if (ApplyRuleV3096(model, node))
			{
				// The warning points only at the line of the type's identifier, and the verbose
				// text names the type.
				results.AppendError(this, new [] { node.Identifier.GetLineNumber() },
					AnalyzerResources.V3096Message,
					string.Format(AnalyzerResources.V3096VerboseMessage, node.Identifier.ValueText));
			}
		}

		private bool ApplyRuleV3096(SemanticModelAdapter model, TypeDeclarationSyntax node)
		{
			if (!ImplementISerializable(IncludeBaseTypes))
				return false;

			if (!SerializationMembersUtils.AreImplementedPublicConstructors(
					model, SerializationMembersUtils.GetCtors(typeMembers)))
			{
				return false;
			}

			if (typeSmb.IsAbstract)
				return false;

			// Reached only after the three earlier checks pass.
			return IsTypeDeclImplementISerializable(model, node) &&
				   !SerializationUtils.IsMarkedAttribute(typeSmb, SerializationUtils.SerializableAttributeName);
		}
	}
}
