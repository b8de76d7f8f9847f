/*
 * Reports an assignment made through a readonly field whose type is a generic type parameter with
 * neither a class constraint nor a class-type constraint. Such a type argument may be a struct,
 * and the write can then land on a copy of the field. Assignments inside constructors are skipped:
 * VisitConstructorDeclaration raises _insideConstructor, and AfterVisitConstructor lowers it once
 * the constructor node is left. _targetSyntaxReferences limits each field to one report per method
 * or property and is cleared when a new one of those is visited.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3189CSharpRule : ISingleErrorCodeRule,
		IVisitAssignmentExpressionRule, IVisitConstructorDeclarationRule, IVisitMethodDeclarationRule, IVisitPropertyDeclarationRule
	{
		public string ErrorCode => "V3189";

		public uint Level => 2u;

		public uint CWEId => 0u;

		public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

		/// <summary>
		/// Declaration references of fields already reported in the current method or property.
		/// </summary>
		private List<SyntaxReference> _targetSyntaxReferences = new List<SyntaxReference>();
		private bool _insideConstructor;

		public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
		{
			if (_insideConstructor)
				return;

			if (!model.TryGetSymbol<ISymbol>(node.Left, out var target))
				return;

			// For _field.Member = x the caller is _field; a left side without a readonly field
			// caller is ignored.
			if (node.Left.TryExplodeAccessExpression(out var caller, out _, true) && model.TryGetSymbol<IFieldSymbol>(caller!, out var callerSymbol))
			{
				if (!callerSymbol.IsReadOnly)
					return;

				// A type parameter with no constraint, or limited only by interfaces or struct,
				// passes; a class or base-class constraint makes it a reference type and ends the
				// check.
				if (callerSymbol.Type is ITypeParameterSymbol ts && !ts.HasReferenceTypeConstraint && !ts.ConstraintTypes.Any(x => x.TypeKind == TypeKind.Class))
				{
					var declaringReference = ts.DeclaringSyntaxReferences.FirstOrDefault();
					var typeParameterNode = declaringReference?.GetSyntax();
					// The type parameter's declaration is the second reported node, so without it
					// nothing is reported.
					if (typeParameterNode is null)
						return;

					var fieldDeclarationReference = callerSymbol.DeclaringSyntaxReferences.FirstOrDefault();
					if (fieldDeclarationReference != null && !_targetSyntaxReferences.Contains(fieldDeclarationReference))
					{
						_targetSyntaxReferences.Add(fieldDeclarationReference);
						results.AppendError(this, new List<SyntaxNode> { node.Left, typeParameterNode },
							AnalyzerResources.V3189Message, string.Format(AnalyzerResources.V3189MessageVerbose, callerSymbol.Name, ts.Name),
							verboseMessageTemplate: AnalyzerResources.V3189MessageVerbose);
					}
				}
			}
		}

		private void AfterVisitConstructor(object sender, AfterBlockVisitEventArgs e)
		{
			_insideConstructor = false;
		}

		public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
		{
			_insideConstructor = true;
			visitInfo.AfterNodeVisit += AfterVisitConstructor;
		}

		public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
		{
			_targetSyntaxReferences.Clear();
		}

		public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
		{
			_targetSyntaxReferences.Clear();
		}
	}
}
