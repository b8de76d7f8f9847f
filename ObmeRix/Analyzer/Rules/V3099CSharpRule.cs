#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using BelraVex.ObmeRix.Analyzer.Rules.Base;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

#endregion

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// Reports serialized members that GetObjectData leaves out.
	/// </summary>
	public sealed class V3099CSharpRule : SerializationCSharpBaseRule, IVisitMethodDeclarationRule
	{
		private const uint RuleLevel = 2;
		private const int MaxErrorMemberCount = 5;
		private const int MaxMessageLength = 200;

		#region Override members

		public override string					ErrorCode				=> "V3099";
		public override uint					CWEId					=> 684;

		#endregion

		public void VisitMethodDeclaration(SemanticModelAdapter	model, VisitInfo visitInfo,
				MethodDeclarationSyntax node,
				AnalysisResults results)
			=> ApplySerializationRule(model, node, results);

		private void ApplySerializationRule(SemanticModelAdapter model, MethodDeclarationSyntax node,
				AnalysisResults results)
		{
			// Methods outside a class or struct, such as interface members, are skipped.
			var typeDecl = node.UpToKind(SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration) as TypeDeclarationSyntax;

			if (typeDecl == null)
				return;

			if (!TryGetBaseInfo(model, typeDecl, RuleLevel))
				return;

			if (ApplyRuleV3099(model, node, out var errorNodes))
			{
				// Members inherited from base types lower the certainty of the warning
				if (errorNodes.Any(errNode => !typeMembers.Contains(model.GetSymbol(errNode))))
					SyntaxNodeUtils.IncreaseWarningLevel(ref level);

				var msg = CreateMessages(node, typeDecl, errorNodes, out var errorLines);
				results.AppendError(this, errorLines, msg);
			}
		}

		private bool ApplyRuleV3099(SemanticModelAdapter model, MethodDeclarationSyntax node,
				out IEnumerable<SyntaxNode> errorNodes)
		{
			errorNodes = null;

			// Abstract, extern and interface methods have no body to inspect.
			if (node.Body == null)
				return false;

			if (!GetObjectDataUtils.IsGetObjectDataMethod(model, node))
				return false;

			// A GetObjectData that only throws serializes nothing on purpose and is not reported.
			if (GetObjectDataUtils.IsOnlyThrowStatementAtBody(node))
				return false;

			if (!ImplementISerializable(viewAllHierarcy: true))
				return false;

			errorNodes = GetDeclsNonSerializedAtGetObjectData(model, node);
			return errorNodes.Any();
		}

		private IEnumerable<SyntaxNode> GetDeclsNonSerializedAtGetObjectData(SemanticModelAdapter model, MethodDeclarationSyntax node)
		{
			// Don't check extern members
			var serializableMembers = GetObjectDataUtils.GetAllMembers(model, typeMembers, typeSmb)
							.Where(smb => !smb.IsExtern);

			// Get all declarations used in the body of GetObjectData
			var declsUsedAtGetObjectData = GetObjectDataUtils.GetDecsUsedAtGetObjectData(
				model, node, serializableMembers);

			// Declarations of serialized members that are not used in GetObjectData
			var serializableNotUsedMemberDecl =
				SerializationMembersUtils.GetSerializedMembers(serializableMembers)
					.Select(SerializationUtils.GetNodeDeclaration)
					.Except(declsUsedAtGetObjectData);

			var uninitializedSerializableNotUsedMemberDecl = serializableNotUsedMemberDecl.Where(memDecl =>
			{
				// Look only at members without an initializer
				var memberWithInitializer = HasInitializer(memDecl);

				// HasInitializer is null for declarations other than fields and properties, so
				// those are dropped, as are members whose type is not known to be serializable.
				return memberWithInitializer == false &&
						SerializationUtils.IsSerializableType(model.GetTypeSymbol(memDecl)) == true;
			});

			// Fields associated with the properties and methods used in GetObjectData
			var fieldDecl = declsUsedAtGetObjectData
				.Where((decl) => decl.IsKind(SyntaxKind.PropertyDeclaration) || decl.IsKind(SyntaxKind.MethodDeclaration))
				.SelectMany((decl) => GetObjectDataUtils.GetAssociatedFields(model, decl));

			// A field is treated as written when GetObjectData reaches it through a property or
			// method, even if the field is not named directly.
			return uninitializedSerializableNotUsedMemberDecl.Except<SyntaxNode>(fieldDecl);
		}

		/// <summary>
		/// Null when the node is neither a field declarator nor a property.
		/// </summary>
		private static bool? HasInitializer(SyntaxNode node)
		{
			bool? result = null;

			if (node.IsKind(SyntaxKind.VariableDeclarator))
				result = (node as VariableDeclaratorSyntax).Initializer != null;
			else if (node.IsKind(SyntaxKind.PropertyDeclaration))
				result = (node as PropertyDeclarationSyntax).Initializer != null;

			return result;
		}

		private string CreateMessages(MethodDeclarationSyntax node, TypeDeclarationSyntax typeDecl,
									IEnumerable<SyntaxNode> errorNodes, out List<int> errorLines)
		{
			// The first error line is the method name
			errorLines = new List<int> { node.Identifier.GetLineNumber() };

			// Lazy; errorNodes is enumerated again below, so the same first five are used each
			// time.
			errorNodes = errorNodes.Take(MaxErrorMemberCount);

			var beginMsg = string.Format(AnalyzerResources.V3099Message, typeDecl.Identifier.ValueText);

			// msg will look like "Message about error: MemberName, MemberName, ..., MemberName."
			var msg = new StringBuilder(beginMsg + ": ");

			var errorNodesMembersNames = errorNodes.Select(GetMemberName).ToArray();

			// Counts the names that fit; a byte is enough since at most five names are taken.
			byte TakeNodesSize = 0;

			for (var memberIndex = 0; memberIndex < errorNodesMembersNames.Length; ++memberIndex)
			{
				// Stop adding member names once the message would exceed MaxMessageLength
				if (msg.Length + errorNodesMembersNames[memberIndex].Length > MaxMessageLength)
					break;

				// Only the last of all names gets a period; a cut list ends with a comma, removed
				// below.
				var seperatorInMessage = memberIndex == errorNodesMembersNames.Length - 1 ? "." : ", ";
				msg.Append(errorNodesMembersNames[memberIndex] + seperatorInMessage);

				TakeNodesSize++;
			}

			// Not even one member name fits into the message
			if (TakeNodesSize == 0)
			{
				// The names list is empty when no name fits, so only the base message remains.
				return beginMsg + '.';
			}

			// The member list was cut off
			if (TakeNodesSize != errorNodesMembersNames.Length)
			{
				// Remove the trailing separator and mark the list as incomplete
				var lastCommaIndex = msg.ToString().LastIndexOf(',');
				// A name can fit after the cut point only if no comma follows, so the last comma
				// marks the final separator.
				msg.Remove(lastCommaIndex, msg.Length - lastCommaIndex);

				msg.Append("...");

				// Underline only the members named in the message, if they are in the same file
				if (errorNodes.All(errorNode => Equals(errorNode.SyntaxTree.FilePath, node.SyntaxTree.FilePath)))
					errorLines.AddRange(
															from item in errorNodes.Take(TakeNodesSize)
															select GetMemberLineNumber(item)
														);

				return msg.ToString();
			}

			// The full member list is in the message
			if (errorNodes.All(errorNode => Equals(errorNode.SyntaxTree.FilePath, node.SyntaxTree.FilePath)))
				errorLines.AddRange(from item in errorNodes.Take((int) TakeNodesSize)
					select GetMemberLineNumber(
						item));

			return msg.ToString();
		}

		/// <summary>
		/// Assumes the node is a field declarator or a property, as the filter in
		/// GetDeclsNonSerializedAtGetObjectData ensures.
		/// </summary>
		private static int GetMemberLineNumber(SyntaxNode node)
		{
			if (node.IsKind(SyntaxKind.VariableDeclarator))
				return (node as VariableDeclaratorSyntax).Identifier.GetLineNumber();

			return (node as PropertyDeclarationSyntax).Identifier.GetLineNumber();
		}

		private static string GetMemberName(SyntaxNode node)
		{
			if (node.IsKind(SyntaxKind.VariableDeclarator))
				return (node as VariableDeclaratorSyntax).Identifier.ValueText;

			return (node as PropertyDeclarationSyntax).Identifier.ValueText;
		}
	}
}
