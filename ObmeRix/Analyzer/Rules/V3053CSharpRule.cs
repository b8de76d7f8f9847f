/*
 * Finds pairs of Contains, IndexOf, StartsWith or EndsWith calls on the same string receiver whose
 * constant arguments make one call's outcome follow from the other's, either within one && or ||
 * expression or across an if condition and its else-if condition. VisitInvocationExpression is the
 * entry point. ApplyRuleV3053 filters the call, picks the binary or if/else-if context and
 * collects candidate invocations, then FindExcessInvocations tests the current call against each
 * candidate through AreExcessMethodsCalls. That method stores the pair's arguments and constant
 * strings in instance fields, which the visitor reads to build the message. Those fields are
 * therefore reset at the start of each visit and are meaningful only right after a true result.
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
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3053CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
	{
		public const string errorCode = "V3053";
		private const uint defaultLevel = 1U;

		/// <summary>
		/// Fixed rule metadata: general analyzer type, this error code, the level field (default 1)
		/// and CWE id 0.
		/// </summary>
		public AnalyzerType AnalyzerType
		{
			get
			{
				return AnalyzerType.General;
			}
		}

		public string ErrorCode
		{
			get
			{
				return errorCode;
			}
		}

		public uint Level
		{
			get
			{
				return level;
			}
		}

		public uint CWEId
		{
			get
			{
				return 0;
			}
		}

		public V3053CSharpRule()
		{ }

		public void VisitInvocationExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			InvocationExpressionSyntax node,
			AnalysisResults results)
		{
			// The shared fields still hold the previous visit's values, so they are cleared before
			// any check can set them.
			firstArgument = secondArgument = null;
			firstStr = secondStr = string.Empty;
			isBinaryExpr = false;
			if (ApplyRuleV3053(model, node))
			{
				// The message uses the source text of the literals, not the constant values. If
				// either text cannot be recovered, for example for an argument written as "a" +
				// "b", nothing is reported even though the pair matched.
				firstStr = GetOriginalString(model, firstArgument);
				secondStr = GetOriginalString(model, secondArgument);
				if (!string.IsNullOrEmpty(firstStr) && !string.IsNullOrEmpty(secondStr))
				{
					var message = string.Format(
						isBinaryExpr ? AnalyzerResources.V3053BinMessage : AnalyzerResources.V3053IfMessage,
						firstStr,
						secondStr);
					results.AppendError(this, node, message, string.Empty);
				}
			}
		}

		/// <summary>
		/// Returns the literal's source text without the verbatim '@' and the surrounding quotes.
		/// For example, the token @"a\b" becomes "a\b" after Substring(1), and then a\b after Trim.
		/// Escapes are not processed.
		/// </summary>
		private string GetOriginalString(SemanticModelAdapter model, ArgumentSyntax argument)
		{
			string GetOriginalStringWithoutVerbatimCharacter(SyntaxToken token)
			{
				return (token.IsVerbatimStringLiteral() ? token.Text.Substring(1) : token.Text).Trim('\"');
			}

			if (argument?.Expression is LiteralExpressionSyntax constExpr
				&& constExpr.Kind() == SyntaxKind.StringLiteralExpression)
			{
				return GetOriginalStringWithoutVerbatimCharacter(constExpr.Token);
			}

			// For a named argument, the symbol's first declaration is used only if it is a
			// variable declarator whose initializer is a literal. Anything else yields an empty
			// string.
			var variableSyntax = model.GetSymbol(argument?.Expression)
				?.DeclaringSyntaxReferences.FirstOrDefault()
				?.GetSyntax() as VariableDeclaratorSyntax;
			if (variableSyntax?.Initializer.Value is LiteralExpressionSyntax valueExpr)
			{
				return GetOriginalStringWithoutVerbatimCharacter(valueExpr.Token);
			}

			return string.Empty;
		}

		private bool ApplyRuleV3053(SemanticModelAdapter model, InvocationExpressionSyntax node)
		{
			// The call must be a member access such as s.Contains(...), and the receiver's type
			// full name must equal System.String's.
			if (!(node.Expression is MemberAccessExpressionSyntax memberAccess && memberAccess.Expression != null))
				return false;
			if (!string.Equals(model.GetTypeSymbol(memberAccess.Expression)?.FullName(), typeof(string).FullName))
				return false;
			string currentMethodName = memberAccess.Name.ToString();
			if (!ComparingMethodsNames.Any((p) => string.Equals(p, currentMethodName)))
				return false;

			// An enclosing && or || context takes precedence; the if/else-if check runs only when
			// none is found.
			var binExpr = node.UpToKind(SyntaxKind.LogicalAndExpression, SyntaxKind.LogicalOrExpression) as BinaryExpressionSyntax;
			if (binExpr != null)
				return ApplyRuleV3053BinaryExpr(model, binExpr, node, currentMethodName);

			var ifStatement = node.UpToKind(SyntaxKind.IfStatement) as IfStatementSyntax;
			if (ifStatement != null)
				return ApplyRuleV3053IfStatement(model, ifStatement, node, currentMethodName);

			return false;
		}

		private bool ApplyRuleV3053BinaryExpr(SemanticModelAdapter model, BinaryExpressionSyntax binExpr, InvocationExpressionSyntax currentInv, string currentMethodName)
		{
			isBinaryExpr = true;
			var lhs = new List<ExpressionSyntax>();
			var rhs = new List<ExpressionSyntax>();
			// Only the operands collected into lhs are searched for candidate invocations.
			SyntaxNodeUtils.ParseBooleanBinaryExpression(model, lhs, rhs, binExpr, binExpr.OperatorToken);
			var allInvocations = GetInvocations(lhs.ToArray());
			return FindExcessInvocations(
				model, currentInv, currentMethodName, allInvocations, binExpr.Kind());
		}

		private bool ApplyRuleV3053IfStatement(SemanticModelAdapter model, IfStatementSyntax ifStatement, InvocationExpressionSyntax currentInv, string currentMethodName)
		{
			// Applies only when the else branch is itself an if statement; its condition supplies
			// the candidates. DefaultExpression serves only as a marker for "not a binary
			// context".
			var condition = (ifStatement.Else?.Statement as IfStatementSyntax)?.Condition;
			if (condition == null)
			{
				return false;
			}
			var allInvocations = GetInvocations(condition);
			return FindExcessInvocations(
					model, currentInv, currentMethodName, allInvocations, SyntaxKind.DefaultExpression);
		}

		private bool AreMethodsCallsEquals(SemanticModelAdapter model, MemberAccessExpressionSyntax firstCall, MemberAccessExpressionSyntax secondCall)
		{
			// Both calls must be member accesses that compare equal by value, which covers the
			// receiver and the method name.
			if (firstCall == null || secondCall == null)
				return false;

			if (!SyntaxNodeUtils.CompareExpressions(model, firstCall, secondCall, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
				return false;

			bool? hasWriteBetween = SyntaxNodeUtils.AnalyzeUsageBetween(
				model, firstCall.Expression, secondCall.Expression,
				SyntaxNodeUtils.UsageAnalysisOptions.WriteValue,
				SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);
			// Only a false result from the usage analysis rejects the pair; true or null keeps it.
			if (hasWriteBetween == false)
				return false;

			return true;
		}

		private bool FindExcessInvocations(
			SemanticModelAdapter model,
			InvocationExpressionSyntax currentInvocation,
			string methodName,
			List<InvocationExpressionSyntax> allInvocations,
			SyntaxKind exprKind)
		{
			// The current invocation may be in the list itself. Pairing it with itself gives equal
			// strings, which IsExcessStringCompare rejects.
			foreach (var invocation in allInvocations)
			{
				var firstInv = currentInvocation;
				var secondInv = invocation;
				// Non-commutative invocations order matters
				if (allInvocations.IndexOf(currentInvocation) > allInvocations.IndexOf(invocation))
				{
					Swap(ref firstInv, ref secondInv);
				}
				if (AreExcessMethodsCalls(model, firstInv, secondInv, methodName, exprKind))
				{
					return true;
				}
			}
			return false;
		}

		private bool AreExcessMethodsCalls(
			SemanticModelAdapter model,
			InvocationExpressionSyntax firstInv,
			InvocationExpressionSyntax secondInv,
			string methodName,
			SyntaxKind binExprKind = SyntaxKind.DefaultExpression)
		{
			if (!AreMethodsCallsEquals(model, firstInv.Expression as MemberAccessExpressionSyntax, secondInv.Expression as MemberAccessExpressionSyntax))
				return false;
			// Only the first argument is compared, so overloads with extra arguments, such as
			// IndexOf(string, int), are judged by that argument alone.
			firstArgument = firstInv.ArgumentList.Arguments.FirstOrDefault();
			secondArgument = secondInv.ArgumentList.Arguments.FirstOrDefault();
			if (firstArgument == null || secondArgument == null)
				return false;

			// Both arguments must be compile-time string constants; otherwise
			// GetMethodArgumentString returns null and the pair is skipped.
			firstStr = GetMethodArgumentString(model, firstArgument);
			secondStr = GetMethodArgumentString(model, secondArgument);
			if (string.IsNullOrEmpty(firstStr) || string.IsNullOrEmpty(secondStr))
				return false;

			// The shorter string is always passed as lowStr. With equal lengths, isFirstSmaller is
			// false.
			bool isFirstSmaller = firstStr.Length < secondStr.Length;

			if ((isFirstSmaller) ?
				!IsExcessStringCompare(methodName, firstStr, secondStr) :
				!IsExcessStringCompare(methodName, secondStr, firstStr))
			{
				return false;
			}

			bool? isFirstExprSubstrCheck = IsIndexOfSubstringSearch(model, firstInv);
			bool? isSecondExprSubstrCheck = IsIndexOfSubstringSearch(model, secondInv);
			// By default a call counts as a positive check unless its direct parent is a logical
			// not.
			bool isFirstArgInCondition = !firstInv.Parent.IsKind(SyntaxKind.LogicalNotExpression);
			bool isSecondArgInCondition = !secondInv.Parent.IsKind(SyntaxKind.LogicalNotExpression);
			if (string.Equals(methodName, "IndexOf"))
			{
				// IndexOf calls count only when both are compared to -1 with == or !=. Other uses,
				// such as >= 0, produce null and end the check.
				if (!isFirstExprSubstrCheck.HasValue || !isSecondExprSubstrCheck.HasValue)
					return false;

				isFirstArgInCondition = isFirstExprSubstrCheck.Value;
				isSecondArgInCondition = isSecondExprSubstrCheck.Value;
			}
			else if (string.Equals(methodName, "Contains") || string.Equals(methodName, "StartsWith") || string.Equals(methodName, "EndsWith"))
			{
				bool isFirstExprSubstrCheckExplicit = false;
				bool isSecondExprSubstrCheckExplicit = false;
				// An explicit comparison with true or false overrides the negation-based default.
				// If the other side is not a literal, the default stays.
				if (TryGetExplicitSubstrSearch(firstInv, out isFirstExprSubstrCheckExplicit))
				{
					isFirstArgInCondition = isFirstExprSubstrCheckExplicit;
				}
				if (TryGetExplicitSubstrSearch(secondInv, out isSecondExprSubstrCheckExplicit))
				{
					isSecondArgInCondition = isSecondExprSubstrCheckExplicit;
				}
			}

			bool isOrExpr = binExprKind == SyntaxKind.LogicalOrExpression;
			bool isAndExpr = binExprKind == SyntaxKind.LogicalAndExpression;
			// If/else-if case. A shorter first argument that was tested positively, for example if
			// (s.Contains("a")) ... else if (s.Contains("ab")), or a longer one that was tested
			// negatively, makes the pair reported.
			if ((binExprKind == SyntaxKind.DefaultExpression))
			{
				if (!isFirstSmaller)
				{
					return (!isFirstArgInCondition);
				}
				else
				{
					return (isFirstArgInCondition);
				}
			}
			else
			{
				if (isFirstSmaller)
				{

					// Example: for s.Contains("a") || s.Contains("ab"), first is shorter and
					// positive and the expression is ||, so the second clause is true. With &&,
					// both calls must be positive to match.
					return (!isFirstArgInCondition && (!isSecondArgInCondition && isOrExpr || isAndExpr)) ||
						(isFirstArgInCondition && (isSecondArgInCondition && isAndExpr || isOrExpr));
				}
				else
				{
					return (!isFirstArgInCondition && (!isSecondArgInCondition || isOrExpr)) ||
						(isFirstArgInCondition && (isSecondArgInCondition || isAndExpr));
				}
			}
		}

		/// <summary>
		/// Checks whether lowStr is related to bigStr as the method would relate them. For example,
		/// Contains or IndexOf with "ab" and "xaby" gives true, StartsWith with "ab" and "abc"
		/// gives true, and identical strings always give false.
		/// </summary>
		private bool IsExcessStringCompare(string methodName, string lowStr, string bigStr)
		{
			if (string.Equals(lowStr, bigStr))
			{
				return false;
			}
			if (string.Equals(methodName, "Contains") || string.Equals(methodName, "IndexOf"))
			{
				return bigStr.Contains(lowStr);
			}
			if (string.Equals(methodName, "StartsWith"))
			{
				return bigStr.StartsWith(lowStr);
			}
			if (string.Equals(methodName, "EndsWith"))
			{
				return bigStr.EndsWith(lowStr);
			}
			return false;
		}

		private List<InvocationExpressionSyntax> GetInvocations(params ExpressionSyntax[] exprs)
		{
			var allInvocations = new List<InvocationExpressionSyntax>();
			foreach (var expr in exprs)
			{
				// Only !, ==, != and invocation operands contribute. Other kinds, such as
				// parenthesized expressions, are ignored.
				if (expr.IsKind(SyntaxKind.LogicalNotExpression) || expr.IsKind(SyntaxKind.EqualsExpression)
					|| expr.IsKind(SyntaxKind.NotEqualsExpression) || expr.IsKind(SyntaxKind.InvocationExpression))
				{
					// The descend predicate stops at each invocation, so only outermost calls are
					// collected. For s.Contains(t.Trim()), only the Contains call is added.
					allInvocations.AddRange(expr.DescendantNodesAndSelf(p => !p.IsKind(SyntaxKind.InvocationExpression)).OfType<InvocationExpressionSyntax>());
				}
			}
			return allInvocations;
		}

		/// <summary>
		/// Returns null when the argument has no constant value or the constant is not a string.
		/// </summary>
		private string GetMethodArgumentString(SemanticModelAdapter model, ArgumentSyntax node)
		{
			var argumentValueOptional = model.GetConstantValue(node.Expression);
			if (!argumentValueOptional.HasValue)
				return null;
            return argumentValueOptional.Value as string;
		}

		private void Swap<T>(ref T lhs, ref T rhs)
		{
			var temp = lhs;
			lhs = rhs;
			rhs = temp;
		}

		private bool? IsIndexOfSubstringSearch(SemanticModelAdapter model, InvocationExpressionSyntax node)
		{
			// Returns true for call != -1 and false for call == -1, with the call on either side.
			// Any other shape or constant returns null.
			var binExpr = node.Parent as BinaryExpressionSyntax;
			if (binExpr == null)
			{
				return null;
			}
			var operand = binExpr.Left.IsKind(SyntaxKind.InvocationExpression) ? binExpr.Right : binExpr.Left;
			var operandValueOptional = model.GetConstantValue(operand);
			if (!operandValueOptional.HasValue)
			{
				return null;
			}
			int constIntValue;
			// The constant is parsed from its text, so any constant whose text parses as an int is
			// accepted.
			if (!(int.TryParse(operandValueOptional.Value.ToString(), out constIntValue)))
			{
				return null;
			}
			if (constIntValue == -1)
			{
				if (binExpr.IsKind(SyntaxKind.EqualsExpression))
				{
					return false;
				}
				else if (binExpr.IsKind(SyntaxKind.NotEqualsExpression))
				{
					return true;
				}
			}
			return null;
		}

		private bool TryGetExplicitSubstrSearch(InvocationExpressionSyntax node, out bool isExprSubstrCheck)
		{
			isExprSubstrCheck = false;
			// Only a direct == or != parent qualifies. The literal is taken from the left side
			// when that side is true or false, otherwise from the right side.
			var isParentSubstrCondition = node.Parent.IsKind(SyntaxKind.EqualsExpression);
			var isParentReverseSubstrCondition = node.Parent.IsKind(SyntaxKind.NotEqualsExpression);
			if (!isParentSubstrCondition && !isParentReverseSubstrCondition)
			{
				return false;
			}
			var binExpr = (BinaryExpressionSyntax)node.Parent;
			var literalSyntax = (binExpr.Left.IsKind(SyntaxKind.TrueLiteralExpression) || binExpr.Left.IsKind(SyntaxKind.FalseLiteralExpression))
				? binExpr.Left
				: binExpr.Right;
			var literalExpr = literalSyntax as LiteralExpressionSyntax;
			if (literalExpr == null)
			{
				return false;
			}
			var isTrueLiteral = literalExpr.IsKind(SyntaxKind.TrueLiteralExpression);
			var isFalseLiteral = literalExpr.IsKind(SyntaxKind.FalseLiteralExpression);

			// "== true" and "!= false" give true; "== false" and "!= true" give false.
			isExprSubstrCheck = isParentReverseSubstrCondition && isFalseLiteral || isParentSubstrCondition && isTrueLiteral;
			return true;
		}

		/// <summary>
		/// Per-visit results: AreExcessMethodsCalls sets these fields, and
		/// VisitInvocationExpression reads them after ApplyRuleV3053 returns true.
		/// </summary>
		private bool isBinaryExpr;
		private uint level = defaultLevel;
		ArgumentSyntax firstArgument;
		ArgumentSyntax secondArgument;
		string firstStr;
		string secondStr;
		private static readonly string[] ComparingMethodsNames = { "Contains", "IndexOf", "StartsWith", "EndsWith" };
	}
}
