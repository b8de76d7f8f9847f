/*
 * Reports calls whose return value is discarded even though the same method's result is used at
 * nearly all of its other calls. VisitCompilationUnit clears the per-file caches and works out,
 * for each return-value kind, what share of the file's calls discard their result. VisitBlock
 * records the outermost method, property, constructor or destructor body and clears that state
 * after the body is visited. VisitInvocationExpression runs a chain of filters, then a per-method
 * used/unused count, and reports. MethodReturnValueIsUsed stores a three-state answer for each
 * invocation, which every step reuses. _unusedRatioForFile is read by direct key lookup, so
 * VisitCompilationUnit must run before any invocation is visited.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Newtonsoft.Json;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Rules.RulesUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
#nullable disable

namespace BelraVex.ObmeRix.Analyzer.Rules;

/// <inheritdoc/>
public class V3201CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitCompilationUnitRule, IVisitBlockRule
{
	/// <summary>
	/// Error code identifier.
	/// </summary>
	public const string errorCode = "V3201";

	/// <inheritdoc/>
	public string ErrorCode => errorCode;

	/// <inheritdoc/>
	public uint Level => 3;
	/// <inheritdoc/>
	 public uint CWEId => 0;
	 
	 /// <inheritdoc/>
	 public AnalyzerType AnalyzerType => AnalyzerType.Csharp;

	 /// <summary>
	 /// A method is reported only when at most this share of its counted calls discard the result;
	 /// one discarded call among ten gives exactly 0.1 and still qualifies.
	 /// </summary>
	 private const float MAX_RATIO_OF_UNUSED_RETURN_FOR_METHOD = 0.1f;
	 /// <summary>
	 /// Calls count as near each other when one ends at most this many lines before the other
	 /// begins.
	 /// </summary>
	 private const int NEAR_RADIUS_IN_LINES = 30;
	 /// <summary>
	 /// Reports stop for a return kind whose share of discarded calls in the file is above this. It
	 /// is also the targetRatio passed to CalculateGlobalUnusedRatio, so a kind with fewer than
	 /// four counted calls gets ratio 0.
	 /// </summary>
	 private const float MAX_RATIO_OF_UNUSED_RETURN_FOR_RETURN_KIND = 0.3f;
	 /// <summary>
	 /// While a root body with this many descendant statements or fewer is being visited, no
	 /// invocation in it is reported.
	 /// </summary>
	 private const int MIN_NUM_OF_STATEMENTS_IN_FUNC_BLOCK = 5;

	 /// <summary>
	 /// Outermost function body being visited, or null; it is used for the nearby-call check and
	 /// the isMethodless test.
	 /// </summary>
	 private SyntaxNode? _rootBlock = null;
	 /// <summary>
	 /// Invocations in _rootBlock with their start and end lines, built lazily by
	 /// GetKindOfNearestMethodReturns and cleared together with _rootBlock.
	 /// </summary>
	 private (InvocationExpressionSyntax caller, int lidBegin, int lineEnd)[]? _rootBlockInvocations = null;

	 /// <summary>
	 /// Each lowercased part of the called method's name is compared with these entries using array
	 /// Contains, so a part must equal an entry exactly.
	 /// </summary>
	 private string[] _ignoreIfMethodNameContainsThese =
	 [
		 "configure", "add", "update", "set", "resolve", "pop", "remove", "append", "execute",
		"invoke", "insert", "test", "read", "next", "move", "trigger", "dequeue", "on", "throws",
		"handle", "open", "accept", "register", "visit", "expect", "apply"
	 ];

	private string[] _ignoreIfReceiverNameContainsThese = [ "reader"];

	/// <summary>
	/// Only the first qualifying body is taken while _rootBlock is null, so nested blocks and
	/// lambda bodies never replace it. The AfterNodeVisit handler resets all three fields once that
	/// body has been visited.
	/// </summary>
	public void VisitBlock(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
	{
		if (_rootBlock is null)
		{
			if (node.Parent is MethodDeclarationSyntax or PropertyDeclarationSyntax or ConstructorDeclarationSyntax or DestructorDeclarationSyntax)
			{
				_rootBlock = node;
				// Counts every statement nested anywhere under the body, not only its direct
				// children; the block itself is not included.
				_numOfStatementsInFuncBlock = node.DescendantNodes().OfType<StatementSyntax>().Count();
				visitInfo.AfterNodeVisit += (_, _) =>
				{
					_rootBlock = null;
					_rootBlockInvocations = null;
					_numOfStatementsInFuncBlock = -1;
				};
			}
		}
	}

	 /// <summary>
	 /// Per-method verdict from VisitInvocationExpression; true means the result is normally used,
	 /// so discarding it is reported.
	 /// </summary>
	 Dictionary<IMethodSymbol, bool> _returnValueIsNeedUse = new();
	 /// <summary>
	 /// Memo for MethodReturnValueIsUsed, keyed by invocation node; cleared for each compilation
	 /// unit.
	 /// </summary>
	 Dictionary<InvocationExpressionSyntax, (bool? isUsed, bool hasAwait, bool hasComment, bool hasRefOrOut)> _callerReturnValueIsUsed = new();
	 /// <summary>
	 /// Discard ratio per ReturnValueKind for the current file, as produced by
	 /// CalculateGlobalUnusedRatio.
	 /// </summary>
	 Dictionary<ReturnValueKind, float> _unusedRatioForFile = new();
    /// <summary>
    /// -1 means no root body is active, which disables the small-body skip.
    /// </summary>
    private int _numOfStatementsInFuncBlock = -1;

    public void VisitCompilationUnit(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, CompilationUnitSyntax node, AnalysisResults results)
	{
		_callerReturnValueIsUsed.Clear();
		_returnValueIsNeedUse.Clear();

		_unusedRatioForFile = CalculateGlobalUnusedRatio(model, null, MAX_RATIO_OF_UNUSED_RETURN_FOR_RETURN_KIND);
	}

	/// <summary>
	/// For each kind, the ratio is the number of discarded calls divided by discarded plus used
	/// calls, rounded to two places. Calls whose usage is undetermined (null) count toward neither
	/// total. When count times targetRatio is below 1 the ratio is forced to 0. Example with
	/// targetRatio 0.3: 2 discarded and 8 used gives 10 * 0.3 = 3, so the ratio is 0.2.
	/// </summary>
	private Dictionary<ReturnValueKind, float>
		CalculateGlobalUnusedRatio(SemanticModelAdapter model, SyntaxNode? declarationNode, float targetRatio)
	{
		var ratios = new Dictionary<ReturnValueKind, float>();

		var callers = CallersFindingUtils.GetFilteredCallers(model, SymbolKind.Method, declarationNode);
		var unusedReturnValue = new Dictionary<ReturnValueKind, float>();
		var allUsageCounter = new Dictionary<ReturnValueKind, float>();

		// Both counters get a zero entry for every kind so the increments and the final loop never
		// miss a key.
		var kinds = Enum.GetValues(typeof(ReturnValueKind)).Cast<ReturnValueKind>();
		foreach (var kind in kinds)
		{
			unusedReturnValue.Add(kind, 0);
			allUsageCounter.Add(kind, 0);
		}

		foreach (var callerPair in callers)
		{
			var m = callerPair.Key as IMethodSymbol;
			if (m!.ReturnsVoid ||
				DefineReturnType(m, out ReturnValueKind returnValueKind, out bool isTask) is not { } returnType)
				continue;

			foreach (var reference in callerPair.Value)
			{
				if (reference.GetSyntax() is not InvocationExpressionSyntax invocation)
					continue;

				bool? isUsed = MethodReturnValueIsUsed(invocation, model, isTask && returnValueKind == ReturnValueKind.Task, out var hasAwait);
				// A discarded, un-awaited call to a Task-returning method is counted under Task
				// rather than under the kind of the task's result.
				ReturnValueKind kind = isUsed == false && isTask && !hasAwait ? ReturnValueKind.Task : returnValueKind;
				if (isUsed is false)
					unusedReturnValue[kind]++;
				else if (isUsed is true)
					allUsageCounter[kind]++;
			}
		}

		foreach (var kind in kinds)
		{
			var a = unusedReturnValue[kind] + allUsageCounter[kind];
			if (a * targetRatio < 1)
				ratios[kind] = 0.0f;
			else
				ratios[kind] = a > 0 ? (float)Math.Round(unusedReturnValue[kind] / a, 2) : -1;
		}

		return ratios;
	}

	 /// <summary>
	 /// Task-like types are found by any base type whose full name starts with the Task type's
	 /// name. A generic with exactly one type argument is unwrapped, so the argument's type and
	 /// kind are returned with isTask true. Any other task type yields kind Task and the task type
	 /// itself.
	 /// </summary>
	 private ITypeSymbol? DefineReturnType(IMethodSymbol methodSymbol, out ReturnValueKind returnValueKind, out bool isTask)
	{
		isTask = false;

		var returnType = methodSymbol.ReturnType;
		if (returnType.GetAllBaseTypesAndSelf().Any(t => t.FullName().StartsWith(typeof(Task).FullName!)))
		{
			isTask = true;
			if (returnType is INamedTypeSymbol nType && nType.IsGenericType && nType.TypeArguments.Length == 1)
				returnType = nType.TypeArguments[0];
			else
			{
				returnValueKind = ReturnValueKind.Task;
				return returnType;
			}
		}

		// returnValueKind is set on every path because it is an out parameter.
		returnValueKind = GetReturnValueKind(returnType);
		return returnType;

		// Tests run in order and the first match wins. Object, char, string and boolean are
		// checked before the IsBaseType test, so they keep their own kinds even if IsBaseType
		// covers them.
		ReturnValueKind GetReturnValueKind(ITypeSymbol returnType)
		{
			SpecialType specType = returnType.SpecialType;

			if (returnType.TypeKind == TypeKind.Delegate)
				return ReturnValueKind.Delegate;

			if (returnType.TypeKind == TypeKind.Enum)
				return ReturnValueKind.Enum;

			var isBaseType = returnType.IsBaseType() || returnType.FullName() == typeof(string).FullName;
			if (specType == SpecialType.System_Object)
				return ReturnValueKind.Object;

			if (specType == SpecialType.System_Char)
				return ReturnValueKind.Char;

			if (specType == SpecialType.System_String)
				return ReturnValueKind.String;

			if (specType == SpecialType.System_Boolean)
				return ReturnValueKind.Boolean;

			if (isBaseType)
				return ReturnValueKind.Number;

			if (returnType.TypeKind == TypeKind.Interface)
				return ReturnValueKind.Interface;

			if (returnType.TypeKind == TypeKind.Struct || returnType.TypeKind == TypeKind.Class ||
				returnType.TypeKind == TypeKind.Array)
			{
				// Classes, structs and arrays with no SpecialType become ComplexType; those the
				// compiler knows as special types become SpecialComplexType.
				if (specType == SpecialType.None)
					return ReturnValueKind.ComplexType;

				return ReturnValueKind.SpecialComplexType;
			}

			return ReturnValueKind.Other;
		}
	}

	public void VisitInvocationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
	{
		// Skips calls inside small root bodies; when no root body is active the count is -1, so
		// this check does not apply.
		if (_numOfStatementsInFuncBlock >= 0 && _numOfStatementsInFuncBlock <= MIN_NUM_OF_STATEMENTS_IN_FUNC_BLOCK)
			return;

		if (!model.TryGetSymbol(node, out IMethodSymbol? method))
			return;

		// Only ordinary methods and delegate invocations with a non-void result are considered, so
		// constructors, operators, accessors and local functions are left out.
		if (method.ReturnsVoid || method.MethodKind != MethodKind.Ordinary && method.MethodKind != MethodKind.DelegateInvoke)
			return;

		var nameParts = method.Name.GetNameParts(true).Select(part => part.ToLower()).ToList();
		var receiverNameParts = method.ReceiverType is null
			? new List<string>()
			: method.ReceiverType.Name.GetNameParts(true).Select(part => part.ToLower()).ToList();
		if (nameParts.Any(_ignoreIfMethodNameContainsThese.Contains) || receiverNameParts.Any(_ignoreIfReceiverNameContainsThese.Contains))
			return;

		if (SyntaxNodeUtils.IsExternalModificationMethod(model, node) == true ||
			model.CheckMethodAnnotation(node, annotation => annotation.IsThreadSync) == true)
			return;

		ITypeSymbol? returnType = DefineReturnType(method, out ReturnValueKind returnValueKind, out bool isTask);
		bool? isUsed = MethodReturnValueIsUsed(node, model, returnValueKind == ReturnValueKind.Task, out bool hasAwait, out bool hasComment, out bool hasRefOrOut);
		// Continues only when the result is known to be discarded, no comment is next to the
		// statement and the method has no ref or out parameter.
		if (isUsed != false || hasComment || hasRefOrOut)
			return;

		returnValueKind = isTask && !hasAwait ? ReturnValueKind.Task : returnValueKind;
		// Stops if this kind is often discarded in the file (ratio above 0.3) or if the ratio is
		// negative.
		if (
			_unusedRatioForFile[returnValueKind] < 0
			|| _unusedRatioForFile[returnValueKind] > MAX_RATIO_OF_UNUSED_RETURN_FOR_RETURN_KIND
			)
			return;

		// Stops when a nearby call in the same body discards a result of the same kind, so groups
		// of similar discarded calls are not reported.
		if (_rootBlock is null || GetKindOfNearestMethodReturns(node, model).Contains(returnValueKind))
			return;

		// The verdict is cached per method symbol, so later calls to the same method reuse it
		// until the next compilation unit.
		if (!_returnValueIsNeedUse.ContainsKey(method))
		{
			var callers = CallersFindingUtils.GetCallers(node, model);
			float usedCounter = 0;
			float unusedCounter = 0;
			foreach (var callerRef in callers)
			{
				if (callerRef.GetSyntax() is not InvocationExpressionSyntax caller)
					continue;

				// For a generic return type, only callers whose resolved return type has the same
				// type arguments are counted; callers whose symbol cannot be resolved are skipped.
				if (returnType is INamedTypeSymbol nType && nType.TypeArguments.Any())
					if (model.GetModelAdapter(caller)?.TryGetSymbol(caller, out IMethodSymbol? callerRMethodSymbol) != true || (DefineReturnType(callerRMethodSymbol, out _, out _) is INamedTypeSymbol returnTypeCalleer && !nType.TypeArguments.SequenceEqual(returnTypeCalleer.TypeArguments)))
						continue;

				bool? isCallerUsed = MethodReturnValueIsUsed(caller, model, returnValueKind==ReturnValueKind.Task, out _);
				if (isCallerUsed is true)
					++usedCounter;
				else if (isCallerUsed is false)
				{
					// Any discarded call other than this node, or one nested inside it, ends
					// processing without caching a verdict, so nothing is reported for this call.
					if (!node.Contains(caller))
						return;
					++unusedCounter;
				}
			}

			// Example: this call discarded and nine others used gives 1 / 10 = 0.1, which is
			// within the limit, so the verdict is true. If nothing was counted, 0 / 0 is NaN, the
			// comparison is false, and the verdict is false.
			if ((float)Math.Round(unusedCounter / (usedCounter + unusedCounter), 2) <= MAX_RATIO_OF_UNUSED_RETURN_FOR_METHOD)
				_returnValueIsNeedUse.Add(method, true);
			else
				_returnValueIsNeedUse.Add(method, false);
		}

		if (_returnValueIsNeedUse[method])
		{
			var message = AnalyzerResources.V3201Message;
			var messageVerb = string.Format(AnalyzerResources.V3201MessageVerbose, method.Name);
			// The report points at the member name for a.M() and a?.M(), and at the whole call
			// expression otherwise.
			var expressionSyntax = ((node.Expression as MemberAccessExpressionSyntax)?.Name
				?? ((node.Expression as MemberBindingExpressionSyntax)?.Name ?? node.Expression));
			results.AppendError(this, expressionSyntax, message, messageVerb, verboseMessageTemplate: AnalyzerResources.V3201MessageVerbose);
		}
	}

    private HashSet<ReturnValueKind> GetKindOfNearestMethodReturns(InvocationExpressionSyntax node, SemanticModelAdapter model)
	{
        var res = new HashSet<ReturnValueKind>();

		if (_rootBlockInvocations is null)
		{
			_rootBlockInvocations = CallersFindingUtils
			.GetFilteredCallers(model, SymbolKind.Method, _rootBlock!)
			.Values
			.SelectMany(callers => callers)
			.Select(reference => reference.GetSyntax())
			.OfType<InvocationExpressionSyntax>()
			.Select(caller => (caller, caller.GetLineNumber(), caller.GetEndingLineNumber()))
			.ToArray();
		}

		var lidStartNode = node.GetLineNumber();
        var lineEndNode = node.GetEndingLineNumber();

		foreach (var invocation in _rootBlockInvocations!)
		{
			InvocationExpressionSyntax caller = invocation.caller;
			var lineStartCaller = invocation.lidBegin;
			var lineEndCaller = invocation.lineEnd;
			
            var dDelta = lidStartNode - lineEndCaller;
			var uDelta = lineStartCaller - lineEndNode;
			if (dDelta > 0 && dDelta <= NEAR_RADIUS_IN_LINES || uDelta > 0 && uDelta <= NEAR_RADIUS_IN_LINES)
			{
	            if (!model.TryGetSymbol(caller, out IMethodSymbol? method))
		            continue;
				if (method.ReturnsVoid)
					continue;

				var returnType = DefineReturnType(method, out ReturnValueKind returnValueKind, out bool isTask);
				bool? isUsed = MethodReturnValueIsUsed(caller, model, returnValueKind == ReturnValueKind.Task, out bool hasAwait);
				returnValueKind = isTask && !hasAwait ? ReturnValueKind.Task : returnValueKind;
				if (isUsed is false)
					res.Add(returnValueKind);
			}
		}
		return res;
	}

	 /// <summary>
	 /// Type parameters are replaced by their constraint types, so an unconstrained one relates to
	 /// nothing. Two types are related when their TypeKind matches and one equals the other or
	 /// appears among the other's base types and interfaces, with object excluded.
	 /// </summary>
	 private bool IsRelatedTypes(ITypeSymbol typeA, ITypeSymbol typeB)
	 {
		 if (typeA.TypeKind != typeB.TypeKind)
			 return false;

		ITypeSymbol[] a = typeA is ITypeParameterSymbol pa ? pa.ConstraintTypes.ToArray() : new[] { typeA };
		ITypeSymbol[] b = typeB is ITypeParameterSymbol pb ? pb.ConstraintTypes.ToArray() : new[] { typeB };

		foreach (var ta in a)
		{
			var set = ta.GetAllBaseTypesInterfacesAndSelf().Where(t => t.SpecialType != SpecialType.System_Object);
			foreach (var tb in b)
			{
				if (ta == tb || set.Contains(tb) || tb.GetAllBaseTypesInterfacesAndSelf().Where(t=>t.SpecialType != SpecialType.System_Object).Contains(ta))
					return true;
			}
		}

		 return false;
	 }

	 /// <returns>
	 /// <c>true</c> - return value is used for sure <br/>
	 /// <c>false</c> - return value isn't used for sure <br/>
	 /// <c>null</c> - cannot be determined
	 /// </returns>
	 private bool? MethodReturnValueIsUsed(InvocationExpressionSyntax invocation, SemanticModelAdapter model,
		 bool returnValueIsSimpleTask, out bool hasAwait, out bool hasComment, out bool hasRefOrOut)
	 {
		 if (_callerReturnValueIsUsed.TryGetValue(invocation, out var res))
		 {
			 hasAwait = res.hasAwait;
			 hasComment = res.hasComment;
			 hasRefOrOut = res.hasRefOrOut;
			 return res.isUsed;
		 }

		 bool? isUsed = MethodReturnValueIsUsed_Internal(invocation, model, returnValueIsSimpleTask, out hasAwait,
			 out hasComment, out hasRefOrOut);
		 _callerReturnValueIsUsed.Add(invocation, (isUsed, hasAwait, hasComment, hasRefOrOut));
		 return isUsed;
	 }

	 /// <summary>
	 /// Same lookup as the overload above, but it returns only hasAwait; the other flags are still
	 /// stored for later callers.
	 /// </summary>
	 private bool? MethodReturnValueIsUsed(InvocationExpressionSyntax invocation, SemanticModelAdapter model, bool returnValueIsSimpleTask, out bool hasAwait)
	 {
		 if (_callerReturnValueIsUsed.TryGetValue(invocation, out var res))
		 {
			 hasAwait = res.hasAwait;
			 return res.isUsed;
		 }

		 bool? isUsed = MethodReturnValueIsUsed_Internal(invocation, model, returnValueIsSimpleTask, out hasAwait, out bool hasComment, out bool hasRefOrOut);
		 _callerReturnValueIsUsed.Add(invocation, (isUsed, hasAwait, hasComment, hasRefOrOut));
		 return isUsed;
	 }

	 private static readonly SyntaxKind[] _commentTrivias = [ SyntaxKind.SingleLineCommentTrivia, SyntaxKind.MultiLineCommentTrivia,
		SyntaxKind.MultiLineDocumentationCommentTrivia, SyntaxKind.SingleLineDocumentationCommentTrivia ];

	 /// <summary>
	 /// Returns null for calls in unit tests, in assert arguments, on a type named Check, and where
	 /// a related method consumes the result. Otherwise it climbs parents up to the enclosing
	 /// statement: the first consuming construct met decides true, a discard name or a lambda
	 /// decides null, and a bare expression statement gives false. hasComment is set only in that
	 /// last case.
	 /// </summary>
	 private bool? MethodReturnValueIsUsed_Internal(InvocationExpressionSyntax methodNode, SemanticModelAdapter model,
		bool returnValueIsSimpleTask, out bool hasAwait, out bool hasComment, out bool hasRefOrOut)
	 {
		 hasComment = false;
		 hasAwait = false;
		 hasRefOrOut = false;

		 var node = methodNode.Parent;

		 if (!model.TryGetSymbol(methodNode, out IMethodSymbol? methodSymbol))
			 return null;

		 if (node!.IsInsideUnitTestMarked(model))
		     return null;
		 
		 if (node!.IsInsideAssertArguments(model) || methodSymbol!.ContainingType.Name == "Check")
			 return null;

		 // isMethodless is true when there is no root body, or when the enclosing member's return
		 // type differs by full name from the called method's; lambdas, arrow bodies and return
		 // statements then make the answer undetermined.
		 var isMethodless = _rootBlock is null ||
						   !model.TryGetSymbol(_rootBlock.Parent, out IMethodSymbol? outMethodSymbol) ||
						   outMethodSymbol.ReturnType.FullName() != methodSymbol.ReturnType.FullName();

		 // Gives null when the enclosing node (or WhenNotNull for a conditional access) or the
		 // call's expression resolves to a method whose return type IsRelatedTypes links to this
		 // one's.
		 if (methodNode is { } && methodNode.Expression.GetExpression() is var expression &&
			(methodNode.Parent is ConditionalAccessExpressionSyntax expr1 ? expr1.WhenNotNull : methodNode.Parent) is var relatedNode &&
			(relatedNode is { } && model.TryGetSymbol(relatedNode, out IMethodSymbol? secondMethodSymbol) && IsRelatedTypes(methodSymbol.ReturnType, secondMethodSymbol.ReturnType) ||
				expression is { } && model.TryGetSymbol(expression, out IMethodSymbol? thirdMethodSymbol) && IsRelatedTypes(methodSymbol.ReturnType, thirdMethodSymbol.ReturnType)
			))
		 {
			 return null;
		 }

		 foreach (var parameter in methodSymbol.Parameters)
		 {
			 if (parameter.RefKind is RefKind.Ref or RefKind.Out)
				 hasRefOrOut = true;

			 // For a plain Task result, any parameter of a Task type or of type Func<Task> makes
			 // the answer undetermined.
			 if (returnValueIsSimpleTask)
			 {
				 var typeName = parameter.Type.FullName();
				 if (typeName.StartsWith(typeof(Task).FullName!) || typeName == typeof(Func<Task>).FullName!)
					 return null;
			 }
		 }

         bool mustSkipPair = false;
		 while (node is not null && node is not StatementSyntax)
		 {
			 // The first time a conditional access is met, the walk jumps to its receiver; for
			 // x.M()?.N() that receiver is the call itself, which then counts as used. Climbing
			 // from the receiver reaches the same conditional access again, and the flag then
			 // makes the walk step past it.
			 if (node is ConditionalAccessExpressionSyntax expr)
			 {
                 if (!mustSkipPair)
                 {
	                 mustSkipPair = true;
                     node = expr.Expression;
                 }
                 else
                 {
	                 mustSkipPair = false;
                     node = node.Parent;
					 continue;
                 }
			 }
			 
			 if (isMethodless && node is SimpleLambdaExpressionSyntax)
				 return null;

			if (isMethodless && node is ArrowExpressionClauseSyntax)
				 return null;

			 if (node is InvocationExpressionSyntax)
				 return true;

			 // Assigning to "_" or "dummy" (in any case) counts as undetermined; any other
			 // assignment target counts as a use.
			 if (node is AssignmentExpressionSyntax asnExpr && asnExpr.Left.GetNormalizedText().ToLower() is var asnLeft)
			 {
				 switch (asnLeft)
				 {
					 case "_":
					 case "dummy": return null;
					 default: return true;
				 }
			 }
				 

			 if (node is VariableDeclaratorSyntax variableDeclaratorSyntax && variableDeclaratorSyntax.Identifier.Text.ToLower() is var varIdentifier)
			 {
				 switch (varIdentifier)
				 {
					 case "_":
					 case "dummy": return null;
					 default: return true;
				 }
				}
			 
			 // Awaiting settles the answer only for a plain Task; for Task<T> the walk goes on so
			 // that the awaited value's own use decides.
			 if (node is AwaitExpressionSyntax)
			 {
				 hasAwait = true;
				 if (returnValueIsSimpleTask)
					 return true;
			 }
				 
			 if (node is ArgumentSyntax or CastExpressionSyntax or BinaryExpressionSyntax or IsPatternExpressionSyntax)
				 return true;

			 node = node.Parent;
		 }
		 
		 if (isMethodless && node is ReturnStatementSyntax)
			 return null;

		 // A bare expression statement discards the result. A comment starting on, or reaching
		 // into, the lines from one before to one after the statement sets hasComment. Comments
		 // matching the //+V or //-V pattern with three or four digits are ignored.
		 if (node is ExpressionStatementSyntax)
		 {
			 var startLine = node.GetLineNumber() - 1;
		     var endLine = node.GetEndingLineNumber() + 1;
             var regex = new Regex(@"//[+-]V\d{3,4}", RegexOptions.IgnoreCase);
		     foreach (var trivia in node.Parent!.DescendantTrivia())
             {
				 if (!_commentTrivias.Contains(trivia.Kind()) || regex.IsMatch(trivia.ToFullString()))
                     continue;
			     var triviaLidBegin = trivia.GetLineNumber();
			     if (triviaLidBegin < startLine || triviaLidBegin > endLine)
			     {
					 var triviaEndLine = trivia.GetEndingLineNumber();
					 if (triviaEndLine < startLine || triviaEndLine > endLine)
						 continue;
				 }
			     
                 hasComment = true;
                 return false;
             }

			 return false;
		 }

		 // Any other enclosing statement, such as an if or a non-methodless return, counts as a
		 // use.
		 return true;
	 }

	/// <summary>
	/// Categories of return values, used as keys for the per-file ratios and for the nearby-call
	/// kinds; Task marks a task result that is not awaited or has no single type argument.
	/// </summary>
	private enum ReturnValueKind
	{
		Other = 0,
		Number = 1,
		Object = 2,
		String = 3,
		Boolean = 4,
		Interface = 5,
		SpecialComplexType = 6,
		ComplexType = 7,
		Char = 8,
		Enum = 9,
		Delegate = 10,
		Task = 11,
	}
}
