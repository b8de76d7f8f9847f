/*
 * Shared engine for taint rules: visited calls, constructor calls and property assignments are
 * checked for tainted data reaching a sink, unless they sit inside test-marked code, and each
 * finding is written to the analysis results. Calls and constructions with a rule-library
 * annotation have their selected arguments checked directly. Calls without one, and assignments to
 * non-sink properties declared in source, go through per-argument interprocedural substitution of
 * taint info from virtual values. Both paths meet in IsValueInfected, which accepts a value only
 * if its taint annotation is not judged sanitized. They also meet in the private AppendError,
 * which builds positions, level, CWE id and message text before calling the overridable
 * AppendError. Subclasses supply the sink tests, the sanitizer test, the CWE choice and all
 * message texts through the abstract members.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace BelraVex.ObmeRix.Rules.Base
{
	/// <summary>
	/// Base class for TaintError-related rules.
	/// </summary>
	public abstract class TaintRuleBase :
		IRuleInfo,
		IVisitInvocationExpressionRule,
		IVisitObjectCreationExpressionRule,
		IVisitAssignmentExpressionRule
	{
#region Abstract

		/// <summary>
		/// Decides whether an annotated property is itself a sink; CheckTaintSink calls it for the
		/// assigned property and for each owning property reached through a property-to-object
		/// relation.
		/// </summary>
		protected abstract bool IsPropertyAttackTarget(
			CSharpPropertyAnnotation annotation
		);

		/// <summary>
		/// Event type handed to TaintRoom.TrySubstituteInterproceduralTaintInfo for every argument
		/// of an unannotated call or assignment.
		/// </summary>
		protected abstract UtilizationEventType GetAttackTargetUtilizationEventType();

		/// <summary>
		/// Filters the rule-library argument annotations; only indices it accepts are checked in
		/// ApplyRuleLibMethodInvocation.
		/// </summary>
		protected abstract bool IsArgAttackTarget(
			CSharpMethodArgumentAnnotation annotation
		);

		/// <summary>
		/// Replacement verbose format used only when a direct finding's reported infector
		/// expression is a plain identifier.
		/// </summary>
		protected abstract string GetFormatMessageForVariable(uint cweId);


		/// <param name="infector">A node, that supposedly infected the target. May or may not target itself.</param>
		/// <param name="interprocInfo">Relevant nodes, acquired during the interprocedural analysis.</param>
		protected abstract uint GetCWEId(
			ExpressionSyntax infector,
			[NotNull] SemanticModelAdapter model,
			(
				SyntaxNode innerNode,
				SyntaxNode infectionSource,
				int argIndex
			) interprocInfo = default,
			ExpressionSyntax previousInfector = null
		);

		/// <summary>
		/// An annotation this returns true for is treated as clean by IsValueInfected, so no
		/// finding is produced from it.
		/// </summary>
		protected abstract bool IsValueSanitized(
			TaintAnnotation annotation
		);

		/// <summary>
		/// Message for a direct finding; GetMessages calls it only when the infector text is not
		/// blank.
		/// </summary>
		protected abstract MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId);
		/// <summary>
		/// Property-assignment message for interprocedural findings when infector text exists; the
		/// WithoutInfector variant is used when that text is null.
		/// </summary>
		protected abstract MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(
			ExpressionSyntax property, string infectorStr
		);
		protected abstract MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property
		);

		/// <summary>
		/// Interprocedural call message; methodKindStr is "constructor" or "method", and the index
		/// string comes from the 1-based argument position.
		/// </summary>
		protected abstract MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
			string methodKindStr, string indexNumberAsString, uint cweId
		);

		protected abstract MessageInfo CreateInterproceduralMessageInfoWithInfector(
			string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId
		);

		/// <summary>
		/// Fallback text used when the chosen message builder left the MessageInfo at its default.
		/// </summary>
		protected abstract string GetDefaultMessage(uint cweId);

#endregion

#region Common

		/// <summary>
		/// Zero value for a CWE id that could not be determined.
		/// </summary>
		protected const uint CWEIndeterminate = 0;

		public abstract string ErrorCode { get; }
		public abstract uint Level { get; }
		public abstract uint CWEId { get; }

		/// <inheritdoc cref="IRuleInfo.AnalyzerType"/>
		public abstract EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType { get; }

		/// <summary>
		/// Keeps both texts as unformatted formats plus one shared argument array, and formats them
		/// with string.Format on every property read.
		/// </summary>
		protected struct MessageInfo
		{
			private readonly object[] _messageFormatArguments;
			private readonly String _messageFormat;
			private string _verboseMessageFormat;

			/// <summary>
			/// A blank format yields an empty string here, while a blank verbose format yields null
			/// below.
			/// </summary>
			public string Message =>
				String.IsNullOrWhiteSpace(_messageFormat)
					? String.Empty
					: string.Format(_messageFormat, _messageFormatArguments);

			public string VerboseMessage =>
				String.IsNullOrWhiteSpace(_verboseMessageFormat)
					? null
					: String.Format(_verboseMessageFormat, _messageFormatArguments);

			/// <summary>
			/// Settable so that AppendError can swap in the variable-specific verbose format after
			/// the messages are built.
			/// </summary>
			public string VerboseMessageFormat { get => _verboseMessageFormat; set => _verboseMessageFormat = value; }

			/// <summary>
			/// Leaves the verbose format null, so VerboseMessage is null and the variable special
			/// case in AppendError skips messages made this way, such as the default fallback.
			/// </summary>
			public MessageInfo(string messageFormat, params object[] messageFormatArguments) :
				this(
					messageFormat, null,
					messageFormatArguments
				) { }

			public MessageInfo(string messageFormat, string verboseMessageFormat,
				params object[] messageFormatArguments)
			{
				_messageFormat = messageFormat;
				_verboseMessageFormat = verboseMessageFormat;
				_messageFormatArguments = messageFormatArguments;
			}
		}

		/// <inheritdoc cref="IVisitInvocationExpressionRule.VisitInvocationExpression"/>
		public void VisitInvocationExpression(
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfo visitInfo,
			[NotNull] InvocationExpressionSyntax node,
			[NotNull] AnalysisResults results)
		{
			if (CheckExceptionsOnVisit(model, visitInfo, node, results))
				return;

			// A rule-library annotation means the callee's argument contract is known, so
			// arguments are checked directly; otherwise the callee is analysed through virtual
			// values.
			var annotation = model.GetMethodAnnotation(node);
			if (annotation != null)
				ApplyRuleLibMethodInvocation(node, annotation.Arguments, model, visitInfo, results);
			else
				ApplyRuleInterprocedural(node, model, visitInfo, results);
		}

		/// <inheritdoc cref="IVisitObjectCreationExpressionRule.VisitObjectCreationExpression"/>
		public void VisitObjectCreationExpression(
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfo visitInfo,
			[NotNull] ObjectCreationExpressionSyntax node,
			[NotNull] AnalysisResults results)
		{
			if (CheckExceptionsOnVisit(model, visitInfo, node, results))
				return;

			// Same split as for invocations, using the constructor's annotation.
			var annotation = model.GetObjectCreationAnnotation(node);
			if (annotation != null)
				ApplyRuleLibMethodInvocation(node, annotation.Arguments, model, visitInfo, results);
			else
				ApplyRuleInterprocedural(node, model, visitInfo, results);
		}

		/// <inheritdoc cref="IVisitAssignmentExpressionRule.VisitAssignmentExpression"/>
		public void VisitAssignmentExpression(
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfo visitInfo,
			[NotNull] AssignmentExpressionSyntax node,
			[NotNull] AnalysisResults results)
		{
			// Only plain = and += are checked; every other assignment kind returns at once.
			if (!node.IsKind(SyntaxKind.SimpleAssignmentExpression) &&
			    !node.IsKind(SyntaxKind.AddAssignmentExpression))
				return;

			if (CheckExceptionsOnVisit(model, visitInfo, node, results))
				return;

			// An assignment whose left side does not resolve to a property produces no finding.
			if (model.TryGetSymbol(node.Left, out IPropertySymbol symb))
			{
				var annotation = model.GetPropertyAnnotation(symb);
				// A sink property has its right-hand value tested directly; otherwise, a property
				// with source declarations is analysed interprocedurally as for an unannotated
				// call, and metadata-only properties are ignored.
				if (annotation != null && CheckTaintSink(model, annotation, node.Left))
					AppendErrorIfExprInfected(node.Right, model, visitInfo, results);
				else if (symb.DeclaringSyntaxReferences.Length > 0)
					ApplyRuleInterprocedural(node, model, visitInfo, results);
			}
		}

		/// <summary>
		/// Walks outward along member accesses: for a.B.Query, if Query's annotation is not a sink
		/// but relates property to object, the property B behind a.B is checked next.
		/// </summary>
		private bool CheckTaintSink(
			SemanticModelAdapter model,
			CSharpPropertyAnnotation curAnnotation,
			ExpressionSyntax expression)
		{
			// If some property is a target, then the object, whose property it is, might not be the one.
			// E.g., in the sample below, Query property is a target, but the database might not be
			//
			// QueryBuilder queryBuilder = new QueryBuilder();
			// queryBuilder.Query = "..." // Error!
			//
			// class QueryBuilder
			// {
			//     [Attacks]
			//     public string Query
			//     {
			//         set { ... }
			//     }
			// }

			while (true)
			{
				if (IsPropertyAttackTarget(curAnnotation))
					return true;
				// The walk ends with false when there is no relation, the expression is not a
				// member access, the owner is not a property, or the owner has no annotation.
				if (!curAnnotation.IsPropertyToObjectTaintRelation ||
				    expression is not MemberAccessExpressionSyntax relationSyntax ||
				    !model.TryGetSymbol(relationSyntax.Expression, out IPropertySymbol symb)
				) break;
				curAnnotation = model.GetPropertyAnnotation(symb);
				if (curAnnotation == null)
					break;
				expression = relationSyntax.Expression;
			}

			return false;
		}

		/// <summary>
		/// Default exclusion is any expression inside test-marked code; overrides can add further
		/// cases.
		/// </summary>
		protected virtual bool CheckExceptionsOnVisit(SemanticModelAdapter model, VisitInfo visitInfo,
			ExpressionSyntax expression, AnalysisResults results)
		{
			return expression.IsInsideUnitTestMarked(model);
		}

#endregion

#region Interprocedural

		/// <summary>
		/// Asks TaintRoom, per argument, for taint info substituted from the callee, and reports
		/// each argument that comes out infected together with the call and its index.
		/// </summary>
		private void ApplyRuleInterprocedural(
			[NotNull] ExpressionSyntax invocation,
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfo visitInfo,
			[NotNull] AnalysisResults results)
		{
			var arguments = invocation.GetArgumentExpressions(model);
			// With no arguments nothing can carry taint in, so the virtual-values finder is never
			// created.
			if (arguments.Count == 0)
				return;

			var virtualValuesFinder = VirtualValuesFinder.Create(
				model,
				visitInfo.ParentContainer,
				invocation,
				visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken
			);

			var utilizationEventType = GetAttackTargetUtilizationEventType();
			// One container for the whole invocation is shared by all argument iterations.
			var vvContainer = virtualValuesFinder.GetVirtualValuesContainer(invocation);
			for (int ind = 0; ind < arguments.Count; ++ind)
			{
				var argument = arguments[ind];

				if (!TaintRoom.TrySubstituteInterproceduralTaintInfo(
					    invocation, argument, utilizationEventType,
					    model, visitInfo, vvContainer,
					    out var substitutedInfo
				    ))
					continue;

				// Item1 is the value that infected the argument, Item2 the sanitizing event whose
				// site becomes the interprocedural site, and Item3 the value tested for infection.
				var infectorValue = substitutedInfo.Item1;
				var sanitizingEvent = substitutedInfo.Item2;
				var infectedValue = substitutedInfo.Item3;

				if (!IsValueInfected(infectedValue, out var infectionSource))
					continue;

				// The reported source is the site from the infector value's annotation, not the
				// infection source found just above; an argument without such a site is skipped.
				var sourcePosition =
					infectorValue
						.GetTaintAnnotation()
						?.Site;

				if (sourcePosition is null)
					continue;

				// The tuple marks the finding as interprocedural; ind is zero-based, so the first
				// argument passes 0, but the non-null invocation still sets the flag.
				AppendError(
					argument,
					sourcePosition,
					model,
					visitInfo.ParentContainer,
					results,
					(invocation, sanitizingEvent.Site, ind)
				);
			}
		}

#endregion

#region Rule Library

		/// <summary>
		/// Reads each selected argument's reference virtual value in the current container and
		/// reports the infected ones.
		/// </summary>
		private void ApplyRuleLibMethodInvocation(
			[NotNull] ExpressionSyntax invocationNode,
			[NotNull] List<CSharpMethodArgumentAnnotation> argsAnnotations,
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfo visitInfo,
			[NotNull] AnalysisResults results)
		{
			if (argsAnnotations == null)
				return;

			var arguments = invocationNode.GetArgumentExpressions(model, false);
			foreach (int ind in SyntaxNodeUtils.GetAnnotatedArgsIndices(
				arguments, argsAnnotations,
				IsArgAttackTarget, out var shouldIgnoreArgsAfter
			))
			{
				// An index past the last supplied argument ends the whole loop, not just this
				// index.
				if (ind >= arguments.Count)
					return;

				var argument = arguments[ind];
				var argRefValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, argument);
				if (IsValueInfected(argRefValue, out var infectionSource))
				{
					AppendError(argument, infectionSource, model, visitInfo.ParentContainer, results);
					// After an infected argument is reported, the loop stops once its index has
					// reached shouldIgnoreArgsAfter; with a value of 1, an infected index 0 lets
					// it go on, while an infected index 2 ends it.
					if (shouldIgnoreArgsAfter.HasValue && shouldIgnoreArgsAfter.Value <= ind)
						return;
				}
			}
		}

#endregion

#region Common

		/// <summary>
		/// Direct path for a sink property: the right-hand side is reported when its reference
		/// value is infected.
		/// </summary>
		private void AppendErrorIfExprInfected(
			[NotNull] ExpressionSyntax infector,
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfo visitInfo,
			[NotNull] AnalysisResults results)
		{
			var propertyAssignRefValue =
				VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, infector);

			if (IsValueInfected(propertyAssignRefValue, out var infectionSource))
				AppendError(infector, infectionSource, model, visitInfo.ParentContainer, results);
		}

		/// <summary>
		/// Builds and emits one finding: it runs the exclusion hook, looks for a propagating
		/// expression, picks direct or interprocedural positions and messages, applies the fallback
		/// and the variable case, then calls the overridable AppendError.
		/// </summary>
		private void AppendError(
			ExpressionSyntax infector,
			SyntaxNode infectionSource,
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfoContainer container,
			[NotNull] AnalysisResults results,
			(
				SyntaxNode innerNode,
				SyntaxNode infectionSource,
				int argIndex
			) interprocInfo = default)
		{
			if (CheckExceptionsBeforeAppendError(infector, infectionSource, model, container, results, interprocInfo))
				return;

			string infectorStr;
			ExpressionSyntax propagater = null;
			var info = interprocInfo;
			// The default tuple (null, null, 0) marks a direct finding; any non-default member
			// marks an interprocedural one.
			var isInterprocedural =
				info.innerNode != null || info.infectionSource != null || info.argIndex != 0;
			// TaintRoom searches the infector for an expression whose value IsValueInfected
			// accepts; that expression is the propagater.
			if (TaintRoom.TryGetInfectorFromExpression(
				    model, container, infector,
				    refValue => IsValueInfected(refValue, out _),
				    out propagater
			    ))
			{
				infectorStr = isInterprocedural // interprocedural overrides original propagater, because
					// original purpose was to find propagater inside the called subroutine
					? GetInfectorStringRepresentation(infector)
					: GetInfectorStringRepresentation(propagater);

				// When the search returns the infector itself, propagater is cleared, so later
				// steps and previousInfector overrides see only a distinct inner expression.
				if (ReferenceEquals(propagater, infector))
					propagater = null;
			}
			else
			{
				infectorStr = GetInfectorStringRepresentation(infector);
			}

			// Level and CWE id are computed first because the message builders take the CWE id.
			uint level = GetWarningLevel(infector, infectionSource, model, container, interprocInfo);
			uint cweId = GetCWEId(infector, model, interprocInfo, propagater);
			IEnumerable<SourceFilePosition> positions;

			MessageInfo messages;

			if (isInterprocedural)
			{
				// Default order: the argument, the sanitizing-event site, then the source site
				// from the infector's annotation.
				positions =
					GetNodesArrayForPositionsInterprocedural(infector, interprocInfo.infectionSource, infectionSource, propagater)
						.Select(node => node.GetPosition());

				messages = GetInterproceduralMessages(
					model, infectorStr, cweId, interprocInfo.innerNode, interprocInfo.argIndex
				);
			}
			else
			{
				positions =
					GetNodesArrayForPositions(infector, infectionSource, propagater).Select(node => node.GetPosition());

				messages = GetMessages(infectorStr, cweId);
			}

			// GetMessages may not return valid messages; fallback to default messages
			if (messages.IsEqualsDefault())
			{
				// Reached, for example, when GetMessages got blank infector text or
				// GetInterproceduralMessages matched no branch; the fallback has no verbose
				// format, so the variable case below leaves it alone.
				messages = new MessageInfo(GetDefaultMessage(cweId));
			}

			// special case for infectors-variables
			var infectorExpr = propagater ?? infector;
			// The propagater, when found, is the expression tested; a direct finding whose
			// infector is identifier x gets the variable-specific verbose format, while the short
			// message stays as built.
			if (!isInterprocedural &&
			    infectorExpr is IdentifierNameSyntax &&
			    messages.VerboseMessageFormat != null)
			{
				messages.VerboseMessageFormat = GetFormatMessageForVariable(cweId);
			}

			AppendError(messages, level, cweId, positions, results);
		}

		/// <summary>
		/// Overrides can use previousInfector, which the default ignores; entries may be null, as
		/// the ItemCanBeNull attribute declares.
		/// </summary>
		[NotNull, ItemCanBeNull, UsedImplicitly]
		protected virtual SyntaxNode[] GetNodesArrayForPositionsInterprocedural(
			ExpressionSyntax infector,
			SyntaxNode interprocSite, SyntaxNode infectionSource,
			ExpressionSyntax previousInfector = null
		)
		{
			return new[] { infector, interprocSite, infectionSource };
		}

		/// <param name="infector">A node, that supposedly infected the target. May or may not target itself.</param>
		/// <param name="infectionSource">Assumed to be infection source, or in arithmetic rule - overflow site.</param>
		protected virtual SyntaxNode[] GetNodesArrayForPositions(
			ExpressionSyntax infector, SyntaxNode infectionSource,
			ExpressionSyntax previousInfector = null
		)
		{
			// Default direct positions are the infector, then the infection source;
			// previousInfector is ignored here.
			return new[] { infector, infectionSource };
		}

		/// <summary>
		/// The default level depends only on the infection source, computed by TaintRoom under the
		/// walker's timeout token; the other parameters exist for overrides.
		/// </summary>
		protected virtual uint GetWarningLevel(
			ExpressionSyntax infector,
			SyntaxNode infectionSource,
			SemanticModelAdapter model,
			VisitInfoContainer container,
			(
				SyntaxNode innerNode,
				SyntaxNode infectionSource,
				int argIndex
			) interprocInfo)
		{
			return TaintRoom.GetWarningLevel(model, infectionSource, 1, container.Walker.TimeoutAndGlobalCancellationToken);
		}

		protected virtual bool CheckExceptionsBeforeAppendError(
			[NotNull] ExpressionSyntax infector,
			[NotNull] SyntaxNode infectionSource,
			[NotNull] SemanticModelAdapter model,
			[NotNull] VisitInfoContainer container,
			[NotNull] AnalysisResults results,
			(
				SyntaxNode innerNode,
				SyntaxNode infectionSource,
				int argIndex
			) interprocInfo)
		{
			// For a direct finding innerNode is null, so TaintRoom gets no call site to weigh as a
			// sanitizing site.
			SyntaxNode potentialSanitizingSite = interprocInfo.innerNode;
			// True suppresses the finding before any message is built.
			if (TaintRoom.IsParamBasedWarnMayBeReduced(infectionSource, potentialSanitizingSite, model, results))
				return true;

			return false;
		}

		/// <summary>
		/// Final step for every finding; reading Message and VerboseMessage here is where the
		/// formats are applied.
		/// </summary>
		protected virtual void AppendError(
			MessageInfo messageInfo,
			uint level,
			uint cwe,
			[NotNull] IEnumerable<SourceFilePosition> positions,
			[NotNull] AnalysisResults results)
		{
			results.AppendError(
				this,
				positions,
				messageInfo.Message,
				messageInfo.VerboseMessage,
				level,
				cwe,
				messageInfo.VerboseMessageFormat
			);
		}

		/// <summary>
		/// A value counts as infected only when it is non-null, has a taint annotation that the
		/// subclass does not judge sanitized, and that annotation has a site, which is returned as
		/// the infection source.
		/// </summary>
		private bool IsValueInfected(
			ReferenceVirtualValue virtualValue,
			out SyntaxNode infectionSource
		)
		{
			infectionSource = null;
			var taintAnnotation = virtualValue?.GetTaintAnnotation();
			if (taintAnnotation is not null && !IsValueSanitized(taintAnnotation))
				infectionSource = taintAnnotation.Site;

			return infectionSource is not null;
		}

		[CanBeNull]
		private static string GetInfectorStringRepresentation(SyntaxNode infector)
		{
			// Only names, member and element accesses, conditional accesses and invocations get
			// text; for a literal or a + b this returns null, so a direct finding falls back to
			// the default message and an interprocedural one uses a WithoutInfector variant.
			var shouldBeNamed =
				infector.IsKind(SyntaxKind.IdentifierName) ||
				infector.IsKind(SyntaxKind.SimpleMemberAccessExpression) ||
				infector.IsKind(SyntaxKind.ConditionalAccessExpression) ||
				infector.IsKind(SyntaxKind.ElementAccessExpression) ||
				infector.IsKind(SyntaxKind.InvocationExpression);
			return shouldBeNamed ? infector.GetNormalizedText() : null;
		}

		private MessageInfo GetMessages(string infectorStr, uint cweId)
		{
			return
				string.IsNullOrWhiteSpace(infectorStr)
					? default
					: CreateBasicMessageInfo(infectorStr, cweId);
		}

		/// <summary>
		/// Chooses the message by what the interprocedural site is: a property assignment, a
		/// constructor call or a method call; any other site leaves the default struct, which
		/// AppendError replaces.
		/// </summary>
		private MessageInfo GetInterproceduralMessages(
			SemanticModelAdapter model, string infectorStr, uint cweId,
			SyntaxNode interproceduralInvocation, int argIndex
		)
		{
			var messageInfo = new MessageInfo();
			if (interproceduralInvocation is AssignmentExpressionSyntax assignment &&
			    model.GetSymbol(assignment.Left)?.Kind == SymbolKind.Property)
			{
				messageInfo = CreateInterproceduralPropertyMessageInfo(assignment.Left, infectorStr);
			}
			else
			{
				string methodKindStr = null;
				if (interproceduralInvocation is ObjectCreationExpressionSyntax)
					methodKindStr = "constructor";
				else if (interproceduralInvocation is InvocationExpressionSyntax)
					methodKindStr = "method";

				// argIndex is zero-based, so the index string is built from argIndex + 1, and the
				// first argument becomes 1.
				if (methodKindStr != null)
					messageInfo = CreateInterproceduralMessageInfo(
						methodKindStr, SyntaxNodeUtils.GetIndexNumberAsString(argIndex + 1), infectorStr, cweId
					);
			}

			return messageInfo;
		}

		private MessageInfo CreateInterproceduralPropertyMessageInfo(ExpressionSyntax property, string infectorStr)
		{
			// Only null, not blank, infector text selects the variant that names just the
			// property.
			if (infectorStr == null)
				return CreateInterproceduralPropertyMessageInfoWithoutInfector(property);
			return CreateInterproceduralPropertyMessageInfoWithInfector(property, infectorStr);
		}

		private MessageInfo CreateInterproceduralMessageInfo(
			string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId
		)
		{
			if (infectorStr == null)
				return CreateInterproceduralMessageInfoWithoutInfector(methodKindStr, indexNumberAsString, cweId);
			return CreateInterproceduralMessageInfoWithInfector(
				methodKindStr, indexNumberAsString, infectorStr, cweId
			);
		}
#endregion
	}
}
