/*
 * Reports object initializers that fill a field or property with a nested collection initializer,
 * as in new C { Items = { 1 } }, when nothing is seen to create that collection first, so the Add
 * calls would run on a null member. ProcessObjectCreation walks each assignment in the initializer
 * and drops it if the member belongs to another type, uses an extension Add, is initialized at
 * declaration or is a non-auto property. For a constructor written in source,
 * MayChangeInConstructor and IsChangedInBody scan its body for calls or assignments that might set
 * the member. Any such doubt suppresses the report.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3195CSharpRule : ISingleErrorCodeRule, IVisitObjectCreationExpressionRule, IVisitImplicitObjectCreationExpressionRule
	{
		public string ErrorCode => "V3195";

		public uint Level => 1;

		public uint CWEId => 476;

		public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Csharp;

		public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			ProcessObjectCreation(model, node, results);
		}

		public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			ProcessObjectCreation(model, node, results);
		}

		public void ProcessObjectCreation(SemanticModelAdapter model, BaseObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			var assignments = node.Initializer?.Expressions;

			if (assignments == null)
			{
				return;
			}

			// Together with IsImplicitlyDeclared below, this picks out the compiler-provided
			// parameterless constructor, which has no body that could set the member.
			var hasNollargs = node.ArgumentList == null || node.ArgumentList.Arguments.Count == 0;

			var createdSymbol = model.GetSymbol(node);

			if (createdSymbol == null)
			{
				return;
			}

			foreach (var expression in assignments.Value)
			{
				if (expression is not AssignmentExpressionSyntax assignment)
				{
					continue;
				}

				// Reaching a property not known to be auto-implemented ends the whole loop, so
				// later assignments in the same initializer are not checked either. leftSymbol
				// stays unset when Left is not a property, which later selects the word field.
				if (model.TryGetSymbol<IPropertySymbol>(assignment.Left, out var leftSymbol) && leftSymbol.IsAutoImplementedProperty() != true)
				{
					break;
				}

				// Only the Member = { ... } form is of interest; a plain Member = new List<int>()
				// supplies the collection itself.
				if (!assignment.Right.IsKind(SyntaxKind.CollectionInitializerExpression))
				{
					continue;
				}

				var declaringSyntax = SyntaxNodeUtils.GetDeclaringSyntax(assignment.Left, model);
				if (declaringSyntax == null)
				{
					continue;
				}

				ISymbol leftCollectionSymbol = model.GetSymbol(declaringSyntax);

				// Members declared in a base or other type are skipped; createdSymbol is the
				// constructor, so its ContainingType is the type being created, and the symbols
				// are compared by reference.
				if (leftCollectionSymbol == null || createdSymbol.ContainingType != leftCollectionSymbol.ContainingType)
				{
					continue;
				}

				if (assignment.Right is InitializerExpressionSyntax initializer)
				{
					var isExtensionAddMethod = IsExtensionAddMethod(model, assignment.Left, initializer);
					// Both true and null skip the member: an extension Add can be called on a null
					// receiver, and an unresolved Add gives no answer.
					if (isExtensionAddMethod != false)
					{
						continue;
					}
				}

				if (IsCollectionInitializedWhenDeclared(declaringSyntax, leftCollectionSymbol))
				{
					continue;
				}

				// The implicit default constructor has no declaring syntax, so
				// MayChangeInConstructor would return true for it; bypassing that call lets such
				// creations be reported.
				var calledImplicitly = hasNollargs && createdSymbol.IsImplicitlyDeclared;
				var currentTypeDeclaringSyntax = SyntaxNodeUtils.GetDeclaringSyntax(node, model);

				if (!calledImplicitly && MayChangeInConstructor(model, currentTypeDeclaringSyntax, declaringSyntax, createdSymbol))
				{
					continue;
				}

				var leftCollectionSymbolType = leftSymbol == null ? "field" : "property";

				results.AppendError(this, new List<SyntaxNode> { assignment.Left, declaringSyntax },
					string.Format(AnalyzerResources.V3195Message, leftCollectionSymbolType),
					string.Format(AnalyzerResources.V3195MessageVerbose, leftCollectionSymbol.Name, leftCollectionSymbolType),
					verboseMessageTemplate: AnalyzerResources.V3195MessageVerbose,
					sastMetrics: new[] { "SEC-NULL" });
			}
		}

		/// <summary>
		/// Whether the Add methods the collection initializer of the member calls are extension
		/// methods: null when one of them does not resolve, so it is unknown.
		/// </summary>
		private bool? IsExtensionAddMethod(SemanticModelAdapter model, ExpressionSyntax member, InitializerExpressionSyntax initializer)
		{
			// Returns false for an empty initializer, and true when any element's Add is an
			// extension, in either static or reduced form; ReducedFrom is set on the reduced form.
			var semanticModel = model.GetModel(member);
			var isExtension = false;
			foreach (var element in initializer.Expressions)
			{
				if (!(semanticModel?.GetCollectionInitializerSymbolInfo(element).Symbol is IMethodSymbol addMethod))
					return null;
				isExtension |= addMethod.IsExtensionMethod || addMethod.ReducedFrom != null;
			}

			return isExtension;
		}

		private bool IsChangedInBody(
			SemanticModelAdapter model,
			SyntaxNode declaringCollection,
			SyntaxNode body,
			ISymbol objectCreationSymbol)
		{
			// Returns true at the first sign that the body might set the collection, and false
			// only when no descendant raised doubt.
			foreach (var descendant in body.DescendantNodes())
			{
				if (descendant is InvocationExpressionSyntax invocationExpressionSyntax)
				{
					if (objectCreationSymbol == null)
					{
						return true;
					}

					var invokedMethodSymbol = model.GetSymbol(invocationExpressionSyntax);
					// A call that does not resolve, or that targets a member of the created type,
					// counts as a change.
					if (invokedMethodSymbol == null || objectCreationSymbol.ContainingType == invokedMethodSymbol.ContainingType)
					{
						return true;
					}

					foreach (var argument in invocationExpressionSyntax.ArgumentList.Arguments)
					{
						var argumentCheckedExpression = argument.Expression.SkipParenthesizeAndCast();

						if (argumentCheckedExpression is ThisExpressionSyntax)
						{
							return true;
						}

						var argumentCheckedCollectionSymbol = model.GetSymbol(argumentCheckedExpression);

						// True when the argument is itself a call resolving to nothing or to a
						// member of the created type, or is a property not known to be
						// auto-implemented.
						if(!(argumentCheckedCollectionSymbol != null
							&& argumentCheckedCollectionSymbol.ContainingType != objectCreationSymbol.ContainingType
							|| argumentCheckedExpression is not InvocationExpressionSyntax)
							|| argumentCheckedCollectionSymbol is IPropertySymbol argumentPropertySymbol && argumentPropertySymbol.IsAutoImplementedProperty() != true)
						{
							return true;
						}

						// Passing the collection itself as an argument also counts as a change.
						if (SyntaxNodeUtils.AreNodesTheSameVariable(
							model,
							declaringCollection,
							argumentCheckedExpression))
						{
							return true;
						}
					}
				}
				else if(model.TryGetSymbol<IPropertySymbol>(descendant, out var propertySymbol) && propertySymbol.IsAutoImplementedProperty() != true)
				{
					return true;
				}
				else if (descendant is AssignmentExpressionSyntax assignmentExpressionSyntax && SyntaxNodeUtils.AreNodesTheSameVariable(model, declaringCollection, assignmentExpressionSyntax.Left))
				{
					return true;
				}
			}

			return false;
		}

		private bool IsCollectionInitializedWhenDeclared(
			SyntaxNode declaringCollection,
			ISymbol declaringCollectionSymbol)
		{
			// A field is declared by a VariableDeclaratorSyntax; an initializer there, as in
			// List<int> items = new(), creates the collection before any object initializer runs.
			if (declaringCollection is VariableDeclaratorSyntax variableDeclaratorSyntax)
			{
				if (variableDeclaratorSyntax.Initializer != null)
				{
					return true;
				}
			}
			else if (declaringCollection is PropertyDeclarationSyntax propertyDeclarationSyntax)
			{
				if (propertyDeclarationSyntax.Initializer != null)
				{
					return true;
				}
				else if (declaringCollectionSymbol is IPropertySymbol propertySymbol && propertySymbol.IsAutoImplementedProperty() != true)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// If the constructor does not change the object's fields, then it is safe to add collection items in the initializer list.
		/// Analyzer does not try to determine whether the collection is being changed in nested constructors.
		/// To avoid partial fields initialization in multiple constructors, the analyzer will not generate a warning.
		/// </summary>
		private bool MayChangeInConstructor(
			SemanticModelAdapter model,
			SyntaxNode constructorNode,
			SyntaxNode declaringCollection,
			ISymbol objectCreationSymbol)
		{
			// A constructor with no ConstructorDeclarationSyntax, such as one known only from
			// metadata, is treated as possibly changing the member.
			if (constructorNode is not ConstructorDeclarationSyntax constructorSyntax)
			{
				return true;
			}

			if (constructorSyntax.Initializer != null)
			{
				// Analyzer does not try to determine whether the collection is being changed in nested constructors.
				return true;
			}

			SyntaxNode nodeToCheck;
			if (constructorSyntax.Body != null)
			{
				nodeToCheck = constructorSyntax.Body;
			}
			else if (constructorSyntax.ExpressionBody != null)
			{
				nodeToCheck = constructorSyntax.ExpressionBody;
			}
			else
			{
				// A constructor with neither a block nor an expression body gives no code to scan,
				// so it is assumed to change the member.
				return true;
			}

			return IsChangedInBody(model, declaringCollection, nodeToCheck, objectCreationSymbol);
		}
	}
}
