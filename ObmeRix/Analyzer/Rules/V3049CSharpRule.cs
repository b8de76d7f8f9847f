/*
 * Reports static readonly fields of a DependencyProperty type, from either System.Windows or
 * Windows.UI.Xaml, that have no initializer and are neither assigned nor passed by ref or out
 * inside a static constructor of their containing type. VisitFieldDeclaration filters the
 * declaration by its modifiers, gathers every partial declaration of the enclosing class or struct
 * through its symbol, then checks each declarator in turn. AppendError records each finding with
 * the declarator's name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// Diagnostic rule to detect static readonly dependency
	/// property fields that are never initialized.
	/// </summary>
	public class V3049CSharpRule : ISingleErrorCodeRule, IVisitFieldDeclarationRule
	{
		public const string errorCode = "V3049";

		public AnalyzerType AnalyzerType { get { return AnalyzerType.General; } }
		public string ErrorCode { get { return errorCode; } }
		public uint Level { get { return 1; } }
		public uint CWEId { get { return 0; } }

		#region Rule
		public void VisitFieldDeclaration(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			FieldDeclarationSyntax node,
			AnalysisResults results)
		{
			if (!node.Modifiers.Any(m => m.IsKind(SyntaxKind.ReadOnlyKeyword))
				|| !node.Modifiers.Any(m => m.IsKind(SyntaxKind.StaticKeyword)))
			{
				return;
			}

			// Partial types can split members across declarations, so the symbol's
			// DeclaringSyntaxReferences are used to find a static constructor in any part; the
			// collection is null when no symbol is resolved.
			TypeDeclarationSyntax fieldContainerDeclaration =
				(node.UpToKind(SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration)
					as TypeDeclarationSyntax);
			IEnumerable<TypeDeclarationSyntax> fieldContainerDeclarations =
				(model.GetSymbol(fieldContainerDeclaration)
					?.DeclaringSyntaxReferences
					.Select(ds => ds.GetSyntax())
					.OfType<TypeDeclarationSyntax>());

			foreach (var variable in node.Declaration.Variables)
			{
				// A declarator with its own initializer, e.g. 'static readonly DependencyProperty
				// P = Register(...)', is already set and is skipped.
				if (variable?.Initializer?.Value != null)
				{
					continue;
				}

				IFieldSymbol variableSymbol =
					(model.GetSymbol(variable) as IFieldSymbol);
				if (!(variableSymbol?.Type?.IsSubclassOf(model, "System.Windows", "DependencyProperty") == true
					|| (model.GetSymbol(variable) as IFieldSymbol)
						?.Type?.IsSubclassOf(model, "Windows.UI.Xaml", "DependencyProperty") == true))
				{
					continue;
				}

				// Only the first static constructor found across all parts of the type is
				// examined.
				ConstructorDeclarationSyntax staticConstructor =
					fieldContainerDeclarations
						?.SelectMany(cd => cd.Members)
						.FirstOrDefault(
							m => m is ConstructorDeclarationSyntax
								&& ((ConstructorDeclarationSyntax)m)
									.Modifiers.Any(mod => mod.IsKind(SyntaxKind.StaticKeyword)))
					as ConstructorDeclarationSyntax;
				if (staticConstructor == null)
				{
					AppendError(variable, results);
					return;
				}

				// The field counts as initialized when an assignment in the static constructor has
				// a left side matching the declarator, or when the field is passed there as a ref
				// or out argument, since the callee may set it; matching is by value through
				// CheckNodesSimilarity.
				if (!(staticConstructor
						.DescendantNodes()
						.FirstOrDefault(
							n => SyntaxNodeUtils.CheckNodesSimilarity(
								model,
								(n as AssignmentExpressionSyntax)?.Left,
								variable,
								SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
					is AssignmentExpressionSyntax)
					&& staticConstructor
						.DescendantNodes()
						.OfType<ArgumentSyntax>()
						.FirstOrDefault(
							arg => (arg.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword)
								|| arg.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword))
									&& SyntaxNodeUtils.CheckNodesSimilarity(
										model,
										arg.Expression,
										variable,
										SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
						== null)
				{
					AppendError(variable, results);
				}
			}
		}
		#endregion Rule

		/// <summary>
		/// Reports at the declarator, with the verbose message formatted with the field's
		/// identifier.
		/// </summary>
		private void AppendError(VariableDeclaratorSyntax variable, AnalysisResults results)
		{
			results.AppendError(
				this,
				variable,
				AnalyzerResources.V3049Message,
				string.Format(AnalyzerResources.V3049VerboseMessage, variable.Identifier.Text));
		}
	}
}
