/*
 * Reports calls to IEnumerator-returning methods in Unity-related code whose result is thrown
 * away, as a bare statement or through a discard. An iterator method's body only runs when the
 * returned enumerator is iterated, so such a call does nothing. The shared _isUnityScript flag
 * decides whether any call is checked. It is cleared per compilation unit, set for the rest of the
 * file by a using whose namespace name starts with UnityEngine, or set for one class whose base
 * types include a UnityEngine type. Exception_1 skips callees whose bodies hold no yield and
 * therefore run eagerly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3206CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitUsingDirectiveRule,
		IVisitCompilationUnitRule, IVisitClassDeclarationRule
	{
		public const string errorCode = "V3206";

		public string ErrorCode => errorCode;

		public uint Level => 1;

		public uint CWEId => 0;

		public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

		private bool _isUnityScript = false;
		
		public void VisitUsingDirective(SemanticModelAdapter model, VisitInfo visitInfo, UsingDirectiveSyntax node,
			AnalysisResults results)
		{
			if (model.TryGetSymbol(node.Name, out INamespaceSymbol symbol) &&
				symbol.Name.StartsWith("UnityEngine"))
			{
				_isUnityScript = true;
			}
		}

		public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
		{
			// Checked only when no using has already set the flag. The handler clears the flag
			// after this class node is visited, so later classes in the file are judged on their
			// own.
			if (!_isUnityScript && model.TryGetSymbol(node, out INamedTypeSymbol typeSymbol))
			{
				if (typeSymbol.GetAllBaseType().Any(bt => bt.FullName().StartsWith("UnityEngine")))
				{
					_isUnityScript = true;
					visitInfo.AfterNodeVisit += (_, _) => _isUnityScript = false;
				}
			}
		}

		public void VisitCompilationUnit(SemanticModelAdapter model, VisitInfo visitInfo,
			CompilationUnitSyntax node, AnalysisResults results) {
			// Clearing here keeps a flag set in one file from carrying over into the next.
			_isUnityScript = false;
		}

		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			InvocationExpressionSyntax node, AnalysisResults results)
		{
			if (IsCoroutine(node, model))
			{
				// A call whose value is used, for example passed as an argument, returned or
				// stored in a named variable, counts as consumed and is not reported. Only the two
				// discard forms below count as dropped.
				if (node.Parent is not ExpressionStatementSyntax)
				{
					bool isDiscarded = false;

					if (node.Parent is AssignmentExpressionSyntax assignment &&
					    assignment.Left.GetNormalizedText() == "_")
					{
						isDiscarded = true;
					}

					if (node.Parent is EqualsValueClauseSyntax evClause &&
					    evClause.Parent is VariableDeclaratorSyntax variable &&
					    variable.Identifier.Text == "_")
					{
						isDiscarded = true;
					}

					if (!isDiscarded)
					{
						return;
					}
				}

				if (Exception_1(node, model))
				{
					return;
				}

				AppendError(node, model, results);
			}
		}

		
		private bool IsCoroutine(InvocationExpressionSyntax node, SemanticModelAdapter model)
		{
			if (_isUnityScript &&
			    model.TryGetSymbol(node, out IMethodSymbol method) &&
			    method.ReturnType.TypeKind == TypeKind.Interface &&
			    method.ReturnType.FullName() == typeof(System.Collections.IEnumerator).FullName)
			{
				return true;
			}

			return false;
		}

		private bool Exception_1(InvocationExpressionSyntax node, SemanticModelAdapter model)
		{
			// Expression-bodied callees are skipped outright. A method with no body, or declaring
			// syntax of any other kind, is still reported.
			var syntax = node.GetDeclaringSyntax(model);
			if (syntax is ArrowExpressionClauseSyntax)
			{
				return true;
			}
			else if (syntax is MethodDeclarationSyntax method)
			{
				var body = method.Body;
				if (body == null)
				{
					return false;
				}

				// The predicate stops descent into local functions, expressions (which include
				// lambdas) and expression statements, so a yield nested there does not make this
				// method an iterator. If no yield is found the body runs eagerly and the call is
				// skipped.
				return !body.DescendantNodes(
							dn => !(dn is LocalFunctionStatementSyntax || dn is ExpressionSyntax ||
							        dn is ExpressionStatementSyntax))
					.Any(dn => dn is YieldStatementSyntax);
			}

			return false;
		}

		private void AppendError(InvocationExpressionSyntax node, SemanticModelAdapter model,
			AnalysisResults results)
		{
			string message = AnalyzerResources.V3206Message;
			// No diagnostic is added if the method symbol cannot be resolved. The reported
			// location is the callee expression, not the whole call.
			if (model.TryGetSymbol(node, out IMethodSymbol method))
			{
				var messageVerbose = string.Format(AnalyzerResources.V3206MessageVerbose, method.Name);
				results.AppendError(this, node.Expression, message, messageVerbose, verboseMessageTemplate: AnalyzerResources.V3206MessageVerbose);
			}
		}
	}
}
