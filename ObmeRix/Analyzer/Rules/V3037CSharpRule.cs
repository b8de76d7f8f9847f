/*
 * Reports a statement that assigns `y` to `x`, or declares a local from `y`, followed later in the
 * same block by an assignment of that local or `x` back into `y`, with nothing in between that
 * could change the values. VisitBlock hands the block to ApplyRuleV3037, which tries every ordered
 * pair of an earlier statement and a later assignment. Each pair goes through a chain of filters
 * that drop it: intervening calls, jumps, yields, non-trivial properties and a single intervening
 * member call. The private helpers match the two shapes and simplify initializers. Surviving pairs
 * are reported together with a warning level that is kept in the shared `level` field.
 */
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
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Diagnostic rule V3037
    /// </summary>
    public class V3037CSharpRule : ISingleErrorCodeRule, IVisitBlockRule
    {
        public const  string errorCode    = "V3037";
        /// <summary>
        /// Value that `level` is reset to before each candidate pair is checked.
        /// </summary>
        private const uint   defaultLevel = 2;
        /// <summary>
        /// Per-instance mutable level read through Level. It is lowered by DecreaseWarningLevel
        /// when a property's triviality cannot be decided, and it is restored for the next pair.
        /// </summary>
        private uint level = 2;
        
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => level;
        public uint CWEId => 0;

        /// <summary>
        /// Each pair becomes one error. The node list puts the later statement first, and the
        /// verbose message gets the later statement's line as its first argument and the earlier
        /// one's line as its second.
        /// </summary>
        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            List<KeyValuePair<SyntaxNode, SyntaxNode>> errList;
            if (ApplyRuleV3037(model, node, out errList))
            {
                foreach (var kvp in errList)
                {
                    results.AppendError(this, 
                                        new List<SyntaxNode> { kvp.Value, kvp.Key }, 
                                        AnalyzerResources.V3037Message, 
                                        string.Format(AnalyzerResources.V3037VerboseMessage, kvp.Value.GetLineNumber(), kvp.Key.GetLineNumber()));
                }
            }
        }
        
        /// <summary>
        /// The outer index picks a first statement that is an assignment (possibly labeled) or a
        /// local declaration. The inner index tries every later assignment, so one first statement
        /// can be paired with several seconds. For `a = b; c(); b = a;` the pair (0, 2) is a
        /// candidate. Returns true when at least one pair survived, with the pairs stored as
        /// (earlier, later).
        /// </summary>
        private bool ApplyRuleV3037(SemanticModelAdapter model, BlockSyntax node, out List<KeyValuePair<SyntaxNode, SyntaxNode>> errList)
        {
            errList = new List<KeyValuePair<SyntaxNode, SyntaxNode>>();
            var statements = node.Statements.ToList();
            for (int i = 0; i < statements.Count; i++)
            {
                // A statement is either an assignment or a declaration here, so at most one of the
                // two is non-null.
                var firstAssignment = GetAssignmentExpression(statements[i]);
                var firstDeclaration = statements[i] as LocalDeclarationStatementSyntax;
                if (firstAssignment == null && firstDeclaration == null)
                {
                    continue;
                }
                for (int k = i + 1; k < statements.Count; k++)
                {
                    // Reset so that a decrease made for an earlier pair does not carry over to
                    // this one.
                    level = defaultLevel;
                    var secondAssignment = GetAssignmentExpression(statements[k]);
                    if (secondAssignment == null)
                    {
                        continue;
                    }
                    // Both helpers return false on null input, so only the one that matches the
                    // first statement's shape can succeed.
                    var mutalAssignment = AreMutalAssignments(model, firstAssignment, secondAssignment);
                    var mutalDeclaration = AreMutalDeclarationAndAssignment(model, firstDeclaration, secondAssignment);
                    if (!mutalAssignment && !mutalDeclaration)
                    {
                        continue;
                    }
                    if (mutalAssignment)
                    {
                        // The pair is dropped only on an explicit false; a null (undecided) answer
                        // keeps it, unlike the declaration branch below.
                        var leftUseInRight = model.AnalyzeUsageBetween(firstAssignment.Left, secondAssignment.Right, UsageAnalysisOptions.ReadWriteValue, NodesComparrisonOptions.CompareByValueAlways);
                        if (leftUseInRight == false)
                        {
                            continue;
                        }
                        var rightUseInLeft = model.AnalyzeUsageBetween(firstAssignment.Right, secondAssignment.Left, UsageAnalysisOptions.ReadWriteValue, NodesComparrisonOptions.CompareByValueAlways);
                        if (rightUseInLeft == false)
                        {
                            continue;
                        }
                    }
                    // Declaration case: collect the declared variables that have `=` initializers,
                    // then reduce each initializer to a simple expression, skipping those with no
                    // simple form.
                    if (mutalDeclaration)
                    {
                        var vars = firstDeclaration.Declaration.Variables
                                                   .Where(p => p.Initializer.IsKind(SyntaxKind.EqualsValueClause))
                                                   .ToList();
                        var initializers = vars.Select(p => GetSimpleInitializer(p.Initializer))
                                               .Where(p => p != null)
                                               .ToList();
                        // Position of the first simplified initializer equal in value to the
                        // second assignment's target, or -1 when none matches.
                        var useIndex = initializers.IndexOf(initializers.FirstOrDefault(p => model.CompareExpressions(p, secondAssignment.Left, NodesComparrisonOptions.CompareByValueAlways)));
                        if (useIndex == -1)
                        {
                            continue;
                        }
                        var initializerUsageInRight = model.AnalyzeUsageBetween(vars[useIndex], secondAssignment.Right, UsageAnalysisOptions.ReadWriteValue, NodesComparrisonOptions.CompareByValueAlways);
                        // Here anything but an explicit true drops the pair, so an undecided
                        // answer also skips it.
                        if (initializerUsageInRight != true)
                        {
                            continue;
                        }
                        var rigthUsageInInitializer = model.AnalyzeUsageBetween(initializers[useIndex], secondAssignment.Left, UsageAnalysisOptions.ReadWriteValue, NodesComparrisonOptions.CompareByValueAlways);
                        if (rigthUsageInInitializer != true)
                        {
                            continue;
                        }
                    }
                    
                    // Проверяем, возможны ли изменения состояния правого и левого объекта присваивания между присваиваниями
                    var invocationExprs = GetAllNodesInDiapasone(statements, statements[i], statements[k])
                                    .OfType<InvocationExpressionSyntax>()
                                    .ToList();
                    // Any call between the two statements that is not positively known to leave
                    // state unchanged (false or null) drops the pair. Adjacent statements have no
                    // calls in between and pass.
                    if (invocationExprs.Any(p => model.IsImmutableStateMethod(p) != true))
                    {
                        continue;
                    }
                    // Every node strictly between the two statements, nested ones included; the
                    // same list feeds the jump, loop and yield checks below.
                    var allNodeKinds = GetAllNodesInDiapasone(statements, statements[i], statements[k]);
                    // A throw, goto or label in between means the second statement is not
                    // guaranteed to follow the first on every path.
                    if (allNodeKinds.Any(p => p.IsKind(SyntaxKind.ThrowStatement) || p.IsKind(SyntaxKind.GotoStatement) || p.IsKind(SyntaxKind.LabeledStatement)))
                    {
                        continue;
                    }
                    // Only checked when the block's direct parent is a loop or switch statement; a
                    // break or continue there can likewise skip the second statement.
                    if (IsInCileOrSwitch(node))
                    {
                        if (allNodeKinds.Any(p => p.IsKind(SyntaxKind.BreakStatement) || p.IsKind(SyntaxKind.ContinueStatement)))
                        {
                            continue;
                        }
                    }

                    // A pair with an intervening call that passes `this` as an argument is never
                    // reported, because nothing is added for it.
                    if (!invocationExprs.Any(p => IsThisExprInInvocation(p)))
                    {
                        // Element access is reduced to its receiver, so `arr[i] = t` resolves the
                        // symbol of `arr`. Both symbols come from the second assignment.
                        var firstPosition = model.GetSymbol(secondAssignment.Left.IsKind(SyntaxKind.ElementAccessExpression) ? (secondAssignment.Left as ElementAccessExpressionSyntax).Expression : secondAssignment.Left);
                        var secondPosition = model.GetSymbol(secondAssignment.Right.IsKind(SyntaxKind.ElementAccessExpression) ? (secondAssignment.Right as ElementAccessExpressionSyntax).Expression : secondAssignment.Right);
                        if (firstPosition == null || secondPosition == null)
                        {
                            return false;
                        }
                        // Only property sides are checked; a side that is not a property keeps its
                        // default true and never vetoes or lowers the level.
                        bool firstIsProperty = firstPosition.Kind == SymbolKind.Property;
                        bool secondIsProperty = secondPosition.Kind == SymbolKind.Property;
                        if (firstIsProperty || secondIsProperty)
                        {
                            bool? firstPropertyState = true;
                            bool? secondPropertyState = true;

                            if (firstIsProperty)
                            {
                                firstPropertyState = model.IsTrivialProperty(firstPosition as IPropertySymbol);
                            }
                            if (secondIsProperty)
                            {
                                secondPropertyState = model.IsTrivialProperty(secondPosition as IPropertySymbol);
                            }

                            // A property known to be non-trivial drops the pair on either side.
                            if (firstPropertyState == false)
                            {
                                continue;
                            }
                            if (secondPropertyState == false)
                            {
                                continue;
                            }

                            // Unknown triviality still reports the pair but at a lowered level;
                            // e.g. a field on the left and an undecidable property on the right
                            // lowers it from 2.
                            if (firstPropertyState == null || secondPropertyState == null)
                            {
                                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
                            }
                        }
                       
                        // Across a yield, report only when both sides of the second assignment
                        // resolve to something other than a property or field (such as locals). An
                        // unresolved side also drops the pair.
                        if (allNodeKinds.Any(p => p.IsKind(SyntaxKind.YieldBreakStatement) || p.IsKind(SyntaxKind.YieldReturnStatement)))
                        {
                            var leftIsPropOrField = IsPropertyOrField(model, secondAssignment.Left);
                            var rightIsPropOrField = IsPropertyOrField(model, secondAssignment.Right);

                            if (leftIsPropOrField == null || rightIsPropOrField == null || leftIsPropOrField.Value || rightIsPropOrField.Value)
                            {
                                continue;
                            }
                        }

                        // When the target of the second assignment is a property or field, exactly
                        // one statement in between that is an expression-statement call for which
                        // IsMemberThisClass holds drops the pair. Example: first at index 3,
                        // `Update();` at 4, second at 5.
                        if (firstPosition.Kind == SymbolKind.Property || firstPosition.Kind == SymbolKind.Field)
                        {
                            var firstInd = node.Statements.IndexOf(
                                (mutalAssignment ?
                                    firstAssignment.Parent :
                                    firstDeclaration) as StatementSyntax);
                            var secInd = node.Statements.IndexOf(
                                secondAssignment.Parent as StatementSyntax);
                            if (firstInd == secInd - 2)
                            {
                                var statement = node.Statements.ElementAt(secInd - 1) as ExpressionStatementSyntax;
                                if (statement?.Expression is InvocationExpressionSyntax invocation && invocation.IsMemberThisClass(model, false))
                                {
                                    continue;
                                }
                            }
                        }                       

                        // Key is the earlier statement and value the later one, matching the order
                        // VisitBlock formats.
                        errList.Add(new KeyValuePair<SyntaxNode, SyntaxNode>(statements[i], statements[k]));
                    }

                }

            }
            return errList.Count != 0;
        }

        /// <summary>
        /// Both must be plain `=` assignments, so compound forms such as `+=` never match. Then the
        /// sides must cross: for `a = b; ... b = a;` the first left `a` equals the second right
        /// `a`, and the first right `b` equals the second left `b`.
        /// </summary>
        private bool AreMutalAssignments(SemanticModelAdapter model, AssignmentExpressionSyntax firstAssignment, AssignmentExpressionSyntax secondAssignment)
        {
            if (firstAssignment == null || secondAssignment == null)
            {
                return false;
            }
            if (!firstAssignment.IsKind(SyntaxKind.SimpleAssignmentExpression) ||
                !secondAssignment.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                return false;
            }
            // Ignore something like: a = a;
            if (model.CompareExpressions(firstAssignment.Left, firstAssignment.Right, NodesComparrisonOptions.CompareByValueAlways))
            {
                return false;
            }
            return model.CompareExpressions(firstAssignment.Left, secondAssignment.Right, NodesComparrisonOptions.CompareByValueAlways) &&
                   model.CompareExpressions(firstAssignment.Right, secondAssignment.Left, NodesComparrisonOptions.CompareByValueAlways);
        }
        /// <summary>
        /// Only the first declared variable is checked. The second assignment's right side must be
        /// that variable's name by exact source text, so `(t)` or `this.t` will not match. For `var
        /// t = a; ... a = t;`, the right `t` equals the identifier and the initializer value `a`
        /// equals the left `a`, giving true.
        /// </summary>
        private bool AreMutalDeclarationAndAssignment(SemanticModelAdapter model, LocalDeclarationStatementSyntax declaration, AssignmentExpressionSyntax assignment)
        {
            if (declaration == null || assignment == null)
            {
                return false;
            }
            if (!assignment.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                return false;
            }
            var firstVar = declaration.Declaration.Variables.First();
            if (!firstVar.Initializer.IsKind(SyntaxKind.EqualsValueClause))
            {
                return false;
            }
            if (!string.Equals(firstVar.Identifier.ValueText, assignment.Right.ToString()))
            {
                return false;
            }

            var initializerValues = new List<ExpressionSyntax>();
            // A chained initializer such as `var t = x = y;` is flattened to `[x, y]`, and any
            // element may match the assignment target.
            if (firstVar.Initializer.Value.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                initializerValues = ParseAssignmentsSequence(firstVar.Initializer.Value as AssignmentExpressionSyntax);
            }
            else
            {
                initializerValues.Add(firstVar.Initializer.Value);
            }
            return initializerValues.Any(p => model.CompareExpressions(p, assignment.Left, NodesComparrisonOptions.CompareByValueAlways));
        }

        /// <summary>
        /// Return all nodes of the statements in diapasone, not including first and second statements
        /// </summary>
        private List<SyntaxNode> GetAllNodesInDiapasone(List<StatementSyntax> statements, StatementSyntax firstStatement, StatementSyntax secondStatement)
        {
            // The statements are located in the list by IndexOf, and both endpoints are excluded.
            // Adjacent statements yield an empty list; otherwise each statement in between is
            // added together with all its descendants.
            var firstNodeIndex = statements.IndexOf(firstStatement);
            var secondNodeIndex = statements.IndexOf(secondStatement);

            var result = new List<SyntaxNode>();
            foreach (var statement in statements.Where((p, i) => i > firstNodeIndex && i < secondNodeIndex))
            {
                result.AddRange(statement.DescendantNodesAndSelf());
            }
            return result;
        }
        /// <summary>
        /// Accepts an expression statement, or a labeled statement that directly wraps one, and
        /// returns its top-level assignment of any kind (compound included). Anything else gives
        /// null.
        /// </summary>
        private AssignmentExpressionSyntax GetAssignmentExpression(StatementSyntax node)
        {
            if (node == null || (!node.IsKind(SyntaxKind.ExpressionStatement) &&
                                !node.IsKind(SyntaxKind.LabeledStatement)))
            {
                return null;
            }
            var expr = (node.IsKind(SyntaxKind.LabeledStatement) ? 
                            ((LabeledStatementSyntax)node).Statement :
                            node) as ExpressionStatementSyntax;
            if (expr == null)
            {
                return null;
            }
            return expr.Expression as AssignmentExpressionSyntax;
        }
        /// <summary>
        /// Flattens a member-access chain outward-in: `a.b.c` gives `[a.b.c, a.b, a]`, so the last
        /// element is the innermost receiver. A non-member-access expression gives a one-element
        /// list.
        /// </summary>
        private List<ExpressionSyntax> GetAllExprsInMemberAccessSequence(ExpressionSyntax node)
        {
            var result = new List<ExpressionSyntax>();
            if (node.IsKind(SyntaxKind.SimpleMemberAccessExpression))
            {
                var memberExpr = (MemberAccessExpressionSyntax)node;
                result.Add(memberExpr);
                do
                {
                    result.Add(memberExpr.Expression);
                    memberExpr = memberExpr.Expression as MemberAccessExpressionSyntax;
                }
                while (memberExpr != null);
            }
            else
            {
                result.Add(node);
            }
            return result;
        }
        /// <summary>
        /// Returns true if one or more arguments is the <c>this</c> expression, else returns false
        /// </summary>
        private bool IsThisExprInInvocation(InvocationExpressionSyntax node)
        {
            return node.ArgumentList.Arguments.Any(p => p.Expression.IsKind(SyntaxKind.ThisExpression) && p.IsKind(SyntaxKind.Argument));
        }
        /// <summary>
        /// Return true if expression is property or field, false otherwise, null if not available
        /// </summary>
        private bool? IsPropertyOrField(SemanticModelAdapter model, ExpressionSyntax expr)
        {
            // Element access is judged by its receiver. Null means the symbol could not be
            // resolved, and callers treat that as a reason to skip.
            if (expr.IsKind(SyntaxKind.ElementAccessExpression))
            {
                expr = (expr as ElementAccessExpressionSyntax).Expression;
            }
            var symbol = model.GetSymbol(expr);
            if (symbol == null)
            {
                return null;
            }
            return symbol.Kind == SymbolKind.Property || symbol.Kind == SymbolKind.Field;
        }
        /// <summary>
        /// For a single assignment `x = y` this returns `[x, y]`. For a chain it collects the left
        /// side of each assignment whose right side is itself an assignment, then the final right
        /// value; `x = y = z` traces to `[x, z]`.
        /// </summary>
        private List<ExpressionSyntax> ParseAssignmentsSequence(AssignmentExpressionSyntax assignment)
        {
            var result = new List<ExpressionSyntax>();
            if (!assignment.Right.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                result.Add(assignment.Left);
                result.Add(assignment.Right);
                return result;
            }
            while (assignment.Right.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                result.Add(assignment.Left);
                assignment = (AssignmentExpressionSyntax)assignment.Right;
            }
            result.Add(assignment.Right);
            return result;
        }
        /// <summary>
        /// Looks only at the block's direct parent; a block nested further inside a loop does not
        /// count.
        /// </summary>
        private bool IsInCileOrSwitch(BlockSyntax node)
        {
            return node.Parent.IsKind(SyntaxKind.WhileStatement) ||
                   node.Parent.IsKind(SyntaxKind.ForStatement) ||
                   node.Parent.IsKind(SyntaxKind.ForEachStatement) ||
                   node.Parent.IsKind(SyntaxKind.DoStatement) ||
                   node.Parent.IsKind(SyntaxKind.ForEachVariableStatement) ||
                   node.Parent.IsKind(SyntaxKind.SwitchStatement);
        }
        /// <summary>
        /// Reduces an initializer to the expression compared against the second assignment's
        /// target. A chain gives its final right value, and an identifier or element access is
        /// returned as is. A member access gives its innermost receiver, so `var t = obj.Field;`
        /// yields `obj`. Other forms, such as calls or literals, give null and are never matched.
        /// </summary>
        private ExpressionSyntax GetSimpleInitializer(EqualsValueClauseSyntax node)
        {
            if (node?.Value == null)
            {
                return null;
            }
            if (node.Value.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                return ParseAssignmentsSequence(node.Value as AssignmentExpressionSyntax).Last();
            }
            if (node.Value.IsKind(SyntaxKind.IdentifierName) || node.Value.IsKind(SyntaxKind.ElementAccessExpression))
            {
                return node.Value;
            }
            if (node.Value.IsKind(SyntaxKind.SimpleMemberAccessExpression))
            {
                return GetAllExprsInMemberAccessSequence(node.Value).Last();
            }
            return null;
        }
    }
}
