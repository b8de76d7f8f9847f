/*
 * Finds duplicated keys in variables whose type passes IsImplementIDictionary. GetMapReallocations
 * records the statement index where each such variable is reassigned, and GetRangeMapGroup and
 * GenerateReallocationRanges turn those indices into consecutive statement ranges per variable.
 * The AccumulateComputedValues overloads gather constant key values from initializers or from Add,
 * Remove and Clear calls into collections the caller owns. The GetDuplicatedIssues overloads then
 * return each value shared by two or more key expressions, mapped to those expressions.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public static class MapKeyDuplicationRuleUtils
	{
		/// <summary>
		/// Groups reallocations by variable name and prepends 0 to each group's statement indices
		/// in input order, so a variable reassigned at statements 3 and 7 maps to [0, 3, 7].
		/// </summary>
		public static Dictionary<string, int[]> GetRangeMapGroup(IEnumerable<OrderedExpr> orderedMapReallocations)
		{
			return orderedMapReallocations
				.ToLookup(expr => expr.MapInstanceName)
				.Select(group => new
				{
					MapInstanceName = group.Key,
					Orders =  new[] { 0 }.Concat(
						from expr in @group
						select expr.BlockStatementOrder
					)
					.ToArray()
				})
				.ToDictionary(arg => arg.MapInstanceName, arg => arg.Orders);
		}

		/// <summary>
		/// Pairs each index with the next one, so [0, 3, 7] gives (0, 3) and (3, 7); an array of
		/// length 0 or 1 gives an empty list.
		/// </summary>
		public static List<Tuple<int, int>> GenerateReallocationRanges(int[] reallocationIndices)
		{
			var result = new List<Tuple<int, int>>();

			for (int i = 0; i < reallocationIndices.Length - 1; i++)
			{
				result.Add(Tuple.Create(reallocationIndices[i], reallocationIndices[i + 1]));
			}

			return result;
		}

		public static IEnumerable<OrderedExpr> GetMapReallocations(SemanticModelAdapter model,
			IReadOnlyList<StatementSyntax> statements)
		{
			var result = new List<OrderedExpr>();

			for (int i = 0; i < statements.Count; i++)
			{
				// Only the first assignment among a statement's direct children counts, and only
				// when its left side is a bare identifier, so this.map = ... is not recorded.
				var mapReallocations =
					(statements[i].ChildNodes().OfType<AssignmentExpressionSyntax>().FirstOrDefault()
					?.Left as IdentifierNameSyntax);
				if (mapReallocations != null)
				{
					var mapReallocationsTypeSymbol = model.GetTypeSymbol(mapReallocations);
				    bool isImplementIDictionary = IsImplementIDictionary(model, mapReallocationsTypeSymbol);

					if (isImplementIDictionary)
					{
						var mapInstanceName = mapReallocations.Identifier.Value?.ToString();
						if (mapInstanceName != null)
						{
							result.Add(new OrderedExpr
							{
								BlockStatementOrder = i,
								MapInstanceName = mapInstanceName
							});
						}
					}
				}
			}

			return result;
		}

		public static void AccumulateComputedValues(SemanticModelAdapter model, InitializerExpressionSyntax initializerExpr, List<ComputedExpr> mapkeyComputedValues)
		{
			// A null initializer leaves the caller's list unchanged; otherwise ConstExprCalculator
			// evaluates the initializer and all its computed values are appended.
			if (initializerExpr == null)
			{
				return;
			}

			var computedValues = new ConstExprCalculator(initializerExpr, model);
			mapkeyComputedValues.AddRange(computedValues.GetComputedValues());
		}

		public static void AccumulateComputedValues(SemanticModelAdapter model, InvocationExpressionSyntax invocationExpr, IDictionary<string, List<MapComputedBehavior>> mapBehaviors)
		{
			// The call must look like name.Method(...) with a plain identifier as receiver;
			// this.map.Add(...) or a bare Add(...) is ignored.
			var mapReallocations = (invocationExpr?.Expression as MemberAccessExpressionSyntax)?.Expression as IdentifierNameSyntax;
			if (mapReallocations == null)
			{
				return;
			}

			var mapReallocationsTypeSymbol = model.GetTypeSymbol(mapReallocations);
			// The receiver's source text keys mapBehaviors, so all calls on the same variable name
			// share one history list.
			var mapInstanceName = mapReallocations.ToString();

			bool isImplementIDictionary = IsImplementIDictionary(model, mapReallocationsTypeSymbol);
			if (!isImplementIDictionary)
			{
				return;
			}

			var invokeExpr = invocationExpr.Expression;
			var invokeTokenName = invokeExpr.GetTokenName();
			if (invokeTokenName != null)
			{
				AddComputedBehavior(model, invokeTokenName.Value, invocationExpr, mapBehaviors, mapInstanceName, invokeExpr);
			}
		}

		/// <summary>
		/// Works like the previous overload, except that a call is recorded only when its
		/// receiver's text equals mapInstanceName.
		/// </summary>
		public static void AccumulateComputedValues(string mapInstanceName, SemanticModelAdapter model,
			InvocationExpressionSyntax invocationExpr, IDictionary<string, List<MapComputedBehavior>> mapBehaviors)
		{
			var mapReallocations = (invocationExpr?.Expression as MemberAccessExpressionSyntax)?.Expression as IdentifierNameSyntax;
			if (mapReallocations == null)
			{
				return;
			}

			var mapReallocationsTypeSymbol = model.GetTypeSymbol(mapReallocations);

			bool isImplementIDictionary = IsImplementIDictionary(model, mapReallocationsTypeSymbol);
			if (!isImplementIDictionary)
			{
				return;
			}

			var invokeExpr = invocationExpr.Expression;
			var invokeTokenName = invokeExpr.GetTokenName();

			if (invokeTokenName != null && mapInstanceName == mapReallocations.ToString())
			{
				AddComputedBehavior(model, invokeTokenName.Value, invocationExpr, mapBehaviors, mapInstanceName, invokeExpr);
			}
		}

		public static IDictionary<string, IEnumerable<ExpressionSyntax>> GetDuplicatedIssues(
			SemanticModelAdapter model,
			IEnumerable<ComputedExpr> mapkeyComputedValues,
			bool keyTypeIsObjectOrEnum
		)
		{
			// A value is reported when at least two expressions share it and, if
			// keyTypeIsObjectOrEnum is set, all of them carry the same KnownValueTypeFullName, so
			// equal text from different types is not counted as one key.
			return mapkeyComputedValues
				   .ToLookup(expr => expr.KnownValue)
				   .Select(group => new
				   {
					   Val = @group.Key,
					   Exprs = @group.Select(expr => expr.Expr),
					   IsAllTypesEquals = keyTypeIsObjectOrEnum ? IsAllTypesEquals(model, @group) : true
				   })
				   .Where(arg => arg.Exprs.Count() >= 2 && arg.IsAllTypesEquals)
				   .ToDictionary(arg => arg.Val, arg => arg.Exprs);
		}

		private static bool IsAllTypesEquals(SemanticModelAdapter model, IGrouping<string, ComputedExpr> group)
		{
			if (group.Count() <= 1)
			{
				return true;
			}
			var typeFullName = group.First().KnownValueTypeFullName;

			return !group.Any(expr => expr.KnownValueTypeFullName != typeFullName);
		}

		public static IDictionary<string, IEnumerable<ExpressionSyntax>> GetDuplicatedIssues(
			IEnumerable<MapComputedBehavior> computedKeys)
		{
			// Replays the calls in order: duplicateds holds the keys currently present as judged
			// by ComputedExpr.DefaultComparer, and exclusiveCases keeps each Add whose key was
			// already present.
			var duplicateds = new HashSet<ComputedExpr>(ComputedExpr.DefaultComparer);
			var exclusiveCases = new List<ComputedExpr>();

			foreach (var mapWithComputedKey in computedKeys)
			{
				var computedExpr = new ComputedExpr { Expr = mapWithComputedKey.Expr, KnownValue = mapWithComputedKey.ComputedValue };

				switch (mapWithComputedKey.ModificationBehavior)
				{
					case MapModificationBehavior.Add:
						// HashSet.Add returns false when an equal key is already held, so for
						// Add(1), Add(1) the first call stays in the set and the second goes to
						// exclusiveCases.
						if (!duplicateds.Add(computedExpr))
						{
							exclusiveCases.Add(computedExpr);
						}
						break;
					case MapModificationBehavior.Remove:
						// Removing the key lets a later Add of an equal key succeed again without
						// being taken as a duplicate.
						duplicateds.Remove(computedExpr);
						break;
					case MapModificationBehavior.Clear:
						// AddComputedBehavior drops a map's whole history on Clear instead of
						// storing an entry, so Clear must not reach this point.
						throw new ArgumentException();
				}
			}

			return exclusiveCases.Union(duplicateds).ToLookup(expr => expr.KnownValue)
				.Select(grouping => new
				{
					Val = grouping.Key,
					Duplicates = grouping.Select(expr => expr.Expr)
				})
				.Where(arg => arg.Duplicates.Count() >= 2)
				.ToDictionary(exprs => exprs.Val, exprs => exprs.Duplicates);
		}

		public static bool IsImplementIDictionary(SemanticModelAdapter model, ITypeSymbol typeSymbol)
		{
			if(typeSymbol == null)
			{
				return false;
			}

			var baseTypes = model.GetBaseTypesAndSelf(typeSymbol);

			// The FullName of IDictionary<,> is "System.Collections.Generic.IDictionary`2";
			// cutting at the backtick strips the arity, and base type names are matched against
			// that prefix.
			var fullNameOfIDictionary = typeof(IDictionary<,>).FullName;

			var genMapIfaceName = fullNameOfIDictionary.Substring(0, fullNameOfIDictionary.IndexOf('`'));
			return baseTypes.Select(baseType => baseType.FullName())
							.Any(baseFullName => baseFullName.StartsWith(genMapIfaceName));
		}

		private static void AddComputedBehavior(SemanticModelAdapter model, SyntaxToken invokeTokenName,
			InvocationExpressionSyntax invocationExpr, IDictionary<string, List<MapComputedBehavior>> mapBehaviors,
			string mapInstanceName, ExpressionSyntax invokeExpr)
		{
			var methodName = invokeTokenName.Value.ToString();
			var args = invocationExpr.ArgumentList;
			if (args != null)
			{
				var arguments = args.Arguments.ToArray();
				AddComputedBehavior(model, methodName, arguments, mapBehaviors, mapInstanceName, invokeExpr);
			}
		}

		private static void AddComputedBehavior(SemanticModelAdapter model, string methodName, IReadOnlyList<ArgumentSyntax> arguments, IDictionary<string, List<MapComputedBehavior>> mapBehaviors, string mapInstanceName, ExpressionSyntax invokeExpr)
		{
			// Only Add with two arguments and Remove with one are recorded; Clear is accepted with
			// any argument count, and any other method name is ignored.
			switch (methodName)
			{
				case "Add":
				{
					if (arguments.Count == 2)
					{
						AddComputedBehavior(model, arguments, mapBehaviors, mapInstanceName,
							invokeExpr, MapModificationBehavior.Add);
					}

					break;
				}
				case "Remove":
				{
					if (arguments.Count == 1)
					{
						AddComputedBehavior(model, arguments, mapBehaviors, mapInstanceName, invokeExpr, MapModificationBehavior.Remove);
					}

					break;
				}
				case "Clear":
				{
					AddComputedBehavior(model, arguments, mapBehaviors, mapInstanceName, invokeExpr, MapModificationBehavior.Clear);
					break;
				}
			}
		}

		private static void AddComputedBehavior(SemanticModelAdapter model, IReadOnlyList<ArgumentSyntax> arguments,
			IDictionary<string, List<MapComputedBehavior>> mapBehaviors, string mapInstanceName, ExpressionSyntax invokeExpr,
			MapModificationBehavior modificationBehavior)
		{
			// Clear discards everything recorded for the map, so Add or Remove calls before it no
			// longer count toward duplicates.
			if (modificationBehavior == MapModificationBehavior.Clear)
			{
				if (mapBehaviors.ContainsKey(mapInstanceName))
				{
					mapBehaviors.Remove(mapInstanceName);
				}

				return;
			}

			// The key is the first argument with surrounding parentheses skipped; when
			// ConstExprCalculator cannot compute it, the result is ComputedExpr.Empty and the call
			// is not recorded.
			var computedValue = ConstExprCalculator.GetComputedValueInternal(arguments[0]?.Expression.SkipParenthesize(), invokeExpr, model);
			if (computedValue == ComputedExpr.Empty)
			{
				return;
			}

			if (!mapBehaviors.ContainsKey(mapInstanceName))
			{
				mapBehaviors.Add(mapInstanceName, new List<MapComputedBehavior>());
			}

			mapBehaviors[mapInstanceName].Add(new MapComputedBehavior
			{
				Expr = invokeExpr, ModificationBehavior = modificationBehavior,
				ComputedValue = computedValue.KnownValue
			});
		}
	}
}
