/*
 * Reports method calls and property accesses made on a Unity object that the virtual-value
 * analysis marks as destroyed, where that state comes from an expression. Member and element
 * accesses pass their receiver to ApplyRule, which reads the receiver's own reference virtual
 * value. Invocations, property setters and object creations whose targets are declared in source
 * go through ApplyRuleInterprocedural, which looks for a UnityObjectDereference annotation on each
 * argument's value. Both paths share _processedVarsInfo through HasBeenProcessed, so a variable is
 * reported once per body, and VisitBlock empties that map when a new member, local function or
 * parenthesized lambda body starts.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3188CSharpRule : ISingleErrorCodeRule, IVisitMemberAccessExpressionRule, IVisitElementAccessExpressionRule, IVisitInvocationExpressionRule, IVisitAssignmentExpressionRule, IVisitObjectCreationExpressionRule,
		IVisitImplicitObjectCreationExpressionRule, IVisitBlockRule
	{
		public static string errorCode
		{
			get
			{
				return "V3188";
			}
		}

		public string ErrorCode
		{
			get
			{
				return errorCode;
			}
		}

		private uint _level = 1;

		public uint Level
		{
			get
			{
				return _level;
			}
		}

		public uint CWEId
		{
			get
			{
				return 0;
			}
		}

		public AnalyzerType AnalyzerType
		{
			get
			{
				return AnalyzerType.CSharp;
			}
		}

		/// <summary>
		/// Maps each variable symbol to the nodes already recorded for it; HasBeenProcessed reads
		/// and fills it, and VisitBlock clears it.
		/// </summary>
		private Dictionary<ISymbol, List<SyntaxNode>> _processedVarsInfo = new Dictionary<ISymbol, List<SyntaxNode>>();

		public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
		{
			if (node.Parent == null)
				return;
			var parentKind = node.Parent.Kind();
			// Only these bodies reset the map; nested blocks such as if or loop bodies, and simple
			// lambdas, keep it, so a variable seen earlier in the same method stays suppressed
			// inside them.
			if (parentKind.IsDeclaration()
				|| parentKind == SyntaxKind.LocalFunctionStatement
				|| parentKind == SyntaxKind.ParenthesizedLambdaExpression)
				_processedVarsInfo.Clear();
		}

		public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
		{
			if (TypeUtils.IsNullableMember(model, node))
				return;
			if (NullDerefRuleBase.IsExtesion(model, visitInfo, node, out _))
				return;

			// Field accesses are skipped; the receiver node.Expression, not the whole access, is
			// what ApplyRule checks.
			var symbolMemberAccess = model.GetSymbol(node);
			if (symbolMemberAccess?.Kind == SymbolKind.Field)
				return;

			ApplyRule(model, visitInfo.ParentContainer, node.Expression, results);
		}

		public void VisitElementAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, ElementAccessExpressionSyntax node, AnalysisResults results)
		{
			ApplyRule(model, visitInfo.ParentContainer, node.Expression, results);
		}

		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax invocation, AnalysisResults results)
		{
			if (invocation.IsInsideUnitTestMarked(model))
				return;

			// Methods without source declarations, such as library calls, are not checked
			// interprocedurally.
			if (model.GetSymbol(invocation) is IMethodSymbol methodSymbol && methodSymbol.DeclaringSyntaxReferences.Length > 0)
				ApplyRuleInterprocedural(invocation, model, visitInfo, results);
		}

		public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
		{
			var symbol = model.GetSymbol(node.Left);
			// Only setters of properties declared in source are followed; the assignment then goes
			// through the same argument loop as a call.
			if (symbol != null && symbol.Kind == SymbolKind.Property)
				if (symbol.DeclaringSyntaxReferences.Length > 0)
					ApplyRuleInterprocedural(node, model, visitInfo, results);
		}

		public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			if (node.IsInsideUnitTestMarked(model))
				return;

			if (model.GetObjectCreationAnnotation(node, true) == null)
				ApplyRuleInterprocedural(node, model, visitInfo, results);
		}

		public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			if (node.IsInsideUnitTestMarked(model))
				return;

			if (model.GetObjectCreationAnnotation(node, true) == null)
				ApplyRuleInterprocedural(node, model, visitInfo, results);
		}

		/// <summary>
		/// For each argument, takes the first reference virtual value from it and reports when that
		/// value carries a dereference annotation and a known destroyed state set by an expression,
		/// naming the call kind and the kind of member used at the annotation site.
		/// </summary>
		private void ApplyRuleInterprocedural(ExpressionSyntax node, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
		{
			var argumentExpressions = node.GetArgumentExpressions(model);
			// With no argument expressions the virtual-values container is never built.
			if (argumentExpressions.Count == 0)
				return;

			var virtualValuesContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).GetVirtualValuesContainer(node);

			var index = 0;
			foreach (var argumentExpression in argumentExpressions)
			{
				// Incremented before use, so the first argument gets 1; skipped arguments still
				// advance it, keeping the ordinal equal to the position.
				index++;

				var referenceVirtualValue = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, virtualValuesContainer, node, argumentExpression, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).OfType<ReferenceVirtualValue>().FirstOrDefault();
				if (referenceVirtualValue == null)
					continue;

				var annotation = referenceVirtualValue.FindAnnotation(UtilizationEventType.UnityObjectDereference);
				var unityDestroyedState = referenceVirtualValue.GetUnityObjDestroyState(out var declarationNode, out var unityDestroyStateSourceType);

				if (annotation == null || unityDestroyedState is UnityObjectDestroyState.UnknownOrNotDestroyed || unityDestroyStateSourceType is not UnityDestroyStateSourceType.Expression)
					continue;

				// After the state checks, as in ApplyRule: HasBeenProcessed records the node.
				if (HasBeenProcessed(argumentExpression, model))
					continue;

				// A field at the annotation site returns from the whole method, so no later
				// argument of this call is checked.
				if (model.GetSymbol(annotation.Site)?.Kind == SymbolKind.Field)
					return;

				var nodes = new List<SyntaxNode> { argumentExpression, annotation.Site, declarationNode };

				var expressionName = argumentExpression.GetNormalizedText();
				var ordinal = EnvironmentUtils.GetOrdinal((ulong)index);

				var isSetProperty = node is AssignmentExpressionSyntax ase && IsProperty(ase.Left, model);
				// For an object creation IsMethod is false because the symbol's MethodKind is
				// Constructor, so the chain reaches "constructor".
				var via = IsMethod(node, model) ? "method"
					: isSetProperty ? "property"
					: IsConstructor(node, model) ? "constructor" : null;

				if (annotation.Site is not ExpressionSyntax inv)
					continue;

				var type = IsMethod(inv, model) ? "Method invocation" 
					: IsProperty(inv, model) ? "Property access" : null;

				// An unmatched call kind or site kind drops the argument without a report.
				if (via == null || type == null)
					continue;

				// The variable names are crossed: message uses the verbose template and
				// messageVerbose the plain one, and AppendError receives them in swapped order.
				// For argument 2 named go passed to a method, the plain slot gets the ordinal text
				// for 2 plus " argument", and the verbose slot gets "'go' argument"; a property
				// setter uses "expression" and "'go'" instead.
				var message = string.Format(AnalyzerResources.V3188MessageInterproceduralVerbose
					, "'" + expressionName + "'" + (isSetProperty ? "" : " argument"), type, via);

				var messageVerbose = string.Format(AnalyzerResources.V3188MessageInterprocedural
					, isSetProperty ? "expression" : ordinal + " argument", type, via);

				results.AppendError(this, nodes, messageVerbose, message, Level, verboseMessageTemplate: AnalyzerResources.V3188MessageInterproceduralVerbose);
			}
		}

		private void ApplyRule(SemanticModelAdapter model, VisitInfoContainer container, ExpressionSyntax expression, AnalysisResults results)
		{
			if (expression.IsInsideUnitTestMarked(model))
				return;

			var referenceVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, container, expression, true);

			// No dereference annotation is needed here, because the receiver itself is being
			// dereferenced; a known destroyed state from an expression is enough.
			if (referenceVirtualValue.GetUnityObjDestroyState(out var declarationNode, out var unityDestroyStateSourceType) == UnityObjectDestroyState.UnknownOrNotDestroyed
				|| unityDestroyStateSourceType != UnityDestroyStateSourceType.Expression)
				return;

			// The parent is the member or element access whose symbol decides the message type; an
			// indexer resolves to a property and reads as "Property access".
			if (!(expression.Parent is ExpressionSyntax inv))
				return;

			if (HasBeenProcessed(expression, model))
				return;

			var expressionName = expression.GetNormalizedText();

			var type = IsMethod(inv, model) ? "Method invocation" : IsProperty(inv, model) ? "Property access" : null;

			if (type == null)
				return;

			var message = string.Format(AnalyzerResources.V3188Message, type);

			var messageVerbose = string.Format(AnalyzerResources.V3188MessageVerbose, expressionName, type);

			var nodes = new List<SyntaxNode> { expression, declarationNode };

			results.AppendError(this, nodes, message, messageVerbose, Level, verboseMessageTemplate: AnalyzerResources.V3188MessageVerbose);
		}

		/// <summary>
		/// Returns true when the symbol of varNode already has a recorded node that is the same
		/// node or the same variable under value-based comparison, with casts ignored. Otherwise it
		/// records the caller node and returns false, so the first sighting is reported and later
		/// ones are not. A node without a symbol is never recorded and always returns false.
		/// </summary>
		private bool HasBeenProcessed(ExpressionSyntax varNode, SemanticModelAdapter model)
		{
			if (!model.TryGetSymbol(varNode, out ISymbol? symbol))
				return false;

			var nodeToVerify = varNode.GetCaller();

			if (_processedVarsInfo.ContainsKey(symbol))
			{
				if (_processedVarsInfo[symbol].Any(c =>
					c == nodeToVerify || SyntaxNodeUtils.AreNodesTheSameVariable(model, c, nodeToVerify,
						SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue
						| SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue
						| SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue
						| SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue
						| SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest
						| SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCast, null, null, true)))
					return true;
				_processedVarsInfo[symbol].Add(nodeToVerify);
			}
			else
				_processedVarsInfo.Add(symbol, new List<SyntaxNode> { nodeToVerify });

			return false;
		}
		
		private bool IsConstructor(ExpressionSyntax node, SemanticModelAdapter model)
		{
			if (model.TryGetSymbol(node, out IMethodSymbol? symbol))
				return symbol.MethodKind == MethodKind.Constructor;
			return false;
		}
		
		private bool IsProperty(ExpressionSyntax node, SemanticModelAdapter model)
		{
			return model.GetSymbol(node)?.Kind == SymbolKind.Property;
		}
		
		/// <summary>
		/// Only MethodKind.Ordinary counts, so constructors, local functions and reduced extension
		/// calls return false.
		/// </summary>
		private bool IsMethod(ExpressionSyntax node, SemanticModelAdapter model)
		{
			if (model.TryGetSymbol(node, out IMethodSymbol? symbol))
				return symbol.MethodKind == MethodKind.Ordinary;
			return false;
		}
	}
}
