/*
 * Reports fields and properties of a class or struct that share a name with a static field or
 * property of an enclosing type or of that enclosing type's base types. Class and struct visits
 * both go through one shared method. That method gets the name matches as (inner, outer) symbol
 * pairs and appends one error per pair. Each error carries the inner member's line, and also the
 * outer member's line when it is declared in the same syntax tree.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3085CSharpRule : ISingleErrorCodeRule, IVisitClassDeclarationRule, IVisitStructDeclarationRule
	{
		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public const string errorCode = "V3085";

		public string ErrorCode => errorCode;

		public uint Level => 2;

		public uint CWEId => 0;

		public void VisitClassDeclaration(
		  SemanticModelAdapter model,
		  VisitInfo visitInfo,
		  ClassDeclarationSyntax node,
		  AnalysisResults results)
		{
			VisitTypeDeclaration(model, visitInfo, node, results);
		}

		public void VisitStructDeclaration(
		  SemanticModelAdapter model,
		  VisitInfo visitInfo,
		  StructDeclarationSyntax node,
		  AnalysisResults results)
		{
			VisitTypeDeclaration(model, visitInfo, node, results);
		}

		private void VisitTypeDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, TypeDeclarationSyntax node, AnalysisResults results)
		{
			foreach (var pair in ApplyRuleV3085(model, node))
			{
				// A pair is skipped when the inner symbol has no declaring syntax.
				var innerMember = pair.Item1.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
				if (innerMember == null)
					continue;

				var lines = new List<int> { GetIdentifier(innerMember).GetLineNumber() };

				var outerMember = pair.Item2.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
				// An outer member from another syntax tree gets no line, because a line number
				// there would not refer to this tree.
				if (outerMember != null && outerMember.SyntaxTree == node.SyntaxTree)
					lines.Add(GetIdentifier(outerMember).GetLineNumber());
				
				var innerInfo = pair.Item1.Kind == SymbolKind.Field ? "field" : "property";
				var outerInfo = pair.Item2.Kind == SymbolKind.Field ? "field" : "property";

				var type = new Func<ISymbol, ITypeSymbol>(symbol =>
				{
					if (symbol is IFieldSymbol field)
						return field.Type;
					if (symbol is IPropertySymbol property)
						return property.Type;
						
					return null;
				});

				var message = string.Format(AnalyzerResources.V3085Message, pair.Item1.Name, innerInfo, outerInfo);
				var verboseMessage = string.Format(AnalyzerResources.V3085VerboseMessage, pair.Item1.Name, innerInfo, pair.Item1.ContainingType.Name, pair.Item2.ContainingType.Name, outerInfo);
				// A pair whose two members have the same type gets level 2, and a pair with
				// different types gets level 3. For example, int Count against static int Count is
				// level 2, while string Count against static int Count is level 3.
				uint level = type(pair.Item1).EqualsSymbol(type(pair.Item2)) ? 2u : 3u;

				results.AppendError(this, lines, message, verboseMessage, level);
			}
		}

		private SyntaxToken GetIdentifier(SyntaxNode node)
		{
			if (node is VariableDeclaratorSyntax variableSyntax)
				return variableSyntax.Identifier;

			if (node is PropertyDeclarationSyntax propertySyntax)
				return propertySyntax.Identifier;

			// Any other node kind yields a default token.
			return new SyntaxToken();
		}

		private List<Tuple<ISymbol, ISymbol>> ApplyRuleV3085(SemanticModelAdapter model, TypeDeclarationSyntax node)
		{
			var findings = new List<Tuple<ISymbol, ISymbol>>();

			// One field declaration can declare several variables, so each declarator maps to its
			// own symbol. Every other member maps to one symbol, and only fields and properties
			// are kept.
			var memberSymbols = node.Members.SelectMany(m =>
			{
				if (m is FieldDeclarationSyntax fieldSyntax)
					return fieldSyntax.Declaration.Variables.Select(v => model.GetSymbol(v));

				return new[] {
					model.GetSymbol(m)
				};
			}).Where(s => s != null && s.IsKindEqual(SymbolKind.Field, SymbolKind.Property)).ToList();

			if (memberSymbols.Count == 0)
				return findings;

			// The loop walks enclosing type declarations outward and stops at the first parent
			// that is not a type declaration, such as a namespace.
			var parentNode = node.Parent as TypeDeclarationSyntax;
			while (parentNode != null)
			{
				var outerTypeSymbol = model.GetSymbol(parentNode) as ITypeSymbol;
				var localTypes = new List<ITypeSymbol>();

				localTypes.Add(outerTypeSymbol);

				// The enclosing type itself is searched first, followed by its base types.
				var allTypes = localTypes.Concat(outerTypeSymbol.GetAllBaseType());

				foreach (var type in allTypes)
				{
					var typeStaticMembers = type.GetMembers().Where(s => s != null && s.IsKindEqual(SymbolKind.Field, SymbolKind.Property) && s.IsStatic);

					foreach (var symbol in typeStaticMembers)
					{
						// Matching is by name only, so one inner member that matches at several
						// levels or in several types adds one pair for each match.
						findings.AddRange(memberSymbols.Where(mn => mn.Name == symbol.Name)
							.Select(mn => new Tuple<ISymbol, ISymbol>(mn, symbol)));
					}
				}

				parentNode = parentNode.Parent as TypeDeclarationSyntax;
			}

			return findings;
		}
	}
}
