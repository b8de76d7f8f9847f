/*
 * Records abstract values for object, array and anonymous creations, switch expressions and
 * several syntax kinds with no tracked value into Results, keyed by syntax node. Object creation
 * builds a ReferenceVirtualValue and handles three cases specially: a Nullable created with no
 * arguments becomes a null reference, new string(char, int) with constant arguments becomes a
 * constant string, and System.Tuple arguments become Item1..ItemN members. The creation entry is
 * added before children are visited, so VisitInitializerExpression can find it and copy assigned
 * member values into it. Node kinds that are not modelled get a single DummyVariable so later
 * lookups still find an entry. The static taint helpers read a Results dictionary passed in by the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Core;
using System.Numerics;

namespace BelraVex.ObmeRix.Core.VirtualValues
{

	public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
	{
		public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
		{
			List<IVirtualVariable> virtualVariables = new List<IVirtualVariable>();

			ReferenceVirtualValue virtualValue = new ReferenceVirtualValue();
			// The type is appended only when the symbol resolves; a null symbol also skips every
			// special case below.
			ITypeSymbol typeSymbol = Model.GetTypeSymbol(node);
			if (typeSymbol != null)
				virtualValue.AppendTypeAnd(Model, node, ObjectTypeInfo.IsType);

			// A Nullable created with no arguments holds no value, so it is modelled as a null
			// reference; with an argument the typed reference value is kept.
			if (typeSymbol?.Name == "Nullable")
			{
				if (node.ArgumentList == null || node.ArgumentList.Arguments.Count == 0)
				{
					virtualValue = new ReferenceVirtualValue(isNull: true);
				}
			}
			else if (typeSymbol?.Name == "String" || typeSymbol?.Name == "string")
			{
				// The symbol must be System.String and the written type must also be String or
				// string before the constructor is evaluated.
				if (typeSymbol.SpecialType == SpecialType.System_String)
				{
					if (node.Type.GetNormalizedText() == "String" || node.Type.GetNormalizedText() == "string")
					{
						if (node.ArgumentList?.Arguments.Count > 0)
						{
							var args = node.ArgumentList.Arguments;
							if (args.Count == 2)
							{
								var firstArg = Model.GetTypeSymbol(args[0].Expression);
								var secondArg = Model.GetTypeSymbol(args[1].Expression);
								// Only the (char, integer) constructor overload is handled.
								if (firstArg?.SpecialType == SpecialType.System_Char && (secondArg?.SpecialType ?? SpecialType.None).IsIntegerType())
								{
									IVirtualVariable varSize = GetVirtualVariables(args[0].Expression).FirstOrDefault();
									IVirtualVariable varCount = GetVirtualVariables(args[1].Expression).FirstOrDefault();
									if (varSize is IntegerVariable sizeIntVariable)
									{
										if (varCount is IntegerVariable countIntVariable)
										{
											// Both arguments must be single known values, so the
											// High of their first range is that value.
											if (sizeIntVariable.Value.IsSingleValue && countIntVariable.Value.IsSingleValue)
											{
												BigInteger size = sizeIntVariable.Value.GetRanges().First().High;
												BigInteger count = countIntVariable.Value.GetRanges().First().High;
												// The character code must fit 0..65535 and the count
												// must be 0..1000. Example: new string('a', 3) gives
												// size 97 and count 3, so value is "aaa".
												if (size >= 0 && size <= char.MaxValue && count >= 0 && count <= 1000)
												{
													char ch = (char)(ushort)size;
													StringVirtualValue strValue = new StringVirtualValue();
													string value = new string(ch, (int)count);
													strValue.AppendConstant(value);
													// The string variable sits ahead of the reference
													// variable added below, so this node's result list
													// holds both.
													virtualVariables.Add(new StringVariable(node, null, strValue));

													IntegerVirtualValue intValue =
														new IntegerVirtualValue(SpecialType.System_Int32);
													intValue.AppendConstant(value.Length);

													// This replaces the reference value built above, so
													// the appended type is not carried over; the count
													// is the string length, e.g. 3 for "aaa".
													virtualValue =
														new ReferenceVirtualValue(isNull: false,
															contractExpression: GetContractExpression(null),
															count: intValue);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else if (typeSymbol?.Name == "Tuple")
			{
				// Only System.Tuple is handled, not a type named Tuple in another namespace.
				if (typeSymbol?.ContainingNamespace?.Name == nameof(System))
				{
					// Numbering starts at 1 to match Item1; itemId advances even when an argument
					// yields no usable value, so later items keep their positions.
					int itemId = 1;
					if (node.ArgumentList is { } args)
					{
						foreach (var arg in args.Arguments)
						{
							var propName = SyntaxFactory.IdentifierName("Item" + itemId);
							List<IVirtualValue> valMembers = null;
							var varsList = GetVirtualVariables(arg.Expression);
							foreach(var head in varsList)
							{
								IVirtualValue val = head.GetValue();
								// Dummy values carry no information and are left out; if none
								// remain, no member is recorded for that item.
								if (!(val is DummyVirtualValue))
								{
									if (valMembers == null)
										valMembers = new List<IVirtualValue>();

									valMembers.Add(val);
								}
							}
							if (valMembers != null)
								virtualValue.AddOrUpdateMemberValues(Model, propName, valMembers);
							++itemId;
						}
					}
				}
			}
			// The count is initialized for every created object, including the string and tuple
			// cases.
			VirtualValuesCountHelper.InitializeCount(Model, node, virtualValue, Container);
			virtualVariables.Add(new ReferenceVariable(node, null, virtualValue));
			Results.Add(node, virtualVariables);
			// Children, including any initializer, are visited only after this node's entry exists
			// in Results.
			base.VisitObjectCreationExpression(node);
			ProcessInterproceduralNode(node, null, node.ArgumentList);
			TransferTaintAnnotationIfNecessary(node, null);
			SetXmlReaderStateIfNecessary(node, typeSymbol);
		}

		/// <summary>
		/// Anonymous objects get a bare reference value with no count and no member values.
		/// </summary>
		public override void VisitAnonymousObjectCreationExpression(AnonymousObjectCreationExpressionSyntax node)
		{
			var reference = new ReferenceVirtualValue();

			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new ReferenceVariable(node, null, reference)
				});

			base.VisitAnonymousObjectCreationExpression(node);
		}

		public override void VisitArrayCreationExpression(ArrayCreationExpressionSyntax node)
		{
			var reference = new ReferenceVirtualValue();
			// Array sizes feed the count through the same helper that object creation uses.
			VirtualValuesCountHelper.InitializeCount(Model, node, reference, Container);

			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new ReferenceVariable(node, null, reference)
				});
			base.VisitArrayCreationExpression(node);
		}

		public override void VisitImplicitArrayCreationExpression(ImplicitArrayCreationExpressionSyntax node)
		{
			var reference = new ReferenceVirtualValue();
			VirtualValuesCountHelper.InitializeCount(Model, node, reference, Container);

			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new ReferenceVariable(node, null, reference)
				});
			base.VisitImplicitArrayCreationExpression(node);
		}

		/// <summary>
		/// Stack allocations are not modelled; the dummy is added after the children are visited.
		/// </summary>
		public override void VisitStackAllocArrayCreationExpression(StackAllocArrayCreationExpressionSyntax node)
		{
			base.VisitStackAllocArrayCreationExpression(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		/// <summary>
		/// Merges the values of all arms into one result list for the switch expression.
		/// </summary>
		public override void VisitSwitchExpression(SwitchExpressionSyntax node)
		{
			base.VisitSwitchExpression(node);

			// Arms whose expression has no Results entry map to null.
			var varsSets = node.Arms.Select((arm) =>
			{
				// dependent expressions aren't analyzed
				if (!Results.ContainsKey(arm.Expression))
					return null;

				return Results[arm.Expression];
			});

			List<IVirtualValue> resVals = null;

			// dependent expressions aren't analyzed
			if (!varsSets.Any((res) => (res is null || !res.Any())))
			{
				foreach (var vars in varsSets)
				{
					// The first arm seeds the accumulated values with all of its values.
					if (resVals is null)
					{
						resVals = new List<IVirtualValue>();
						foreach (var @var in vars)
						{
							resVals.Add(@var.GetValue());
						}

						continue;
					}

					// Each accumulated value is ORed with the first non-dummy value of the same
					// runtime type in this arm, and values without a match are dropped. Example:
					// arms giving integer 1 and integer 2 yield one value covering 1 or 2; an
					// integer arm followed by a string-only arm leaves nothing.
					List<IVirtualValue> res = new List<IVirtualValue>();

					foreach (var resVal in resVals)
					{
						IVirtualValue val = null;
						foreach (var var in vars)
						{
							var curVal = var.GetValue();
							if (curVal is DummyVirtualValue)
							{
								continue;
							}

							if (curVal.GetType() == resVal.GetType())
							{
								val = curVal;
								break;
							}
						}

						// dependent expressions of different types aren't analyzed
						if (val != null)
						{
							res.Add(resVal.OrOperator(val));
						}
					}

					resVals = res;
				}
			}

			// Only surviving merged values are turned into variables for the switch node.
			if (resVals != null && resVals.Any())
			{
				Results.Add(node, resVals.SelectOrNull((resVal) => resVal.GetVariableForValue(node)));
			}
		}

		/// <summary>
		/// Type syntax gets a placeholder entry after its children are visited.
		/// </summary>
		public override void VisitArrayType(ArrayTypeSyntax node)
		{
			base.VisitArrayType(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		public override void VisitPointerType(PointerTypeSyntax node)
		{
			base.VisitPointerType(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		public override void VisitOmittedArraySizeExpression(OmittedArraySizeExpressionSyntax node)
		{
			base.VisitOmittedArraySizeExpression(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		public override void VisitOmittedTypeArgument(OmittedTypeArgumentSyntax node)
		{
			base.VisitOmittedTypeArgument(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		/// <summary>
		/// An entry already recorded while visiting the children is kept; a dummy is added only
		/// when none exists.
		/// </summary>
		public override void VisitAwaitExpression(AwaitExpressionSyntax node)
		{
			base.VisitAwaitExpression(node);
			if (!Results.ContainsKey(node))
			{
				Results.Add(
					node,
					new List<IVirtualVariable>()
					{
						new DummyVariable(node, null, new DummyVirtualValue())
					});
			}
		}

		/// <summary>
		/// Indexer targets inside object initializers are not modelled.
		/// </summary>
		public override void VisitImplicitElementAccess(ImplicitElementAccessSyntax node)
		{
			base.VisitImplicitElementAccess(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		public override void VisitInitializerExpression(InitializerExpressionSyntax node)
		{
			base.VisitInitializerExpression(node);
			// This runs only for initializers directly under an object creation; because the
			// creation visit adds its entry before visiting children, that entry is normally
			// present here.
			if (node.Parent is ObjectCreationExpressionSyntax objectCreationSyntax &&
			    Results.ContainsKey(objectCreationSyntax))
			{
				List<(SyntaxNode, IEnumerable<IVirtualVariable>)> vars = new();
				foreach (var expression in node.Expressions)
				{
					// Only member assignments are collected; expressions in collection
					// initializers are skipped.
					if (expression is AssignmentExpressionSyntax assignment)
					{
						var rhsVars = GetVirtualVariables(assignment.Right);
						// Assignments whose right side yields only dummy variables add nothing.
						if (rhsVars.Any(variable => variable is not DummyVariable))
						{
							vars.Add((assignment.Left, rhsVars));
						}
					}
				}

				var objectValues = Results[objectCreationSyntax];
				foreach (var value in objectValues)
				{
					// Each member-containing value of the created object gets the right-side
					// values, keyed by the left-side syntax. Example: new P { Name = s } records
					// the values of s under Name.
					if (value.GetValue() is MemberContainingValue valWithMembers)
					{
						foreach (var (expressionValSyntax, rhsVars) in vars)
						{
							valWithMembers.AddOrUpdateMemberValues(Model, expressionValSyntax,
								rhsVars.SelectOrNull((var => var.GetValue())));
						}
					}
				}
			}

			// The initializer node itself has no value of its own.
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		/// <summary>
		/// Typed-reference expressions are not modelled.
		/// </summary>
		public override void VisitMakeRefExpression(MakeRefExpressionSyntax node)
		{
			base.VisitMakeRefExpression(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		public override void VisitRefTypeExpression(RefTypeExpressionSyntax node)
		{
			base.VisitRefTypeExpression(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		public override void VisitRefValueExpression(RefValueExpressionSyntax node)
		{
			base.VisitRefValueExpression(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		/// <summary>
		/// Query expressions are not modelled.
		/// </summary>
		public override void VisitQueryExpression(QueryExpressionSyntax node)
		{
			base.VisitQueryExpression(node);
			Results.Add(
				node,
				new List<IVirtualVariable>
				{
					new DummyVariable(node, null, new DummyVirtualValue())
				});
		}

		/// <summary>
		/// Returns the first value of type T among the node's variables, or null when the node has
		/// no entry or no value matches.
		/// </summary>
		private T GetValueFromResults<T>(ExpressionSyntax expr)
			where T : class, IVirtualValue
		{
			if (!Results.TryGetValue(expr, out var exprValues))
				return null;
			foreach (var value in exprValues)
			{
				if (value.GetValue() is T castedValue)
				{
					return castedValue;
				}
			}

			return null;
		}

		private void SetXmlReaderStateIfNecessary(ObjectCreationExpressionSyntax objectCreationNode,
			ITypeSymbol objectCreationTypeSmb)
		{
			// The lookups are passed as delegates so the helper can read argument and property
			// values of the creation.
			var xmlReaderStates = XmlParsersAnalysisUtils.GetXmlReaderState(
				Model,
				objectCreationNode,
				objectCreationTypeSmb,
				GetValueFromResults<IntegerVirtualValue>,
				GetValueFromResults<BooleanVirtualValue>,
				GetValueFromResults<ReferenceVirtualValue>);
			if (xmlReaderStates != default)
			{
				// The states are attached to the created reader's reference value, which was added
				// to Results before this call.
				var xmlReaderRefValue = GetValueFromResults<ReferenceVirtualValue>(objectCreationNode);
				if (xmlReaderRefValue != null)
				{
					foreach (var stateSetting in xmlReaderStates)
					{
						xmlReaderRefValue.AppendXmlReaderStateAnnotation(stateSetting.Value);
					}
				}
			}
		}

		/// <summary>
		/// Returns true only for an assignment whose left side carries a taint annotation and names
		/// a property whose annotation marks a property-to-object taint relation. The out values
		/// can be filled even when false is returned.
		/// </summary>
		internal static bool IsPropertyThatLinksObjectWithTaintAnnotation(SemanticModelAdapter model,
			Dictionary<SyntaxNode, List<IVirtualVariable>> results, ExpressionSyntax expression,
			out SyntaxNode taintSource, out SanitizationType sanitizationType)
		{
			taintSource = null;
			sanitizationType = SanitizationType.None;
			if (expression is AssignmentExpressionSyntax assignment)
			{
				if (ContainsTaintAnnotationOnLhs(results, assignment, out taintSource, out sanitizationType))
				{
					if (model.TryGetSymbol(assignment.Left, out IPropertySymbol prop))
					{
						return model.GetPropertyAnnotation(prop)?.IsPropertyToObjectTaintRelation ?? false;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only the first ReferenceVirtualValue of the expression decides the result: if it has no
		/// taint annotation, the loop stops and false is returned without checking later reference
		/// values. Values of other kinds are skipped.
		/// </summary>
		internal static bool ContainsTaintAnnotationOnLhs(Dictionary<SyntaxNode, List<IVirtualVariable>> results,
			ExpressionSyntax expr, out SyntaxNode taintSource, out SanitizationType sanitizationType)
		{
			taintSource = null;
			sanitizationType = SanitizationType.None;
			if (results.ContainsKey(expr))
			{
				foreach (var variable in results[expr])
				{
					if (variable.GetValue() is ReferenceVirtualValue refVal)
					{
						var taintAnnotation = refVal.GetTaintAnnotation();
						if (taintAnnotation == null)
							break;

						taintSource = taintAnnotation.Site;
						sanitizationType = taintAnnotation.SanitizationType;
						return true;
					}
				}
			}

			return false;
		}
	}
}
