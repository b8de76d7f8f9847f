/*
 * Reports a call or object creation whose identifier arguments seem to be passed in an order that
 * does not match the parameter names. ApplyLogic serves both visit methods. It first skips callees
 * and enclosing methods named in IgnoreMethods, enclosing declarations that are too large or that
 * call themselves, and calls repeated nearby. It then pairs argument texts with parameter names
 * and hands them to PatternManager. A warning is appended only for a single mismatch with one
 * partner whose variables do not have different known types. VisitBlock sets a flag for very large
 * blocks and clears it after the node visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules {
	public class V3066CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule,
		IVisitObjectCreationExpressionRule, IVisitBlockRule, IDisableableRule {
		/// <summary>
		/// Set by VisitBlock for blocks over 250 statements and exposed through Disable; the
		/// AfterNodeVisit handler sets it back to false.
		/// </summary>
		private bool _disabled = false;

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => "V3066";

		public uint Level => 2;

		public bool Disable
		{
			get { return _disabled; }
		}

		private int MultiInvokeRange => 15;

		/// <summary>
		/// Matched as case-sensitive substrings of the callee name and the enclosing method name,
		/// so a call to Max or a method named CompareItems is never checked.
		/// </summary>
		private List<string> IgnoreMethods {
			get {
				return new List<string>()
				{
					"Equal",
					"Some",
					"Compare",
					"Sum",
					"Less",
					"Greater",
					"Cross",
					"Dot",
					"Swap",
					"Exchange",
					"Inverse",
					"Invert",
					"Min",
					"Max",
					"Compatible",
					"Format"
				};
			}
		}

		/// <summary>
		/// Parameters whose names contain one of these, or start with one ignoring case, become
		/// null and take no part in matching; startIndex and rowEnd are both dropped.
		/// </summary>
		private List<string> IgnoreParameters {
			get {
				return new List<string>()
				{
					"Start",
					"Begin",
					"End",
					"Width",
					"Height"
				};
			}
		}

		public uint CWEId => 683;

		public void VisitInvocationExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			InvocationExpressionSyntax node,
			AnalysisResults results
		) {
			ApplyLogic(model, visitInfo, node, node.ArgumentList, results);
		}

		public void VisitObjectCreationExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			ObjectCreationExpressionSyntax node,
			AnalysisResults results
		) {
			ApplyLogic(model, visitInfo, node, node.ArgumentList, results);
		}

		private void ApplyLogic(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node, ArgumentListSyntax argsList, AnalysisResults results) {
			var fncSymbol = model.GetSymbol(node) as IMethodSymbol;

			if (fncSymbol == null || argsList == null) {
				return;
			}

			// For a constructor the type name stands in for the method name, so IgnoreMethods also
			// matches class names.
			var fncName = node.IsKind(SyntaxKind.ObjectCreationExpression)
				? fncSymbol.ReceiverType.Name
				: fncSymbol.Name;

			if (IgnoreMethods.Any(x => fncName.Contains(x))) {
				return;
			}

			var upperBlock = node.UpToDeclaration();

			// The 250-statement limit bounds the cost of the descendant scans below.
			if (upperBlock == null || upperBlock.DescendantNodes().OfType<StatementSyntax>().Count() > 250) {
				return;
			}

			var upFncSymbol = model.GetSymbol(upperBlock) as IMethodSymbol;

			// A method calling itself is not checked.
			if (upFncSymbol == null || upFncSymbol.EqualsSymbol(fncSymbol)) {
				return;
			}

			var ownFncName = upperBlock.IsKind(SyntaxKind.ConstructorDeclaration)
				? upFncSymbol.ReceiverType.Name
				: upFncSymbol.Name;

			if (IgnoreMethods.Any(x => ownFncName.Contains(x))) {
				return;
			}

			var typeSymbolFullName = fncSymbol.GetCachedSymbolString();
			var nodeLine = node.GetLineNumber();

			// Any other call or creation of the same symbol, compared by its cached string, within
			// MultiInvokeRange lines of this one ends the check.
			var exist = upperBlock.DescendantNodes()
				.Where(x => x.IsKind(SyntaxKind.ObjectCreationExpression) || x.IsKind(SyntaxKind.InvocationExpression))
				.Where(x => x != node)
				.Where(x => {
					var symbol = model.GetSymbol(x) as IMethodSymbol;
					return symbol != null && typeSymbolFullName.Equals(symbol.GetCachedSymbolString(), 
						       StringComparison.InvariantCulture);
				})
				.Select(x => x.GetLineNumber()).Any(x => x > nodeLine - MultiInvokeRange && x < nodeLine + MultiInvokeRange);

			if (exist) {
				return;
			}

			var parameters = fncSymbol.Parameters
				.Select(
					x => IgnoreParameters.Any(y => x.Name.Contains(y) || x.Name.StartsWith(y, StringComparison.InvariantCultureIgnoreCase))
						? null
						: x.Name
				).ToArray();

			// args lines up with parameters by index; a slot stays null where no usable argument
			// was found.
			var args = new string[parameters.Length];

			// Arguments beyond the parameter count stop the loop.
			for (var i = 0; i < argsList.Arguments.Count; i++) {
				if (i >= parameters.Length) {
					break;
				}

				var arg = argsList.Arguments[i];
				var value = arg.Expression;

				// For a member access such as this.count only the final name is resolved, but the
				// whole expression text is what gets stored.
				if (value is MemberAccessExpressionSyntax) {
					value = (value as MemberAccessExpressionSyntax).Name;
				}

				if (!(value is IdentifierNameSyntax)) {
					continue;
				}

				var val = model.GetSymbol(value);

				if (val == null) {
					continue;
				}

				// Only fields, methods, locals and parameters count; literals, properties and
				// other expressions leave their slot null.
				if (val.Kind != SymbolKind.Field &&
					val.Kind != SymbolKind.Method &&
					val.Kind != SymbolKind.Local &&
					val.Kind != SymbolKind.Parameter
				) {
					continue;
				}

				// A named argument goes to the slot of the parameter with that name; a name not
				// found in parameters, including an ignored one now null, is dropped.
				var key = arg.NameColon?.Name.Identifier.Text;

				if (string.IsNullOrEmpty(key)) {
					args[i] = arg.Expression.GetNormalizedText();
				} else {
					var keyIndex = Array.IndexOf(parameters, key);

					if (keyIndex != -1) {
						args[keyIndex] = arg.Expression.GetNormalizedText();
					}
				}
			}

			// PatternManager compares argument texts with parameter names; the check goes on only
			// when ConfusedOrders yields exactly one entry with exactly one confused partner.
			var patternManager = new PatternManager(args, parameters);
			var confusedCollection = patternManager.ConfusedOrders(3, 4, PatternManager.MatchSideType.First);

			if (confusedCollection.Count() != 1) {
				return;
			}

			var confused = confusedCollection.First();

			if (confused.Confused.Count() != 1) {
				return;
			}

			// When both names resolve to variables in view with known types, differing full type
			// names end the check, so only same-type pairs are reported.
			var firstParam = SyntaxNodeUtils.FindVariableInCurrentViewArea(model, visitInfo, confused.Node.First);
			var secondParam = SyntaxNodeUtils.FindVariableInCurrentViewArea(model, visitInfo, confused.Confused.First().First);
			if (firstParam != null && secondParam != null) {
				var firstType = TypeUtils.GetTypeSymbol(firstParam);
				var secondType = TypeUtils.GetTypeSymbol(secondParam);
				if (firstType != null && secondType != null && !firstType.FullName().Equals(secondType.FullName(), 
					    StringComparison.InvariantCulture)) {
					return;
				}
			}

			// The verbose message adds the two swapped argument texts to the callee name and kind.
			var nodeType = node.IsKind(SyntaxKind.ObjectCreationExpression) ? "constructor" : "method";

			var message = string.Format(AnalyzerResources.V3066Message, fncName, nodeType);

			var verboseMessage = string.Format(
				AnalyzerResources.V3066VerboseMessage,
				fncName,
				nodeType,
				confused.Node.First,
				confused.Confused.First().First
			);

			results.AppendError(this, node, message, verboseMessage: verboseMessage);
		}


		public void VisitBlock(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			BlockSyntax node,
			AnalysisResults results
		) {

			// Each visit also adds a handler that clears the flag after the node visit.
			if (node.DescendantNodes().OfType<StatementSyntax>().Count() > 250) {
				_disabled = true;
			}

			visitInfo.AfterNodeVisit += (s, e) => {
				_disabled = false;
			};	
		}
	}
}
