using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// V3082 Thread object is created but is not started.
	/// </summary>
	public class V3082CSharpRule : ISingleErrorCodeRule, IVisitObjectCreationExpressionRule
	{
		/// <summary>
		/// This is the diagnostic ID.
		/// </summary>
		public const string errorCode = "V3082";
		/// <summary>
		/// This is the rule level.
		/// </summary>
		private const uint defaultLevel = 2u;
		/// <summary>
		/// Full name of Thread type
		/// </summary>
		private static readonly string ThreadFullName = typeof(Thread).FullName;
		private const string ThreadStartName = "Start";
		private const string ThreadUnsafeStartName = "UnsafeStart";

		private uint level = defaultLevel;

		public AnalyzerType AnalyzerType
		{
			get { return AnalyzerType.General; }
		}

		public string ErrorCode
		{
			get { return errorCode; }
		}

		public uint Level
		{
			get { return level; }
		}

		public uint CWEId
		{
			get { return 563u; }
		}

		/// <summary>
		/// Main method of the class: checks node with <see cref="SyntaxKind.ObjectCreationExpression" /> kind
		/// for presence of diagnostic. Adds messages from <see cref="AnalyzerResources" /> resource file
		/// to the <see cref="T:Analyzer.Utils.AnalysisResults" /> creating one from entry data.
		/// </summary>
		/// <param name="model">Semantic model.</param>
		/// <param name="visitInfo">Visit info object with nesting info.</param>
		/// <param name="node">Syntax node for analyzing.</param>
		/// <param name="results">Results of analysis.</param>
		public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			ObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			if (ApplyRuleV3082(model, node, out string objName))
			{
				results.AppendError(
					ruleInfo: this,
					node: node,
					message: AnalyzerResources.V3082Message,
					verboseMessage: String.Format(AnalyzerResources.V3082VerboseMessage, objName)
				);
			}
		}

		/// <summary>
		/// Analyzed rule logic
		/// </summary>
		/// <param name="model">Semantic model of current file</param>
		/// <param name="node">Thread initialization ObjectCreationExpressionSyntax node</param>
		/// <param name="objName">Ref out parameter that provides the name of the thread variable</param>
		/// <returns></returns>
		private bool ApplyRuleV3082(SemanticModelAdapter model, ObjectCreationExpressionSyntax node, out string objName)
		{
			objName = String.Empty;
			// Compared by full type name, so only System.Threading.Thread itself matches; a
			// subclass of Thread or an unresolved type yields a different or null name and ends
			// the check.
			if (!Object.Equals(ThreadFullName, model.GetTypeSymbol(node)?.FullName()))
			{
				return false;
			}
			// A lambda whose body is the creation and whose return type is Thread hands the object
			// to its caller, so it is not reported.
			if (IsReturnFromLambda(model, node))
			{
				return false;
			}
			var assignInfo = GetAssignsObjects(model, node);
			// A thread that is not stored anywhere (for example new Thread(f).Start(), or passed
			// straight to a call) yields no targets and is never reported.
			if (assignInfo.Count == 0)
			{
				return false;
			}
			// The statements that follow the creation within its nearest enclosing scope; with no
			// such scope the rule stays silent.
			if (!TryGetEnvironmentInfo(node, out var envBlk, out var envStats))
			{
				return false;
			}
			// Every target of a chained assignment must be an unused local; the first field,
			// property or used local ends the check without a report.
			foreach (var threadVar in assignInfo)
			{
				if (!IsLocalVar(model, threadVar))
				{
					return false;
				}
				// Finds the declarator of the local, so the search can start at its declaration
				// when it lives in another scope.
				var assignVar = model.GetSymbol(NormalizeVariable(threadVar))?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
				if (!TryGetEnvironmentInfo(assignVar as VariableDeclaratorSyntax, out var assignVarEnvBlk, out var assignVarEnvStats))
				{
					return false;
				}

				// When the variable is declared in the same scope as the creation, statements are
				// taken after the creation and a later reassignment ends the search; otherwise the
				// whole scope after the declaration is searched and reassignments are not
				// considered.
				var considerReassignment = Object.Equals(assignVarEnvBlk, envBlk);
				var envNodes = considerReassignment ? envStats : assignVarEnvStats;
				var pivot = considerReassignment ? threadVar : (SyntaxNode)assignVar;

				var analyzedNodes = GetAnalysedNodes(model, pivot, envNodes, considerReassignment);

				if (IsThreadObjectUsed(model, threadVar, analyzedNodes))
				{
					return false;
				}
			}
			// The message names only the first target, e.g. for "var a = b = new Thread(f);" it
			// names "a". An empty name (such as a member access target) suppresses the report.
			objName = GetObjectName(assignInfo.First());
			return !String.IsNullOrEmpty(objName);
		}
		/// <summary>
		/// Normalize node
		/// If node is identifire then result is this node
		/// IF node is member access then result is first identifire from end in that member access
		/// </summary>
		/// <param name="node">analized node</param>
		/// <returns>Normalized node</returns>
		private static SyntaxNode NormalizeVariable(SyntaxNode node)
		{
			if (node == null)
			{
				return null;
			}
			if (node.IsKind(SyntaxKind.IdentifierName)
				|| node.IsKind(SyntaxKind.VariableDeclarator))
			{
				return node;
			}
			if (node.IsKind(SyntaxKind.SimpleMemberAccessExpression)
				|| node.IsKind(SyntaxKind.ElementAccessExpression)
				|| node.IsKind(SyntaxKind.ConditionalAccessExpression))
			{
				// For "x.y.t" or "arr[i]" this picks the last identifier in the subtree, e.g. "t"
				// for "x.y.t" or "i" for "arr[i]".
				return node.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().LastOrDefault();
			}
			return null;
		}
		/// <summary>
		/// Check that node is local variable or local variable array element
		/// </summary>
		/// <param name="model">Semantic model for symbol analyzing</param>
		/// <param name="node">analizing node</param>
		/// <returns></returns>
		private static bool IsLocalVar(SemanticModelAdapter model, SyntaxNode node)
		{
			if (node == null)
			{
				return false;
			}
			// An element access is unwrapped to its array expression, so "arr[0]" counts as local
			// when "arr" is a local.
			var checkingNode = node.IsKind(SyntaxKind.VariableDeclarator)
				? node
				: ((node as ExpressionSyntax)?.RetrieveExpression(WrappingExpressions.ElementAccess));

			return model.GetSymbol(checkingNode)?.Kind == SymbolKind.Local;
		}
		/// <summary>
		/// Check thread object initialize in arrow function
		/// </summary>
		/// <param name="node">ObjectCreationExpressionSyntax node</param>
		/// <returns></returns>
		private static bool IsReturnFromLambda(SemanticModelAdapter model, ObjectCreationExpressionSyntax node)
		{
			var lambda = node.Parent as LambdaExpressionSyntax;
			if (lambda == null)
			{
				return false;
			}
			var returnType = (model.GetSymbol(lambda) as IMethodSymbol)?.ReturnType?.FullName();
			return Object.Equals(returnType, ThreadFullName);
		}
		/// <summary>
		/// Returns nodes at assignment operation the thread object assigns to
		/// </summary>
		/// <param name="model">Semantic model</param>
		/// <param name="objCreation">ObjectCreationExpressionSyntax node</param>
		/// <returns></returns>
		private static List<SyntaxNode> GetAssignsObjects(SemanticModelAdapter model, ObjectCreationExpressionSyntax objCreation)
		{
			var result = new List<SyntaxNode>();
			// Found first, then replaced by the declarator when the declared type is exactly the
			// created type; with "Thread t = x = new Thread(f)" the declarator wins and both t and
			// x are collected.
			var parentNode = objCreation.UpToKind(SyntaxKind.SimpleAssignmentExpression);
			if (objCreation.UpToKind(SyntaxKind.VariableDeclarator) is VariableDeclaratorSyntax node)
			{
				var objCreationTypeSymbol = model.GetTypeSymbol(objCreation);
				var declaratorTypeSymbol = model.GetTypeSymbol((node.UpToKind(SyntaxKind.VariableDeclaration) as VariableDeclarationSyntax).Type);
				// A declaration such as "object o = new Thread(f)" keeps the assignment found
				// above, or nothing, instead of the declarator.
				if (SymbolExtensions.EqualsSymbol(declaratorTypeSymbol, objCreationTypeSymbol))
				{
					parentNode = node;
				}
			}
			switch (parentNode?.Kind())
			{
				case SyntaxKind.SimpleAssignmentExpression:
					result.AddRange(GetLeftPartsOfAssignment(parentNode as AssignmentExpressionSyntax));
					break;
				case SyntaxKind.VariableDeclarator:
					result.Add(parentNode);
					result.AddRange(GetLeftPartsOfAssignment((parentNode as VariableDeclaratorSyntax)?.Initializer?.Value as AssignmentExpressionSyntax));
					break;
			}
			return result;
		}
		/// <summary>
		/// Returns all threads that is assigned at an assignment operation and its left parts of nested assignments
		/// </summary>
		/// <param name="node">AssignmentExpressionSyntax node</param>
		/// <returns></returns>
		private static List<SyntaxNode> GetLeftPartsOfAssignment(AssignmentExpressionSyntax node)
		{
			var result = new List<SyntaxNode>();
			if (node != null)
			{
				// Climbs to the outermost of chained assignments so that "a = b = c = new
				// Thread(f)" yields a, b and c whichever level it starts from.
				while (node.Parent.IsKind(SyntaxKind.SimpleAssignmentExpression))
				{
					node = node.Parent as AssignmentExpressionSyntax;
				}

				do
				{
					result.Add(node.Left);
					node = node.Right as AssignmentExpressionSyntax;
				} while (node != null);
			}
			return result;
		}
		/// <summary>
		/// Returns nodes that can effect on thread variable
		/// </summary>
		/// <param name="model">Semantic model</param>
		/// <param name="threadVar">Variable that holds thread object</param>
		/// <param name="envStatements">Node statemnts that hold thread variable</param>
		/// <param name="considerReassignments">Allow consideration of variable reassignment</param>
		/// <returns></returns>
		private static IEnumerable<SyntaxNode> GetAnalysedNodes(SemanticModelAdapter model, SyntaxNode threadVar,
			List<StatementSyntax> envStatements, bool considerReassignments)
		{
			//Analyze statements up to the first return statement that is not inside an if statement
			var nextLocalFuncDecl = envStatements.FirstOrDefault(es => es.IsKind(SyntaxKind.ReturnStatement)
					&& es.UpToKind(SyntaxKind.IfStatement) == null);
			// The return itself stays in the segment (Take is given index + 1) so "return t;" can
			// still count as a use.
			var analSegmentEndIndex = nextLocalFuncDecl == null ? envStatements.Count : envStatements.IndexOf(nextLocalFuncDecl);
			var analyzedSegment = envStatements.Take(analSegmentEndIndex + 1);

			if (considerReassignments)
			{
				var firstReassignment = analyzedSegment.OfType<ExpressionStatementSyntax>()
					.Where(ess => ess.Expression.IsKind(SyntaxKind.SimpleAssignmentExpression))
					.Select(ess => ess.Expression as AssignmentExpressionSyntax)
					.Where(assign => SyntaxNodeUtils.AreNodesTheSameVariable(model, threadVar, assign.Left, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
					.FirstOrDefault();
				if (firstReassignment != null)
				{
					// Statements from the one holding the first "t = ..." onward are dropped,
					// because they refer to a different object.
					analyzedSegment = analyzedSegment.TakeWhile(statement => !statement.Contains(firstReassignment));
				}
			}
			return analyzedSegment.SelectMany(statement => statement.DescendantNodesAndSelf());
		}

		/// <summary>
		/// Finds environment block and retrives statements from block
		/// </summary>
		/// <param name="node">Syntax node that declares or retrive expression and uses variable</param>
		/// <param name="environmentBlock">Node that creates new regular scope, contains variables accessing</param>
		/// <param name="environmentStatements">Statements from environmentBlock</param>
		/// <returns></returns>
		private static bool TryGetEnvironmentInfo(SyntaxNode node, out SyntaxNode environmentBlock, out List<StatementSyntax> environmentStatements)
		{
			environmentBlock = null;
			environmentStatements = new List<StatementSyntax>();
			if (node == null)
			{
				return false;
			}
			// The nearest ancestor of one of these kinds is the scope; for if, loops and try only
			// the embedded statement or try block is used, so else, catch and finally are not
			// searched.
			environmentBlock = node.UpToKind(SyntaxKind.Block, SyntaxKind.SwitchSection,
				SyntaxKind.IfStatement, SyntaxKind.ForStatement,
				SyntaxKind.WhileStatement, SyntaxKind.DoStatement,
				SyntaxKind.TryStatement);
			if (environmentBlock == null)
			{
				return false;
			}
			if (environmentBlock.IsKind(SyntaxKind.Block))
			{
				environmentStatements.AddRange((environmentBlock as BlockSyntax).Statements);
			}
			else if (environmentBlock.IsKind(SyntaxKind.SwitchSection))
			{
				environmentStatements.AddRange((environmentBlock as SwitchSectionSyntax).Statements);
			}
			else if (environmentBlock.IsKind(SyntaxKind.IfStatement))
			{
				environmentStatements.Add((environmentBlock as IfStatementSyntax).Statement);
			}
			else if (environmentBlock.IsKind(SyntaxKind.ForStatement))
			{
				environmentStatements.Add((environmentBlock as ForStatementSyntax).Statement);
			}
			else if (environmentBlock.IsKind(SyntaxKind.WhileStatement))
			{
				environmentStatements.Add((environmentBlock as WhileStatementSyntax).Statement);
			}
			else if (environmentBlock.IsKind(SyntaxKind.DoStatement))
			{
				environmentStatements.Add((environmentBlock as DoStatementSyntax).Statement);
			}
			else if (environmentBlock.IsKind(SyntaxKind.TryStatement))
			{
				environmentStatements.AddRange((environmentBlock as TryStatementSyntax).Block.Statements);
			}
			else
			{
				return false;
			}
			//select only some counts of statements
			environmentStatements = environmentStatements
				.SkipWhile(dn => !dn.Contains(node))
				.Skip(1) //skip init thread statement
				.ToList(); //ToList() to avoid multiple enumeration and Count() property warning
			return true;
		}
		/// <summary>
		/// retrives string that means thread var name at <param name="node"></param>
		/// </summary>
		/// <param name="node">SyntaxNode that will be proccessed to name retrieval</param>
		/// <returns></returns>
		private static string GetObjectName(SyntaxNode node)
		{
			var objName = String.Empty;
			if (node.IsKind(SyntaxKind.VariableDeclarator))
			{
				objName = (node as VariableDeclaratorSyntax).Identifier.ValueText;
			}
			else if (node.IsKind(SyntaxKind.IdentifierName))
			{
				objName = (node as IdentifierNameSyntax).Identifier.ValueText;
			}
			else if (node.IsKind(SyntaxKind.ElementAccessExpression))
			{
				// Text of the whole expression, e.g. "arr[0]".
				objName = node.GetNormalizedText();
			}
			return objName;
		}

		/// <summary>
		/// Checks that node list has at least one of operation that use thread object
		/// E.g., thread is passed to another function, thread Start function is using
		/// </summary>
		/// <param name="model">semantic model for symbol analyzing</param>
		/// <param name="threadVar">The node that contain thread object</param>
		/// <param name="analyzedNodesSegment">Node list that will be proccessed</param>
		/// <returns></returns>
		private static bool IsThreadObjectUsed(SemanticModelAdapter model, SyntaxNode threadVar, IEnumerable<SyntaxNode> analyzedNodesSegment)
		{
			var retStatements = analyzedNodesSegment.OfType<ReturnStatementSyntax>();
			var args = analyzedNodesSegment.OfType<ArgumentSyntax>();
			var memberAccNodes = analyzedNodesSegment.OfType<MemberAccessExpressionSyntax>();
			var conditionalAccNodes = analyzedNodesSegment.OfType<ConditionalAccessExpressionSyntax>();
			var identifiers = analyzedNodesSegment.OfType<IdentifierNameSyntax>();

			// An array element is treated as used when the array identifier reappears later in the
			// member body, and also when that cannot be decided (null).
			if (threadVar.IsKind(SyntaxKind.ElementAccessExpression) && IsArrayUsed(model, threadVar as ElementAccessExpressionSyntax) != false)
			{
				return true;
			}
			if (IsReturnThreadObj(model, threadVar, retStatements)
				|| IsThreadObjStart(model, threadVar, memberAccNodes)
				|| IsThreadObjStart(model, threadVar, conditionalAccNodes)
				|| IsThreadObjIsArg(model, threadVar, args)
				|| IsClosedObject(model, threadVar, identifiers))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks that return nodes returns thread object
		/// </summary>
		/// <param name="model">semantic model for symbol analyzing</param>
		/// <param name="threadNode">The node that contain thread object</param>
		/// <param name="returnNodes">Nodes with return</param>
		/// <returns></returns>
		private static bool IsReturnThreadObj(SemanticModelAdapter model, SyntaxNode threadNode, IEnumerable<ReturnStatementSyntax> returnNodes)
		{
			return returnNodes
				.Any(p => SyntaxNodeUtils.AreNodesTheSameVariable(model, p.Expression, threadNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways));
		}
		/// <summary>
		/// Checks that node is given using args nodes
		/// </summary>
		/// <param name="model">semantic model for symbol analyzing</param>
		/// <param name="threadNode">The node that contain thread object</param>
		/// <param name="args">Arg node list</param>
		/// <returns></returns>
		private static bool IsThreadObjIsArg(SemanticModelAdapter model, SyntaxNode threadNode, IEnumerable<ArgumentSyntax> args)
		{
			return args
				.Any(p => SyntaxNodeUtils.AreNodesTheSameVariable(model, p.Expression, threadNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)
					&& threadNode.SpanStart < p.SpanStart);
		}
		/// <summary>
		/// Checks that node is using at member access expression
		/// </summary>
		/// <param name="model">semantic model for symbol analyzing</param>
		/// <param name="threadNode">The node that contain thread object</param>
		/// <param name="memAccessNodes">Member access expressions nodes list</param>
		/// <returns></returns>
		private static bool IsThreadObjStart(SemanticModelAdapter model, SyntaxNode threadNode, IEnumerable<MemberAccessExpressionSyntax> memAccessNodes)
		{
			return memAccessNodes.Any(p =>
			{
				return SyntaxNodeUtils.AreNodesTheSameVariable(model, p.Expression, threadNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)
					&& p.Name is IdentifierNameSyntax identifierName
					&& (Object.Equals(identifierName.Identifier.ValueText, ThreadStartName) || Object.Equals(identifierName.Identifier.ValueText, ThreadUnsafeStartName))
					&& threadNode.SpanStart < p.SpanStart;
			});
		}
		/// <summary>
		/// Checks that node is using at condition access expression
		/// </summary>
		/// <param name="model">semantic model for symbol analyzing</param>
		/// <param name="threadNode">The node that contain thread object</param>
		/// <param name="condAccessNodes">Condition access expressions nodes list</param>
		/// <returns></returns>
		private static bool IsThreadObjStart(SemanticModelAdapter model, SyntaxNode threadNode, IEnumerable<ConditionalAccessExpressionSyntax> condAccessNodes)
		{
			return condAccessNodes.Any(p =>
			{
				return SyntaxNodeUtils.AreNodesTheSameVariable(model, p.Expression, threadNode, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)
					&& p.GetExpression() is MemberBindingExpressionSyntax memAcc
					&& (Object.Equals(memAcc.Name.Identifier.ValueText, ThreadStartName)
						|| Object.Equals(memAcc.Name.Identifier.ValueText, ThreadUnsafeStartName))
					&& threadNode.SpanStart < p.SpanStart;
			});
		}
		/// <summary>
		/// Checks that referenced variable is capture to closure
		/// </summary>
		/// <param name="model">semantic model for symbol analyzing</param>
		/// <param name="threadNode">The node that contain thread object</param>
		/// <param name="identifiers">Identifiers that can refer to analyzed variable</param>
		/// <returns></returns>
		private static bool IsClosedObject(SemanticModelAdapter model, SyntaxNode threadNode, IEnumerable<IdentifierNameSyntax> identifiers)
		{
			return identifiers
				.Where(identifier => SyntaxNodeUtils.AreNodesTheSameVariable(model, threadNode, identifier, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
				.Any(identifier =>
				{
					var dataFlow = model.AnalyzeDataFlow(identifier);
					// A missing data flow result counts as captured, so the check leans towards
					// not reporting.
					return dataFlow == null
					|| dataFlow.Captured.Any(varSmb => varSmb.EqualsSymbol(model.GetSymbol(identifier)));
				});
		}
		/// <summary>
		/// Checks that variable eleement acceess is used after initialization
		/// There are no list of function that can change collection state after initialization
		/// </summary>
		/// <param name="model">semantic model for symbol analyzing</param>
		/// <param name="node">element accessExpression that will retrieve array name and statement in that it was used</param>
		/// <returns bool> true if code under analysis looks like this:
		/// arr[0] = 0;
		/// new Thread(Func).Start();
		/// arr[0] = 2; //Statement after initialization
		/// return bool None or null is returned because updation coveles only simple cases without big and expencive flow analysis</returns>
		private static bool? IsArrayUsed(SemanticModelAdapter model, ElementAccessExpressionSyntax node)
		{
			var arrName = node.Expression as IdentifierNameSyntax;
			if (arrName == null)
			{
				return null;
			}
			// Works only for members with a block body; expression-bodied members give null and
			// the array counts as used.
			var identifiers = (node.GetContainingMemberBodyOrNull() as BlockSyntax)?.DescendantNodes()
				.OfType<IdentifierNameSyntax>().ToList();

			if (identifiers == null)
			{
				return null;
			}

			var nodeIndex = identifiers.IndexOf(arrName);
			// Order is compared through positions in the identifier list, which follow document
			// order; IndexOf returns the first position of a node, so a later occurrence of the
			// same name is what matters.
			return identifiers.Any(p => SyntaxNodeUtils.AreNodesTheSameVariable(model, p, arrName, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)
				&& identifiers.IndexOf(p) > nodeIndex);
		}
	}
}
