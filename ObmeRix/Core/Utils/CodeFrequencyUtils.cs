/*
 * Classifies code by how often Unity is likely to run it: per-frame callbacks on MonoBehaviour
 * subclasses, calls that rarely return true such as GUI button and input checks, Unity Debug
 * calls, lazily initialising coalesce expressions, and which branch of an if statement or ?:
 * expression runs rarely. Both public CheckBranchesFrequency overloads gather each branch's syntax
 * and pass it to a shared private overload. That overload first looks for a rare-true call in the
 * condition. Failing that, it asks the nested AssignmentFinder whether the field or property
 * tested by the condition is written inside either branch, and treats a branch that writes it as
 * the rare one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.Utils
{
    public static class CodeFrequencyUtils
    {
        /// <summary>
        /// Maps each per-frame Unity message name to the simple type names its parameters must
        /// have, in order; an empty array means a declaration with any parameter is rejected.
        /// </summary>
        static readonly Dictionary<string, string[]> _frequentlyCalledUnityMethods = new Dictionary<string, string[]>
        {
            { "Update", new string[0] },
            { "FixedUpdate", new string[0] },
            { "LateUpdate", new string[0] },
            { "OnTriggerStay", new[] { "Collider" } },
            { "OnGUI", new string[0] },
            { "OnRenderImage", new[] { "RenderTexture", "RenderTexture" } },
            { "OnRenderObject", new string[0] },
            { "OnPostRender", new string[0] },
            { "OnPreRender", new string[0] },
            { "OnPreCull", new string[0] },
            { "OnCollisionStay", new[] { "Collision" } },
            { "OnAnimatorMove", new string[0] }
        };

        static readonly string[] _frequentlyCalledCoruntineReturns = {
            "WaitForFixedUpdate",
            "WaitForEndOfFrame"
        };

        /// <summary>
        /// Matches a void method of a MonoBehaviour subclass whose name is in the table and whose
        /// parameter types equal the listed names by simple name, position by position, so a
        /// parameter type's namespace is never compared.
        /// </summary>
        public static bool IsFrequentlyCalledUnityMethod(SemanticModelAdapter model,
                                                         MethodDeclarationSyntax method,
                                                         out bool isCoroutine)
        {
            isCoroutine = false;

            if (!(model.GetSymbol(method) is IMethodSymbol symbol))
                return false;

            if (!symbol.ContainingType.IsSubclassOf(model, "UnityEngine", "MonoBehaviour"))
                return false;

            if (symbol.ReturnType.SpecialType != SpecialType.System_Void)
                return false;

            if (!_frequentlyCalledUnityMethods.ContainsKey(symbol.Name))
                return false;

            string[] expectedParameters = _frequentlyCalledUnityMethods[symbol.Name];
            var actualParameters = symbol.Parameters;

            if (symbol.Parameters.Length == 0
                && expectedParameters.Length == 0)
                return true;

            // Only declared parameters are walked, so fewer parameters than listed still pass:
            // OnCollisionStay() with none returns true, while OnRenderImage with a third parameter
            // fails at i = 2 because 2 >= 2.
            for (int i = 0; i < actualParameters.Length; i++)
            {
                var parameter = actualParameters[i];
                if (i >= expectedParameters.Length
                    || parameter.Type.Name != expectedParameters[i])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Recognises Unity calls whose true result follows user input: GUI.Button,
        /// GUILayout.Button and the Input key and mouse queries below. Constructors, accessors,
        /// operators and other non-ordinary methods are rejected first, and the containing type is
        /// compared by full name.
        /// </summary>
        public static bool DoesMethodRarelyReturnTrue(IMethodSymbol symbol)
        {
            if (symbol.MethodKind != MethodKind.Ordinary)
                return false;

            var containingType = symbol.ContainingType?.FullName();

            if (containingType == null)
                return false;

            bool result = (containingType == "UnityEngine.GUILayout" || containingType == "UnityEngine.GUI")
                         && symbol.Name == "Button";

            if (!result)
                result = containingType == "UnityEngine.Input"
                         && symbol.Name is "GetKeyDown" or "GetMouseButton" or "GetMouseButtonUp" or "GetMouseButtonDown";

            if (result)
                return true;

            return false;
        }

        /// <summary>
        /// An invocation whose symbol can't be resolved returns false; otherwise the containing
        /// type is tested against UnityEngine.Debug with IsSubclassOf.
        /// </summary>
        public static bool IsDebugInvocation(SemanticModelAdapter model, InvocationExpressionSyntax invocation)
        {
            var symbol = model.GetSymbol(invocation);
            if (symbol == null)
                return false;

            return symbol.ContainingType.IsSubclassOf(model, "UnityEngine", "Debug");
        }

        /// <summary>
        /// Treats the right side of left ?? right as rarely run when left is a field or property.
        /// With checkRightPartIsAssignmentToLeftPart, the right side must also assign that same
        /// member, as in _cache ?? (_cache = Create()), where the right side runs only while _cache
        /// is null.
        /// </summary>
        public static bool IsRightPartOfCoalescingExecutedRarely(ExpressionSyntax left,
                                                                 ExpressionSyntax right,
                                                                 SemanticModelAdapter model,
                                                                 bool checkRightPartIsAssignmentToLeftPart)
        {
            void AssertLeftExprType()
            {
            }
            var symbol = model.GetSymbol(left);
            if (symbol?.Kind is not (SymbolKind.Field or SymbolKind.Property))
                return false;

            // An instance member reached through another object, as in other._cache, is rejected.
            // Only a simple name, this.member or a static member qualifies.
            if (!symbol.IsStatic
                && left is MemberAccessExpressionSyntax leftMember
                && leftMember.Expression.Kind() is not SyntaxKind.ThisExpression)
                return false;

            if (!checkRightPartIsAssignmentToLeftPart)
            {
                AssertLeftExprType();
                return true;
            }

            // Parentheses are skipped so (_cache = Create()) is seen as the assignment. Assigning
            // any member other than left returns false.
            if (right.SkipParenthesize() is AssignmentExpressionSyntax assignment
                && SyntaxNodeUtils.AreNodesTheSameVariable(model, left, assignment.Left))
            {
                AssertLeftExprType();
                return true;
            }
            return false;
        }

        /// <summary>
        /// When exactly one branch ends in a return, the statements after the if run only on the
        /// other path, so they join that path's nodes. In if (_done) return; DoWork(); _done =
        /// true; the write to _done lands on the else side, which is then marked rare.
        /// </summary>
        public static void CheckBranchesFrequency(IfStatementSyntax ifStatement,
                                                  SemanticModelAdapter model,
                                                  out bool thenBranchIsRarelyExecuted,
                                                  out bool elseBranchIsRarelyExecuted,
                                                  out bool thenContainsReturn,
                                                  out bool elseContainsReturn)
        {
            // A branch ends in a return only if it is a bare return statement or a block whose
            // last statement is a return. A return nested deeper, such as inside an inner if, does
            // not count.
            bool DoesBranchContainReturn(StatementSyntax statement)
            {
                if (statement.Kind() is SyntaxKind.ReturnStatement)
                    return true;

                if (statement is not BlockSyntax blockStatement)
                    return false;

                return blockStatement.Statements.LastOrDefault()?.Kind() is SyntaxKind.ReturnStatement;
            }

            var thenNodes = new List<SyntaxNode> {ifStatement.Statement};
            var elseNodes = new List<SyntaxNode>();

            if (ifStatement.Else != null)
                elseNodes.Add(ifStatement.Else);

            thenContainsReturn = DoesBranchContainReturn(ifStatement.Statement);

            // With no else clause this is false, so a returning then branch still moves the
            // following statements onto the else side.
            elseContainsReturn = ifStatement.Else != null
                && DoesBranchContainReturn(ifStatement.Else.Statement);

            if (thenContainsReturn && !elseContainsReturn)
                elseNodes.AddRange(ifStatement.EnumerateSiblingsAfterNode());
            else if (elseContainsReturn && !thenContainsReturn)
                thenNodes.AddRange(ifStatement.EnumerateSiblingsAfterNode());

            CheckBranchesFrequency(ifStatement.Condition, thenNodes, elseNodes, model,
                                   out thenBranchIsRarelyExecuted,
                                   out elseBranchIsRarelyExecuted);
        }
        public static void CheckBranchesFrequency(ConditionalExpressionSyntax conditionalExpression,
                                                  SemanticModelAdapter model,
                                                  out bool isThenBranchRarelyExecuted,
                                                  out bool isElseBranchRarelyExecuted)
        {
            CheckBranchesFrequency(conditionalExpression.Condition,
                                   new ExpressionSyntax[] {conditionalExpression.WhenTrue},
                                   new ExpressionSyntax[] {conditionalExpression.WhenFalse},
                                   model,
                                   out isThenBranchRarelyExecuted,
                                   out isElseBranchRarelyExecuted);
        }

        /// <summary>
        /// Both outputs start false and stay false unless one of the two tests below sets them.
        /// </summary>
        static void CheckBranchesFrequency(ExpressionSyntax condition,
                                           IEnumerable<SyntaxNode> thenNodes,
                                           IEnumerable<SyntaxNode> elseNodes,
                                           SemanticModelAdapter model,
                                           out bool isThenBranchRarelyExecuted,
                                           out bool isElseBranchRarelyExecuted)
        {
            condition = condition.SkipParenthesize();

            isThenBranchRarelyExecuted = false;
            isElseBranchRarelyExecuted = false;

            // A rare-true call anywhere in the condition marks the then branch rare, because it
            // is driven by infrequent input; the else branch runs on the other frames.
            if (DoesExpressionContainMethodsRarelyReturningTrue(condition, model))
            {
                isThenBranchRarelyExecuted = true;
                isElseBranchRarelyExecuted = false;
                return;
            }

            // Example: if (!_initialized) { Init(); _initialized = true; } writes the tested field
            // only in the then block, so the then branch is marked rare. When both branches write
            // it, the early return leaves both false.
            if (DoesConditionAlwaysChangeInBranches(condition, thenNodes, elseNodes, model, out bool assignedInThen, out bool assignedInElse))
            {
                if (assignedInThen && assignedInElse)
                    return;

                isThenBranchRarelyExecuted |= assignedInThen;
                isElseBranchRarelyExecuted |= assignedInElse;
            }
        }

        /// <summary>
        /// Visits every invocation in the expression, including the expression itself, but does not
        /// descend into lambdas or anonymous methods, whose bodies do not run as part of evaluating
        /// the condition.
        /// </summary>
        static bool DoesExpressionContainMethodsRarelyReturningTrue(ExpressionSyntax expression, SemanticModelAdapter model)
        {
            var invocations = expression.DescendantNodesAndSelf(node => node is not AnonymousFunctionExpressionSyntax)
                                        .OfType<InvocationExpressionSyntax>();
            foreach (var invocation in invocations)
            {
                if (model.TryGetSymbol(invocation, out IMethodSymbol symbol) && DoesMethodRarelyReturnTrue(symbol))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The return value is true when the tested member is written on either side, and the
        /// outputs say which side.
        /// </summary>
        static bool DoesConditionAlwaysChangeInBranches(ExpressionSyntax condition,
                                                        IEnumerable<SyntaxNode> thenNodes,
                                                        IEnumerable<SyntaxNode> elseNodes,
                                                        SemanticModelAdapter model,
                                                        out bool assignedInThen,
                                                        out bool assignedInElse)
        {
            assignedInThen = assignedInElse = false;

            var checkedExpr = GetCheckedExpression(condition);

            if (checkedExpr != null)
            {
                // One finder serves both sides; each IsFieldOrPropAssignedInside call resets the
                // member it searches for before visiting.
                var assignmentFinder = new AssignmentFinder(model);
                assignedInThen = thenNodes.Any(node => assignmentFinder.IsFieldOrPropAssignedInside(checkedExpr, node));
                assignedInElse = elseNodes.Any(node => assignmentFinder.IsFieldOrPropAssignedInside(checkedExpr, node));
            }

            return assignedInThen || assignedInElse;

            // Accepts a binary expression with a constant operand, a bare identifier, or a logical
            // not, which is peeled recursively. For _state == 3 it returns _state, for 3 == _state
            // it returns the right operand, and for a && b, where neither side is constant, it
            // returns null.
            ExpressionSyntax GetCheckedExpression(ExpressionSyntax condition)
            {
                if (condition is BinaryExpressionSyntax binaryExpr)
                {
                    if (IsValidWithAnyOperand(binaryExpr.Left, binaryExpr.Right))
                        return binaryExpr.Left;

                    if (IsValidWithAnyOperand(binaryExpr.Right, binaryExpr.Left))
                        return binaryExpr.Right;
                }
                else if (condition is IdentifierNameSyntax idName)
                {
                    // The identifier's kind is not checked here. IsFieldOrPropAssignedInside later
                    // returns false for locals and parameters.
                    return idName;
                }
                else if (condition is PrefixUnaryExpressionSyntax prefUnaryExpr
                         && prefUnaryExpr.IsKind(SyntaxKind.LogicalNotExpression))
                {
                    return GetCheckedExpression(prefUnaryExpr.Operand);
                }

                return null;
            }

            // checkedNode qualifies only when value has a compile-time constant and checkedNode is
            // a field or property written as a simple name or as this.member. A static member
            // qualifies in any form, such as Config.Count.
            bool IsValidWithAnyOperand(ExpressionSyntax checkedNode, ExpressionSyntax value)
            {
                bool IsValidCheckedNode(ISymbol symbol)
                {
                    switch (symbol.Kind)
                    {
                        case SymbolKind.Field:
                        case SymbolKind.Property:
                            switch (checkedNode)
                            {
                                case IdentifierNameSyntax:
                                case MemberAccessExpressionSyntax accessExpr when accessExpr.Expression.Kind() == SyntaxKind.ThisExpression:
                                case var _ when symbol.IsStatic:
                                    return true;
                            }
                            break;
                    }

                    return false;
                }

                if (model.GetConstantValue(value).HasValue
                    && model.GetSymbol(checkedNode) is { } symbol
                    && IsValidCheckedNode(symbol))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Answers whether the current target member is assigned along the statements it follows:
        /// if/else, blocks, and the bodies of foreach, for and while loops. Every other node kind,
        /// including switch, try, do and local declarations, goes to DefaultVisit and yields false.
        /// Assignments inside conditions or call arguments are not found either.
        /// </summary>
        class AssignmentFinder : CSharpSyntaxVisitor<bool>
        {
            /// <summary>
            /// Set by each IsFieldOrPropAssignedInside call and read by VisitAssignmentExpression,
            /// so one instance serves one search at a time.
            /// </summary>
            ISymbol _fieldOrPropToFind;
            readonly SemanticModelAdapter _model;

            public AssignmentFinder(SemanticModelAdapter model)
            {
                _model = model;
            }

            public bool IsFieldOrPropAssignedInside(ExpressionSyntax fieldOrPropToFind, SyntaxNode root)
            {
                var symbol = _model.GetSymbol(fieldOrPropToFind);

                if (symbol?.Kind is SymbolKind.Field or SymbolKind.Property)
                {
                    _fieldOrPropToFind = symbol;
                    return Visit(root);
                }

                return false;
            }

            public override bool VisitIfStatement(IfStatementSyntax node)
            {
                return   Visit(node.Statement)
                       || (node.Else != null && Visit(node.Else));
            }

            public override bool VisitBlock(BlockSyntax node)
            {
                foreach (var statement in node.Statements)
                    if (Visit(statement))
                        return true;

                return false;
            }

            public override bool VisitElseClause(ElseClauseSyntax node)
            {
                return Visit(node.Statement);
            }

            public override bool VisitForEachStatement(ForEachStatementSyntax node)
            {
                return Visit(node.Statement);
            }

            public override bool VisitForEachVariableStatement(ForEachVariableStatementSyntax node)
            {
                return Visit(node.Statement);
            }

            public override bool VisitForStatement(ForStatementSyntax node)
            {
                return Visit(node.Statement);
            }

            public override bool VisitWhileStatement(WhileStatementSyntax node)
            {
                return Visit(node.Statement);
            }

            /// <summary>
            /// Only a statement that is itself an assignment counts, including compound forms such
            /// as _count += 1. A call statement like Reset() is not followed into.
            /// </summary>
            public override bool VisitExpressionStatement(ExpressionStatementSyntax node)
            {
                return node.Expression is AssignmentExpressionSyntax assignment
                       && VisitAssignmentExpression(assignment);
            }

            /// <summary>
            /// Lets the ?: overload, whose branches are expressions, match cond ? (_x = 1) : 0 by
            /// reaching the assignment inside the parentheses.
            /// </summary>
            public override bool VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
            {
                return Visit(node.Expression);
            }

            /// <summary>
            /// Writes through another instance, such as other._x = 1, fail the checks below.
            /// Indexer, element and other left-hand forms reach the final false.
            /// </summary>
            public override bool VisitAssignmentExpression(AssignmentExpressionSyntax assignment)
            {
                if (!_model.TryGetSymbol(assignment.Left, out ISymbol symbol)
                    || symbol.Kind is not (SymbolKind.Field or SymbolKind.Property))
                    return false;

                // case: `field = value;`
                if (assignment.Left is IdentifierNameSyntax)
                    return symbol.EqualsSymbol(_fieldOrPropToFind);

                if (assignment.Left is MemberAccessExpressionSyntax memberAccess)
                {
                    // case: `instance.field = value;`
                    if (!memberAccess.Expression.IsKind(SyntaxKind.ThisExpression)
                        // case `TypeName.staticField = value`
                        && !symbol.IsStatic)
                        return false;

                    return symbol.EqualsSymbol(_fieldOrPropToFind);
                }

                return false;
            }

            public override bool DefaultVisit(SyntaxNode node)
            {
                return false;
            }
        }
    }
}
