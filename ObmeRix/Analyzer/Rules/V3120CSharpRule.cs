using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using static Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeExtensions;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.TypeSymbolExtensions;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.TypeUtils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.ExpressionSyntaxExtensions;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public partial class V3120CSharpRule : ISingleErrorCodeRule,
								   IVisitWhileStatementRule,
								   IVisitDoStatementRule,
								   IVisitReturnStatementRule,
								   IVisitBreakStatementRule,
								   IVisitYieldStatementRule,
								   IVisitGotoStatementRule,
								   IVisitThrowStatementRule
	{
		class StateInfo
		{
			enum CycleType
			{
				While = 0,
				Do = 1
			}

			public StatementSyntax CycleNode { get; set; }
			CycleType Type
			{
				get
				{
					if (CycleNode is WhileStatementSyntax)
						return CycleType.While;
					else if (CycleNode is DoStatementSyntax)
						return CycleType.Do;

					throw new Exception("Undefined cycle type!");
				}
			}
			public ExpressionSyntax Condition
			{
				get
				{
					switch (this.Type)
					{
						case CycleType.While:
							return (CycleNode as WhileStatementSyntax).Condition;
						case CycleType.Do:
							return (CycleNode as DoStatementSyntax).Condition;
						default:
							throw new Exception("Undefined cycle type!");
					}
				}
			}
			public List<Tuple<SyntaxNode, bool>> CycleAlerts { get; set; } = new List<Tuple<SyntaxNode, bool>>();
			public List<Tuple<SyntaxNode, bool>> IfElseQuestions { get; set; } = new List<Tuple<SyntaxNode, bool>>();
			//Если при проходе цикла возможность вырваться меняется только в if - блоке (else нет, или в нем ничего нет, или return из цикла был внутри if), 
			//то это считается некорректным и необходима ошибка. Добавляем в коллекцию if - блок и его характер, если до него дойдет проход по "закольцованному" дереву, то
			//проверим есть ли внутри if альтернатива любым return - разрывам, если есть, то проверяем их, выводим ошибку если все ок
			public Dictionary<SyntaxNode, bool> CalculatedVars = new Dictionary<SyntaxNode, bool>();
		}

		public const string errorCode = "V3120";
		public AnalyzerType AnalyzerType => AnalyzerType.General;
		public string ErrorCode => errorCode;
		public uint Level => 1;
		public uint CWEId => 835;

		private string[] PrimitiveTypes = new[] {
			typeof(bool).FullName, typeof(byte).FullName, typeof(char).FullName, typeof(short).FullName,
			typeof(int).FullName, typeof(long).FullName, typeof(ushort).FullName, typeof(uint).FullName,
			typeof(ulong).FullName, typeof(decimal).FullName, typeof(float).FullName, typeof(double).FullName
		};

		Dictionary<SyntaxNode, StateInfo> States { get; set; } = new Dictionary<SyntaxNode, StateInfo>();

		StateInfo GetState(SyntaxNode node)
		{
			SyntaxNode nearestCycleNode = node.AncestorsAndSelf(true).FirstOrDefault(x => x.IsKindEqual(WhileStatement, DoStatement));
			if (nearestCycleNode != null && States.ContainsKey(nearestCycleNode))
				return States[nearestCycleNode];
			return null;
		}

		void OnJoinCycle(StatementSyntax cycleNode, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
		{
			StateInfo state = new StateInfo();
			state.CycleNode = cycleNode;

			// A loop whose condition is the literal false is not tracked at all, so exits inside
			// it are ignored because GetState returns null for them.
			if (state.Condition.SkipParenthesize().IsKindEqual(FalseLiteralExpression))
				return;

			this.States.Add(cycleNode, state);

			// The handler runs after the whole loop subtree is visited, so every break, return,
			// goto, throw and yield break inside has already added its alert before the verdict is
			// taken.
			visitInfo.AfterNodeVisit += (sender, e) =>
			{
				if (state.CycleNode != e.Node)
					return;

				//Группируем. Для одного if до закольцовывания прохода есть две мутации, then и else. Если эти мутации разные, то предупреждения внутри него не учитываем
				var ifElseNoAlerts = state.IfElseQuestions.GroupBy(x => x.Item1).Where(x => x.Count() == 2 && x.First().Item2 != x.Last().Item2).Select(x => x.Key);

				// An alert is dropped when any ancestor is an if whose then and else branches were
				// recorded with different flags; with a single branch recorded, its alerts still
				// count.
				var invalidData = state.CycleAlerts.Where(x => !x.Item1.Ancestors(true).Any(y => ifElseNoAlerts.Any(z => y == z)));
				//Дожидаемся "закольцовывания" прохода и обрабатываем собранные данные
				if (invalidData.Any())
				{
					bool hasError = false;
					// A single alert means no exit was visited inside the body, so the loop
					// condition's own result decides.
					if (invalidData.Count() == 1)
						hasError = invalidData.First().Item2;
					else
						hasError = invalidData.Select(x => x.Item2).ToList().GetRange(1, invalidData.Count() - 1).All(x => x);

					//Если все результаты проверки условий в проходе цикла некорректные, то выдает ошибку
					if (hasError)
					{
						string fullMessage = AnalyzerResources.V3120Message;

						var problemSyntaxNodes = invalidData.Where(x => x.Item2).Select(x => x.Item1).ToList();
						if (problemSyntaxNodes.Any())
						{
							var verboseTarget = problemSyntaxNodes.First();
							problemSyntaxNodes.Insert(0, state.Condition);
							var alerts = problemSyntaxNodes.Select(x => x.GetLineNumber()).Distinct().Take(5);
							string verbose = string.Format(AnalyzerResources.V3120VerboseMessage, verboseTarget.GetNormalizedText());
							e.Results.AppendError(this, alerts, fullMessage, verbose);
						}
						else
						{
							e.Results.AppendError(this, state.Condition, fullMessage);
						}
					}
				}
				// The state is removed once the loop is finished, so GetState for a later node
				// never finds a completed loop; without this a nested or following loop could
				// inherit stale alerts.
				this.States.Remove(cycleNode);
				state = null;
			};

			List<SyntaxNode> targetVars = new List<SyntaxNode>();
			bool result = !IsChangedExpression(state, model, state.Condition, targetVars);

			var alert = targetVars.FirstOrDefault();
			// A literal true condition, or one with no variable found, is recorded as not flagged,
			// so the verdict then rests on the exits in the body.
			if (alert == null || state.Condition.SkipParenthesize().IsKindEqual(TrueLiteralExpression))
			{
				alert = state.Condition;
				result = false;
			}
			state.CycleAlerts.Add(new Tuple<SyntaxNode, bool>(alert, result));
		}

		void OnBreakCycle(SyntaxNode breakNode, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
		{
			StateInfo state = GetState(breakNode);

			// Exits inside a lambda or anonymous method leave the delegate, not the loop, so they
			// are not counted.
			if (state == null || IsVariableInLambda(model, breakNode, state.CycleNode))
				return;

			var preConditions = FindTopConditions(state, model, breakNode);

			// An exit with no guarding condition inside the loop adds no alert.
			if (!preConditions.Any())
				return;

			List<SyntaxNode> targets = new List<SyntaxNode>();
			// Results are boxed so that the comparison with chainState.Last() below is by
			// reference and singles out only the last item, not every equal bool.
			var chainState = preConditions.Select(x => (object)IsChangedExpression(state, model, x, targets)).ToArray();

			var alert = targets.FirstOrDefault();
			// An exit is flagged only when its innermost guarding condition, the last item, is
			// unchanged and at least one outer condition is also unchanged; conditions are
			// collected from the exit outward to the loop.
			bool result = chainState.Any(x => !(bool)x && (x != chainState.Last())) && !(bool)chainState.Last();

			if (alert == null)
			{
				alert = state.Condition;
				result = false;
			}
			state.CycleAlerts.Add(new Tuple<SyntaxNode, bool>(alert, result));
		}

		private List<ExpressionSyntax> FindTopConditions(StateInfo state, SemanticModelAdapter model, SyntaxNode node, bool exceptedCycle = false)
		{
			List<ExpressionSyntax> result = new List<ExpressionSyntax>();

			Action<ExpressionSyntax> add = x => { if (!result.Contains(x)) result.Add(x); };
			// When the node is the loop or contains it, only the loop itself is examined;
			// otherwise ancestors are walked outward from the node.
			var topExpressions = node == state.CycleNode || node.Contains(state.CycleNode) ? (new[] { state.CycleNode }) as IEnumerable<SyntaxNode> : node.Ancestors(true);
			foreach (var bh in topExpressions)
			{
				// With exceptedCycle the loop's own condition is left out, so only conditions
				// between the node and the loop are returned.
				if (exceptedCycle && bh == state.CycleNode)
					break;

				if (bh is IfStatementSyntax)
				{
					var ifNode = bh as IfStatementSyntax;
					// Records which branch of the if holds the node: true for the then branch,
					// false for the else; each pair is stored at most once.
					if (ifNode.Statement.Contains(node))
					{
						if (!state.IfElseQuestions.Any(x => ifNode == x.Item1 && x.Item2))
							state.IfElseQuestions.Add(new Tuple<SyntaxNode, bool>(ifNode, true));
					}
					else
					{
						if (!state.IfElseQuestions.Any(x => ifNode == x.Item1 && !x.Item2))
							state.IfElseQuestions.Add(new Tuple<SyntaxNode, bool>(ifNode, false));
					}
					add(ifNode.Condition);
				}
				else if (bh is WhileStatementSyntax)
				{
					if (bh == state.CycleNode)
						add((bh as WhileStatementSyntax).Condition);
				}
				else if (bh is DoStatementSyntax)
				{
					if (bh == state.CycleNode)
						add((bh as DoStatementSyntax).Condition);
				}
				else if (bh is ConditionalExpressionSyntax)
				{
					add((bh as ConditionalExpressionSyntax).Condition);
				}

				// The walk stops at the tracked loop, so conditions outside it are never
				// collected.
				if (bh == state.CycleNode)
					break;
			}
			return result;
		}

		/// <summary>
		/// Проверяет, меняется ли в выражении хоть одна переменная, определяющая открытость цикла
		/// </summary>
		bool IsChangedExpression(StateInfo state, SemanticModelAdapter model, ExpressionSyntax mainExp, List<SyntaxNode> targetVars, List<SyntaxNode> itselfRecursionProtect = null)
		{
			//Если метод входит в состав выражения, то сразу выкидываем true, потому что нет гарантий, что он не поменяет цикличные переменные
			if (mainExp.DescendantNodesAndSelf().Any(x => IsExpressionCanChangeVariable(model, x, mainExp)))
				return true;

			bool result = false;

			//Вытаскиваем все переменные из выражения
			var vars = EjectVariables(model, mainExp);
			var cycleVars = EjectVariables(model, state.CycleNode);
			//Проверяем каждую переменную выражения
			foreach (var varNode in vars)
			{
				// A variable already under check higher in the recursion is taken as changed,
				// which stops endless recursion on self-referencing assignments.
				if (itselfRecursionProtect != null && itselfRecursionProtect.Any(x => IsSomeVariable(model, varNode, x)))
				{
					result = true;
					continue;
				}

				var skipped = IsSkipedNode(model, varNode);
				// Null from IsSkipedNode stops the analysis and the expression is treated as
				// changed.
				if (!skipped.HasValue)
					return true;

				if (skipped == true)
					continue;

				if (IsExternalChangedVariable(model, varNode))
					return true;

				bool add = true;
				var toCheck = cycleVars.Where(x => IsSomeVariable(model, x, varNode));
				foreach (var bh in toCheck)
				{
					// The occurrence being checked is skipped so it is not compared with itself.
					if (bh != varNode && IsChangedVariable(state, model, bh, targetVars, itselfRecursionProtect))
					{
						result = true;
						add = false;
					}
				}

				// Only variables not shown to change are kept as targets; the first one becomes
				// the node reported in the alert.
				if (add)
					targetVars.Add(varNode);
			}
			return result;
		}

		/// <summary>
		/// Получение всех переменных в выражении
		/// </summary>
		IEnumerable<SyntaxNode> EjectVariables(SemanticModelAdapter model, SyntaxNode node)
		{
			return node.DescendantNodesAndSelf().Where(x => x.IsKindEqual(VariableDeclarator, IdentifierName)).ToList();
		}

		/// <summary>
		/// Проверяет заметил ли на сколько - нибудь важное события переменная в классе
		/// </summary>
		bool? IsVarChangedInClass(SemanticModelAdapter model, StateInfo info, SyntaxNode methodId, SyntaxNode classId, SyntaxNode varId)
		{
			if (info == null || methodId == null || classId == null)
				return null;

			var baseIndID = model.GetSymbol(varId);
			if (baseIndID == null)
				return null;

			// Any variable that is not private is taken as changed from elsewhere.
			if (baseIndID.DeclaredAccessibility != Accessibility.Private)
				return true;

			var baseClassID = model.GetTypeSymbol(classId);

			if (baseClassID == null)
				return null;

			foreach (var bc in baseClassID.DeclaringSyntaxReferences)
			{
				foreach (var node in bc.GetSyntax().DescendantNodes().OfType<IdentifierNameSyntax>())
					if (!methodId.Contains(node) && IsSomeVariable(model, node, varId) && IsExpressionCanChangeVariable(model, node, classId) && !node.IsKindEqual(VariableDeclarator))
						if (!node.Ancestors().Any(x => x.IsKindEqual(SetAccessorDeclaration)))
							return true;
			}

			return false;
		}

		/// <summary>
		/// Проверяет изменилась ли переменная прямо или косвенно в результате недетерменированных действий в этом участке кода
		/// </summary>
		bool IsChangedVariable(StateInfo state, SemanticModelAdapter model, SyntaxNode node, List<SyntaxNode> targets, List<SyntaxNode> itselfRecursionProtect = null)
		{
			//Если значение уже проверяли, используем его
			var statedValue = state.CalculatedVars.FirstOrDefault(x => x.Key == node);

			// A variable written in both the then and else branches of a recorded if is always
			// treated as changed, and this overrides any cached value.
			if (state.IfElseQuestions.Where(x => x.Item1 is IfStatementSyntax).Select(x => x.Item1 as IfStatementSyntax).Where(x => x.Statement != null && x.Else != null).Any(y => y.Statement.DescendantNodesAndSelf().Any(z => IsSomeVariable(model, z, node) && IsExpressionCanChangeVariable(model, z, y.Statement)) &&
																																			  y.Else.DescendantNodesAndSelf().Any(z => IsSomeVariable(model, z, node) && IsExpressionCanChangeVariable(model, z, y.Else))))
			{
				if (statedValue.Key == null)
					state.CalculatedVars.Add(node, true);
				else
					state.CalculatedVars[node] = true;
				return true;
			}

			if (statedValue.Key != null)
				return statedValue.Value;

			//Иначе определяем нужно ли его пересчитать
			var symbol = model.GetSymbol(node);
			// An unresolved symbol or a volatile field is taken as changed.
			if (symbol == null || (symbol as IFieldSymbol)?.IsVolatile == true)
				return true;

			if (node.AncestorsAndSelf(true).Any(x => IsExpressionCanChangeVariable(model, x, node)))
			{
				if (itselfRecursionProtect == null)
					itselfRecursionProtect = new List<SyntaxNode>();
				itselfRecursionProtect.Add(node);
				//Проверяем, есть ли в перезаписывающем выражении отрицательный результат проверки
				bool needChange = !FindTopConditions(state, model, node, true).Any(x => !IsChangedExpression(state, model, x, targets, itselfRecursionProtect));

				//Сохраняем значение результат в найденное значение
				state.CalculatedVars.Add(node, needChange);
				return needChange;
			}

			return false;
		}

		/// <summary>
		/// Проверяет, являются ли два узла одной и той же переменной
		/// </summary>
		bool IsSomeVariable(SemanticModelAdapter model, SyntaxNode a, SyntaxNode b)
		{
			Func<SyntaxNode, bool> constQuality = delegate (SyntaxNode node) { return node.IsKindEqual(ReturnStatement, BreakStatement, YieldBreakStatement, GotoStatement, ThrowStatement); };

			// Exit statements compare equal only to other exit statements and never to variables.
			if (constQuality(a))
				return constQuality(b);

			return model.AreNodesTheSameVariable(
										   a,
										   b,
										   NodesComparrisonOptions.IgnoreCircularShift |
										   NodesComparrisonOptions.IgnoreLogicalNot |
										   NodesComparrisonOptions.IgnorePrefix |
										   NodesComparrisonOptions.IgnorePostfix |
										   NodesComparrisonOptions.IgnoreCast |
										   NodesComparrisonOptions.IgnoreVolatile |
										   NodesComparrisonOptions.IgnoreCastAs |
										   NodesComparrisonOptions.IgnoreElementAccess |
										   NodesComparrisonOptions.CompareIdentifierForVarDeclarator);
		}

		/// <summary>
		/// Находится ли в DescendantNodes узла node - узел baseNode (причем он ближайший)
		/// </summary>
		bool IsVariableInLambda(SemanticModelAdapter model, SyntaxNode node, SyntaxNode baseNode)
		{
			// Walks up from node; reaching baseNode first gives false, reaching a lambda or
			// anonymous method first gives true.
			while (node != null)
			{
				if (baseNode == node)
					return false;
				else if (node.Kind() == AnonymousMethodExpression || node.Kind() == ParenthesizedLambdaExpression || node.Kind() == SimpleLambdaExpression)
					return true;
				node = node.Parent;
			}

			return false;
		}

		/// <summary>
		/// Возможно ли в ходе расчета ошибочного выражения, что в нем получается новое значение переменной
		/// </summary>
		bool IsExpressionCanChangeVariable(SemanticModelAdapter model, SyntaxNode node, SyntaxNode baseNode)
		{
			if (node is ArgumentSyntax)
				node = (node as ArgumentSyntax).Expression;

			//Если выражение содержит присвоение
			if (node.AncestorsAndSelf(true).OfType<AssignmentExpressionSyntax>().Any())
				return true;

			//Анализ объявления переменной в выражении, к которому применен оператор
			if (node.AncestorsAndSelf(true).OfType<VariableDeclaratorSyntax>().Any(x => IsSomeVariable(model, x, baseNode)))
				return true;

			//Анализ выражения на предмет примитивности
			var expType = model.GetTypeSymbol(node);

			if (expType != null)
			{
				//Если тип выражения проверяем примитивный и недетерменированный
				if (PrimitiveTypes.Contains(expType.FullName()) || expType.TypeKind == TypeKind.Enum)
				{
					//Постфиксные и префиксные инкремент и декремент меняют значение переменной
					if (node.AncestorsAndSelf(true).Any(x => x.IsKindEqual(PostDecrementExpression, PostIncrementExpression)))
						return true;
					if (node.AncestorsAndSelf(true).Any(x => x.IsKindEqual(PreDecrementExpression, PreIncrementExpression)))
						return true;
					// For primitive or enum values passed as an argument, only ref or out
					// arguments count as a change.
					if ((node.AncestorsAndSelf(true).OfType<ArgumentSyntax>().FirstOrDefault()) != null)
						//Аргументы, переданные по ref и out, могут быть изменены
						return !String.IsNullOrEmpty(node.AncestorsAndSelf(true).OfType<ArgumentSyntax>().First().RefOrOutKeyword.Text);
				}
			}
			return false;
		}

		/// <summary>
		/// Определяет константность ноды: является ли она литералом либо объявленной константой
		/// null - используется для остановки анализа
		/// </summary>
		bool? IsSkipedNode(SemanticModelAdapter model, SyntaxNode node)
		{
			if (node.IsLiteral())
				return true;

			if (node.IsKindEqual(TypeOfExpression, SizeOfExpression, CheckedExpression, UncheckedExpression, DefaultExpression))
				return true;

			//Для обращения по индексу анализ прерывается
			if (node.Ancestors(true).Any(x => x.IsKindEqual(ElementAccessExpression)))
				return null;

			var symbol = model.GetSymbol(node);
			var symbolType = model.GetTypeSymbol(node);
			if (symbol != null && symbolType != null)
			{
				// Array and unknown types stop the analysis.
				if (symbolType.TypeKind == TypeKind.Unknown || symbolType.TypeKind == TypeKind.Array)
				{
					//Некоторые типы до сих пор не придумали, как свободно проверить изменилась ли их значение в результате действий над ними, поэтому проверка прерывается
					return null;
				}
				if (symbol.Kind == SymbolKind.NamedType)
				{
					//Общее правило для типов - выходим
					return true;
				}

				if (symbol.Kind == SymbolKind.Field)
				{
					var field = (IFieldSymbol)symbol;
					// Constant fields never change and are skipped.
					if (field.IsConst || field.HasConstantValue)
						return true;
				}

			}

			return false;
		}

		public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node, AnalysisResults results)
			=> OnJoinCycle(node, model, visitInfo, results);

		public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
			=> OnJoinCycle(node, model, visitInfo, results);

		public void VisitReturnStatement(SemanticModelAdapter model, VisitInfo visitInfo, ReturnStatementSyntax node, AnalysisResults results)
			=> OnBreakCycle(node, model, visitInfo, results);

		public void VisitBreakStatement(SemanticModelAdapter model, VisitInfo visitInfo, BreakStatementSyntax node, AnalysisResults results)
			=> OnBreakCycle(node, model, visitInfo, results);

		public void VisitYieldStatement(SemanticModelAdapter model, VisitInfo visitInfo, YieldStatementSyntax node, AnalysisResults results)
		{
			//Нас интересуют только break
			if (node.Kind() == YieldBreakStatement)
				OnBreakCycle(node, model, visitInfo, results);
		}

		public void VisitGotoStatement(SemanticModelAdapter model, VisitInfo visitInfo, GotoStatementSyntax node, AnalysisResults results)
			=> OnBreakCycle(node, model, visitInfo, results);

		public void VisitThrowStatement(SemanticModelAdapter model, VisitInfo visitInfo, ThrowStatementSyntax node, AnalysisResults results)
			=> OnBreakCycle(node, model, visitInfo, results);
	}
}
