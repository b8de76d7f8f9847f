/*
 * Reports arguments whose value may be null when they are passed where the callee needs a non-null
 * value. Each invocation or object creation is checked in one of two ways. If the callee has
 * argument annotations, each argument is compared with the annotation's NotNull flag. If there are
 * none, or an invocation's body is available to the inter-procedural analysis, the virtual values
 * of the callee body are searched for a NotNullArgumentExpected mark on the argument, and the
 * report then gives both positions. An extension method's receiver is checked first as argument
 * zero. Already-reported variables are kept in shared lists until the enclosing block's visit
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3156CSharpRule : ISingleErrorCodeRule, IRule, IRuleInfo, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule,
		IVisitBlockRule
	{
		/// <summary>
		/// Level 2 is the default warning level; GetWarningLevel raises it to
		/// DirectNullWarningLevel when the argument is a literal null or a default of a reference
		/// type.
		/// </summary>
		public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

		public uint CWEId => 628;

		public string ErrorCode { get; } = errorCode;

		public uint Level { get; } = 2;

		/// <summary>
		/// A call made on either of these types is never reported, whatever its arguments.
		/// </summary>
		private static readonly Type[] _exceptionalClasses = { typeof(System.IO.Path), typeof(System.IO.File) };

		/// <summary>
		/// Pairs of declaring type and method name whose calls are never reported.
		/// </summary>
		private static readonly (Type, string)[] _exceptionTypeToMethodTuples =
		{
			(typeof(System.Array), "Copy")
		};

		/// <summary>
		/// A checked node inside a try/catch that catches any of these types is not reported.
		/// </summary>
		private static readonly Type[] _exceptionalExceptionTypes =
		{
			typeof(System.Exception),
			typeof(System.SystemException),
			typeof(System.ArgumentException),
			typeof(System.ArgumentNullException)
		};

		public const string errorCode = "V3156";

		private const uint DirectNullWarningLevel = 3;

		/// <summary>
		/// This flag is set by ApplyRuleV3156ThisArgument and read by ApplyRuleV3156 to shift
		/// argument indices by one. Each visit resets it so that a previous call's value does not
		/// leak.
		/// </summary>
		private bool _isExtensionMethod = false;

		/// <summary>
		/// These are the argument nodes already reported in the current block, so a second use of
		/// the same variable is not reported again.
		/// </summary>
		private List<SyntaxNode> _argumentsThatWereAppend = new List<SyntaxNode>();

		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
		{
			_isExtensionMethod = false;
			// When a body is found for the call, annotations are left null, and every argument
			// then goes through the inter-procedural path instead of the annotation path.
			var wasInterProceduralAnalysis = VirtualValuesUtils.GetBodyForExpression(model, node, false, out _, out _, out _) != null;
			var annotations = !wasInterProceduralAnalysis ? model.GetMethodAnnotation(node) : null;
			// This call must run first, because it sets _isExtensionMethod, which the argument
			// loop below uses for its indices.
			ApplyRuleV3156ThisArgument(model, visitInfo, node, results);
			ApplyRuleV3156(model, visitInfo, node, results, node.ArgumentList, annotations?.Arguments);
		}

		/// <summary>
		/// Object creations have no receiver, so the annotation path runs whenever annotations
		/// exist, and the inter-procedural path runs otherwise.
		/// </summary>
		public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			_isExtensionMethod = false;
			var annotations = model.GetObjectCreationAnnotation(node);
			ApplyRuleV3156(model, visitInfo, node, results, node.ArgumentList, annotations?.Arguments);
		}

		public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
		{
			// Once the visited block is finished, the list of reported arguments is emptied, so
			// the same variable can be reported again in later code.
			visitInfo.AfterNodeVisit += (s, e) =>
			{
				_argumentsThatWereAppend.Clear();
			};
		}
		
		private void ApplyRuleV3156(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node, AnalysisResults results, ArgumentListSyntax argumentList, List<CSharpMethodArgumentAnnotation> argumentAnnotations)
		{
			// A call with no arguments has nothing to check; an extension receiver was already
			// handled by ApplyRuleV3156ThisArgument.
			if (argumentList == null || argumentList.Arguments.Count == 0)
				return;

			if (argumentAnnotations != null)
			{
				ApplyRuleV3156Standard(model, visitInfo, node, results, argumentAnnotations, argumentList.Arguments.Select(arg => arg.Expression).ToList());
				return;
			}

			for (var i = 0; i < argumentList.Arguments.Count; i++)
			{
				// For the extension call s.Foo(x), s is argument 0, so x is reported as the second
				// argument (index 1).
				var argumentIndex = _isExtensionMethod ? i + 1 : i;
				ApplyRuleV3156InterProcedural(model, visitInfo, node, argumentList.Arguments[i].Expression, results, argumentIndex);
			}
		}

		private void ApplyRuleV3156Standard(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax invocationExpression, AnalysisResults results, List<CSharpMethodArgumentAnnotation> annotationArguments,
			List<ExpressionSyntax> expressionArguments)
		{
			// If there are more annotations than written arguments, nothing is checked at all.
			if (annotationArguments.Count > expressionArguments.Count)
				return;

			for (var i = 0; i < annotationArguments.Count; i++)
			{
				// If a params annotation is met while the call passes extra arguments, checking
				// stops entirely. With two annotations (the second one params) and four arguments,
				// only the first argument is checked.
				if (annotationArguments[i].Params && expressionArguments.Count > annotationArguments.Count)
					return;

				ExpressionSyntax argument = expressionArguments[i];
				var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, argument, true);

				// A report needs all of these: the parameter is NotNull, the value may be null and
				// was not already dereferenced, the call is not excepted, the argument is not a
				// direct null inside a lambda, and the connected-variables exception does not
				// apply.
				if (annotationArguments[i].NotNull &&
					IsNullOrPotentialNull(virtualValue) &&
					!FindDiagnosticExceptions(model, invocationExpression) &&
					!IsDirectNullInsideLambda(model, argument) &&
					!NullDerefRuleBase.CheckConnectedVariablesException(virtualValue, expressionArguments[i], false))
				{
					var warningLevel = GetWarningLevel(model, argument);
					AppendErrorStandard(model, argument, invocationExpression, results, i, warningLevel);
				}
			}
		}

		/// <summary>
		/// The virtual values for the call are computed, and the first reference value found for
		/// the argument is searched for a NotNullArgumentExpected annotation. That annotation's
		/// Site is the node inside the callee that needs the non-null value. Both the call and the
		/// Site must pass the exception checks.
		/// </summary>
		private void ApplyRuleV3156InterProcedural(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax invocationExpression, ExpressionSyntax argument, AnalysisResults results, int index)
		{
			var analysisContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocationExpression, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
			var virtualValuesContainer = analysisContainer.GetVirtualValuesContainer(invocationExpression);
			var argumentReferenceValues = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, virtualValuesContainer, invocationExpression, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
			var referenceVirtualValue = argumentReferenceValues.OfType<ReferenceVirtualValue>().FirstOrDefault();
			var argAnnotation = referenceVirtualValue?.FindAnnotation(UtilizationEventType.NotNullArgumentExpected, argument);
			if (argAnnotation == null)
				return;

			var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, argument, true);

			if (IsNullOrPotentialNull(virtualValue) &&
				!FindDiagnosticExceptions(model, invocationExpression) &&
				!FindDiagnosticExceptions(model, argAnnotation.Site) &&
				!NullDerefRuleBase.CheckConnectedVariablesException(referenceVirtualValue, argument, false))
			{
				AppendErrorInterProcedural(model, argument, invocationExpression, argAnnotation.Site, results, index);
			}
		}

		/// <summary>
		/// This only acts when a member-access call binds to a reduced extension method. The
		/// receiver expression then becomes argument index 0.
		/// </summary>
		private void ApplyRuleV3156ThisArgument(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax invocation, AnalysisResults results)
		{
			var memberAccess = invocation.Expression as MemberAccessExpressionSyntax;
			if (memberAccess != null && TypeUtils.IsReducedExtensionMethod(model, memberAccess))
			{
				_isExtensionMethod = true;
				ApplyRuleV3156InterProcedural(model, visitInfo, invocation, memberAccess.Expression, results, 0);
			}
		}

		private static bool IsNullOrPotentialNull(ReferenceVirtualValue virtualValue)
		{
			// A value that already carries a Dereference annotation is not reported by this rule.
			if (virtualValue.FindAnnotation(UtilizationEventType.Dereference) != null)
				return false;

			return virtualValue.isNullOrPotentialNull;
		}

		/// <summary>
		/// The Is...AnyOf helpers are compared with true, so a null result counts as no exception.
		/// A null node never counts as excepted.
		/// </summary>
		private static bool FindDiagnosticExceptions(SemanticModelAdapter model, SyntaxNode invocationExpression)
		{
			if (invocationExpression == null)
				return false;

			if (invocationExpression is InvocationExpressionSyntax invocation &&
				(SyntaxNodeUtils.IsCallerTypeAnyOf(invocation, model, _exceptionalClasses) == true ||
				 SyntaxNodeUtils.IsCalleeMethodAnyOf(invocation, model, _exceptionTypeToMethodTuples) == true))
				return true;

			if (invocationExpression.IsInsideTryCatch(model, _exceptionalExceptionTypes, true, 1u))  
				return true;

			if (invocationExpression.IsInsideUnitTestMarked(model))
				return true;

			return false;
		}

		/// <summary>
		/// This applies only on the annotation path: a literal null or a reference-type default
		/// written inside a lambda is not reported.
		/// </summary>
		private bool IsDirectNullInsideLambda(SemanticModelAdapter model, SyntaxNode node)
		{
			return IsDirectNull(model, node) == true && node.IsInLambda();
		}

		private uint GetWarningLevel(SemanticModelAdapter model, SyntaxNode node)
		{
			return IsDirectNull(model, node) == true ? DirectNullWarningLevel : Level;
		}

		/// <summary>
		/// The result is true for null, default or default(T) of a reference type, and null when
		/// the type cannot be resolved. For example, default(string) gives true and default(int)
		/// gives false. Callers compare with true, so null acts like false.
		/// </summary>
		private static bool? IsDirectNull(SemanticModelAdapter model, SyntaxNode node)
		{
			if (node.IsKind(SyntaxKind.NullLiteralExpression))
				return true;

			var typeInfo = model.GetTypeSymbol(node);
			if (typeInfo == null)
				return null;

			return ((node.IsKind(SyntaxKind.DefaultExpression))
					|| node.IsKind(SyntaxKind.DefaultLiteralExpression))
				   && typeInfo.IsReferenceType;
		}

		/// <summary>
		/// The report is skipped when no name can be taken from the call. index + 1 turns the
		/// zero-based index into a one-based ordinal. The verbose message is left empty for null or
		/// default arguments.
		/// </summary>
		private void AppendErrorStandard(SemanticModelAdapter model, ExpressionSyntax argument, SyntaxNode useInNode, AnalysisResults results, int index, uint warningLevel)
		{
			var (methodOrConstructorName, nodeType) = GetMethodOrConstructorNameAndType(useInNode);
			if (methodOrConstructorName == null)
				return;

			var message = string.Format(AnalyzerResources.V3156Message,
				SyntaxNodeUtils.GetIndexNumberAsString(index + 1),
				methodOrConstructorName,
				nodeType);

			var messageVerbose = IsNullExpression(argument)
				? string.Empty
				: string.Format(AnalyzerResources.V3156MessageVerbose,
					SyntaxNodeUtils.GetIndexNumberAsString(index + 1),
					methodOrConstructorName,
					nodeType,
					argument.GetNormalizedText());

			// The argument is reported and recorded only if it is not the same variable as an
			// argument already reported in this block.
			if (!NodeWasAppend(model, argument))
			{
				results.AppendError(this, argument, message, messageVerbose, warningLevel, verboseMessageTemplate: AnalyzerResources.V3156MessageVerbose);
				_argumentsThatWereAppend.Add(argument);
			}
		}

		/// <summary>
		/// Both the call and the callee Site must yield names. The report points to the argument
		/// and to the Site, and gives no explicit warning level.
		/// </summary>
		private void AppendErrorInterProcedural(SemanticModelAdapter model, ExpressionSyntax argument, SyntaxNode useInNode, SyntaxNode useInNodeInterProc, AnalysisResults results, int index)
		{
			var (methodOrConstructorName, nodeType) = GetMethodOrConstructorNameAndType(useInNode);
			var (methodOrConstructorNameInterProc, nodeTypeInterProc) = GetMethodOrConstructorNameAndType(useInNodeInterProc);
			if (methodOrConstructorName == null || methodOrConstructorNameInterProc == null)
				return;

			var message = string.Format(AnalyzerResources.V3156MessageInterProcedural,
				SyntaxNodeUtils.GetIndexNumberAsString(index + 1),
				methodOrConstructorName,
				nodeType,
				methodOrConstructorNameInterProc,
				nodeTypeInterProc);
			
			var messageVerbose = IsNullExpression(argument)
				? string.Empty
				: string.Format(AnalyzerResources.V3156MessageInterProceduralVerbose,
					SyntaxNodeUtils.GetIndexNumberAsString(index + 1),
					methodOrConstructorName,
					nodeType,
					methodOrConstructorNameInterProc,
					nodeTypeInterProc,
					argument.GetNormalizedText());

			var location = new List<SourceFilePosition>() {argument.GetPosition(), useInNodeInterProc.GetPosition()};

			if (!NodeWasAppend(model, argument))
			{
				results.AppendError(this, location, message, messageVerbose, verboseMessageTemplate: AnalyzerResources.V3156MessageInterProceduralVerbose);
				_argumentsThatWereAppend.Add(argument);
			}
		}

		/// <summary>
		/// Nodes are compared with CompareByValueAlways, so different nodes that refer to the same
		/// variable count as a match.
		/// </summary>
		private bool NodeWasAppend(SemanticModelAdapter model, SyntaxNode node)
		{
			foreach (var appendNode in _argumentsThatWereAppend)
			{
				if (SyntaxNodeUtils.AreNodesTheSameVariable(model, node, appendNode,
					SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
					return true;
			}

			return false;
		}

		/// <summary>
		/// For example, a.B(x) and x?.B() both give ("B", "method"), and new C(y) gives ("C",
		/// "constructor"). Other callee shapes give a null name, which stops the report.
		/// </summary>
		private static (string, string) GetMethodOrConstructorNameAndType(SyntaxNode node)
		{
			if (node is InvocationExpressionSyntax invocationExpressionSyntax)
			{
				var identifier = invocationExpressionSyntax.Expression switch
				{
					IdentifierNameSyntax identifierNameSyntax => identifierNameSyntax.GetNormalizedText(),
					MemberAccessExpressionSyntax memberAccessSyntax => memberAccessSyntax.Name.GetNormalizedText(),
					MemberBindingExpressionSyntax memberBindingExpressionSyntax => memberBindingExpressionSyntax.Name
						.GetNormalizedText(),
					_ => null
				};
				return (identifier, "method");
			}

			if (node is ObjectCreationExpressionSyntax objectCreationExpressionSyntax)
			{
				var typeStr = objectCreationExpressionSyntax.Type.GetNormalizedText();
				return (typeStr, "constructor");
			}
			return (null, null);
		}
		
		/// <summary>
		/// Unlike IsDirectNull, this check uses only the syntax kind and ignores the type, so
		/// default(int) also counts here.
		/// </summary>
		private bool IsNullExpression(ExpressionSyntax argument)
		{
			return argument.IsKindEqual(SyntaxKind.NullLiteralExpression,
					SyntaxKind.DefaultLiteralExpression,
					SyntaxKind.DefaultExpression);
		}
	}
}
