/*
 * Reports V3095 when a reference is checked for null after it has already been accessed earlier in
 * the same method. Null checks are recognised in ==, != and ?? expressions, in ReferenceEquals and
 * IsNullOrEmpty or IsNullOrWhiteSpace calls, in ?. accesses and in Nullable HasValue reads. For
 * each, the earlier access comes from the virtual-value container of visitInfo.ParentContainer.
 * AddError is the single reporting point: it filters by line order, distance and containing
 * method, picks the level and drops duplicate messages. If and switch statements defer their work
 * to AfterNodeVisit, where ProcessBranches replays the same checks at level 2 against accesses
 * made inside another branch.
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
using BelraVex.ObmeRix.Core.VirtualValues;

using SyntaxNodeExtensions = BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeExtensions;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3095CSharpRule : ISingleErrorCodeRule
                                , IVisitBinaryExpressionRule
                                , IVisitInvocationExpressionRule
                                , IVisitMemberAccessExpressionRule
                                , IVisitIfStatementRule
                                , IVisitSwitchStatementRule
                                , IVisitConditionalAccessExpressionRule
    {
        public const string errorCode = "V3095";

        private const uint defaultLevel = 1;

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => defaultLevel;
        /// <summary>
        /// CWE-476 is NULL pointer dereference.
        /// </summary>
        public uint CWEId => 476;

        /// <summary>
        /// Asks the virtual-value analysis for the reference behind the expression and returns the
        /// node where it was last accessed. A null expression yields null, and AddError then
        /// reports nothing.
        /// </summary>
        SyntaxNode GetLastAccessNode(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer, ExpressionSyntax expression)
        {
            if (expression == null)
                return null;

            var container = VirtualValuesUtils.GetReferenceVirtualValue(
                model,
                visitInfoContainer,
                expression,
                descendOutOfInvocation: true);

            return container.LastAccessNode;
        }

        /// <summary>
        /// Starts at the parent and answers true for the first catch or finally clause met.
        /// Reaching a declaration first stops the walk, so a try block in an outer member or type
        /// does not count.
        /// </summary>
        bool IsInsideCatchOrFinally(SyntaxNode node)
        {
            for (SyntaxNode? currentNode = node.Parent; currentNode is not null; currentNode = currentNode.Parent)
            {
                SyntaxKind kind = currentNode.Kind();

                if (kind == SyntaxKind.CatchClause ||
                    kind == SyntaxKind.FinallyClause)
                    return true;

                if (SyntaxNodeUtils.IsDeclaration(kind))
                    return false;
            }
            
            return false;
        }

        /// <summary>
        /// Returns the nearest node, starting with node itself, that opens its own body: an
        /// anonymous method, a lambda, a local function, or any kind SyntaxNodeUtils.IsDeclaration
        /// accepts. AddError compares these results by reference to keep a check and its access in
        /// the same body. Null comes back only when no ancestor matches.
        /// </summary>
        SyntaxNode GetContainingMethod(SyntaxNode node)
        {
            for (SyntaxNode? currentNode = node; currentNode != null; currentNode = currentNode.Parent)
            {
                SyntaxKind kind = currentNode.Kind();

                if (kind == SyntaxKind.AnonymousMethodExpression ||
                    kind == SyntaxKind.SimpleLambdaExpression ||
                    kind == SyntaxKind.ParenthesizedLambdaExpression ||
                    kind == SyntaxKind.LocalFunctionStatement ||
                    SyntaxNodeUtils.IsDeclaration(kind))
                    return currentNode;
            }

            return null;
        }

        void AddError(
            SemanticModelAdapter model,
            SyntaxNode? expression,
            SyntaxNode? lastAccessNode,
            AnalysisResults results,
            uint level)
        {
            if (expression == null || lastAccessNode == null)
                return;
            
            int expressionLine = expression.GetLineNumber();
            int lastAccessNodeLine = lastAccessNode.GetLineNumber();

            // An access below the check is not an earlier use; equal lines still pass.
            if (lastAccessNodeLine > expressionLine)
                return;

            // After the previous test the difference is never negative, so this only enforces the
            // 100-line window.
            if (Math.Abs(expressionLine - lastAccessNodeLine) > 100)
                return;

            // A lambda or local function body counts as a separate method, so an access inside it
            // never pairs with a check outside it.
            if (GetContainingMethod(expression) != GetContainingMethod(lastAccessNode))
                return;

            // When the checked node and the access node don't match by AreNodesEqual, the report
            // is lowered to level 2 whatever level the caller passed.
            if (!VirtualValuesUtils.AreNodesEqual(
                model,
                expression,
                lastAccessNode))
                level = 2;

            // The access node is listed first, and both line numbers are formatted into the short
            // and verbose messages.
            results.AppendError(this, new List<SyntaxNode> { lastAccessNode, expression },
                string.Format(AnalyzerResources.V3095Message, lastAccessNodeLine, expressionLine),
                string.Format(AnalyzerResources.V3095VerboseMessage,
                              lastAccessNode.GetNormalizedText(), lastAccessNodeLine, expressionLine),
                new Nullable<uint>(level), null, "");

            // The just-appended error is compared with every earlier entry; the loop stops on
            // reaching it, so it is never compared with itself.
            ErrorInfo lastError = results.ListErrorInfo.Last();
            bool hasDuplicate = false;
            foreach (ErrorInfo error in results.ListErrorInfo)
            {
                if (error == lastError)
                    break;

                if (error.FileName == lastError.FileName &&
                    error.LineNumber == lastError.LineNumber &&
                    error.ErrorCode == lastError.ErrorCode)
                {
                    // Messages are compared only up to the "Check lines:" marker. Two reports with
                    // the same file, line and code whose text differs only after that marker
                    // therefore count as duplicates.
                    string errorMessageFirst = error.Message.Substring(0, error.Message.IndexOf("Check lines:"));
                    string errorMessageSecond = lastError.Message.Substring(0, lastError.Message.IndexOf("Check lines:"));
                    if (errorMessageFirst == errorMessageSecond)
                    {
                        hasDuplicate = true;
                    }
                }
            }
            // Only the newly added entry is removed, so the first report for a location is the one
            // kept.
            if (hasDuplicate)
            {
                results.ListErrorInfo.RemoveAt(results.ListErrorInfo.Count - 1);
            }
        }

        /// <summary>
        /// Handles ==, != and ?? only. The lastAccessNodeGetter decides which earlier access
        /// belongs to the checked operand: the visitor passes the virtual-value lookup, while
        /// ProcessBranches passes one that matches a single access node.
        /// </summary>
        void ProcessBinaryExpression(SemanticModelAdapter model, BinaryExpressionSyntax node,
            AnalysisResults results, Func<ExpressionSyntax, SyntaxNode> lastAccessNodeGetter, uint level)
        {
            SyntaxKind kind = node.Kind();

            if (kind != SyntaxKind.EqualsExpression &&
                kind != SyntaxKind.NotEqualsExpression &&
                kind != SyntaxKind.CoalesceExpression)
                return;

            // Checks in catch or finally clauses and in for, while and do-while conditions are not
            // reported.
            if (IsInsideCatchOrFinally(node))
                return;

            // for (;x != null;) or for (x != null == true;)
            if (SyntaxNodeExtensions.IsInsideForDeclaration(node))
                return;

            // while (x != null)
            if (SyntaxNodeExtensions.IsInsideWhileCondition(node))
                return;

            // do {} while (x != null)
            if (SyntaxNodeExtensions.IsInsideDoWhileCondition(node))
                return;

            ExpressionSyntax? expression = null;

            SyntaxNode? lastAccessNode = null;
            // SkipSuppressNullable lets null! count as a null literal. The operand opposite the
            // null literal is the one being checked, and a literal on the left is tested first.
            if (node.Left.SkipSuppressNullable().Kind() == SyntaxKind.NullLiteralExpression)
            {
                expression = node.Right;
                lastAccessNode = lastAccessNodeGetter(node.Right);
            }
            else if (node.Right.SkipSuppressNullable().Kind() == SyntaxKind.NullLiteralExpression)
            {
                expression = node.Left;
                lastAccessNode = lastAccessNodeGetter(node.Left);
            }
            else if (node.Kind() == SyntaxKind.CoalesceExpression)
            {
                expression = node.Left;
                lastAccessNode = lastAccessNodeGetter(node.Left);
            }

            AddError(model, expression, lastAccessNode, results, level);
        }

        /// <summary>
        /// Visitor entry at the default level; the getter closes over visitInfo.ParentContainer so
        /// each lookup uses the current container.
        /// </summary>
        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            BinaryExpressionSyntax node, AnalysisResults results)
        {
            ProcessBinaryExpression(
                model,
                node,
                results,
                nodeParam => GetLastAccessNode(model, visitInfo.ParentContainer, nodeParam),
                level: defaultLevel);
        }

        /// <summary>
        /// A ?. access checks its receiver for null, so node.Expression is reported when an earlier
        /// access exists. Unlike the binary path, no catch, finally or loop filters apply here.
        /// </summary>
        public void VisitConditionalAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ConditionalAccessExpressionSyntax node, AnalysisResults results)
        {
            SyntaxNode? lastAccessNode = GetLastAccessNode(model, visitInfo.ParentContainer, node.Expression);
            AddError(model, node.Expression, lastAccessNode, results, defaultLevel);
        }

        /// <summary>
        /// Treats a read of Nullable HasValue as a null check of its receiver. This path also
        /// applies no catch, finally or loop filters.
        /// </summary>
        void ProcessMemberAccessExpression(SemanticModelAdapter model, MemberAccessExpressionSyntax node,
            AnalysisResults results, Func<ExpressionSyntax, SyntaxNode> lastAccessNodeGetter, uint level)
        {
            // if (x == null && x.HasValue)
            // {
            //     // something
            // }
            if (TypeUtils.IsNullableMember(model, node, "HasValue"))
            {
                AddError(model, node.Expression, lastAccessNodeGetter(node.Expression), results, level);
            }
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            ProcessMemberAccessExpression(
                model,
                node,
                results,
                nodeParam => GetLastAccessNode(model, visitInfo.ParentContainer, nodeParam),
                level: defaultLevel);
        }

        /// <summary>
        /// Recognises ReferenceEquals called by simple name or through member access, such as
        /// object.ReferenceEquals(x, null), with exactly two arguments. Reports from this path
        /// start at level 2.
        /// </summary>
        void ProcessReferenceEquals(SemanticModelAdapter model, InvocationExpressionSyntax node,
            AnalysisResults results, Func<ExpressionSyntax, SyntaxNode> lastAccessNodeGetter)
        {
            if (IsInsideCatchOrFinally(node))
                return;

            // for (;x != null;) or for (x != null == true;)
            if (SyntaxNodeExtensions.IsInsideForDeclaration(node))
                return;

            // while (x != null)
            if (SyntaxNodeExtensions.IsInsideWhileCondition(node))
                return;

            // do {} while (x != null)
            if (SyntaxNodeExtensions.IsInsideDoWhileCondition(node))
                return;

            // if (string.ReferenceEquals(var, null))
            SimpleNameSyntax? identifierNameSyntax = node.Expression as IdentifierNameSyntax;
            // A qualified call carries the method name in the member access's Name, so the name is
            // taken from there when the callee isn't a bare identifier.
            if (identifierNameSyntax is null)
            {
                MemberAccessExpressionSyntax? memberAccessExpressionSyntax = node.Expression as MemberAccessExpressionSyntax;
                if (memberAccessExpressionSyntax is not null)
                {
                    identifierNameSyntax = memberAccessExpressionSyntax.Name;
                }
            }
            if (identifierNameSyntax is not null)
            {
                if (identifierNameSyntax.Identifier.Text == "ReferenceEquals")
                {
                    // 2 arguments
                    if (node.ArgumentList.Arguments.Count == 2)
                    {
                        ExpressionSyntax? expression = null;
                        SyntaxNode? lastAccessNode = null;

                        ExpressionSyntax argumentExpressionFirst = node.ArgumentList.Arguments[0].Expression;
                        ExpressionSyntax argumentExpressionSecond = node.ArgumentList.Arguments[1].Expression;

                        if (argumentExpressionFirst.SkipSuppressNullable().Kind() == SyntaxKind.NullLiteralExpression)
                        {
                            expression = argumentExpressionSecond;
                            lastAccessNode = lastAccessNodeGetter(argumentExpressionSecond);
                        }
                        // Both arguments are tested independently. With null on both sides the
                        // second test wins and the first argument is checked; with no null
                        // argument, expression stays null and nothing is reported.
                        if (argumentExpressionSecond.SkipSuppressNullable().Kind() == SyntaxKind.NullLiteralExpression)
                        {
                            expression = argumentExpressionFirst;
                            lastAccessNode = lastAccessNodeGetter(argumentExpressionFirst);
                        }

                        AddError(model, expression, lastAccessNode, results, level: 2);
                    }
                }
            }
        }

        /// <summary>
        /// Handles IsNullOrEmpty and IsNullOrWhiteSpace calls made through a member access,
        /// matching the name as text only. A bare IsNullOrEmpty(x) call without a receiver is not
        /// matched.
        /// </summary>
        void ProcessIsNullOrEmptyOrWhiteSpace(SemanticModelAdapter model, InvocationExpressionSyntax node,
            AnalysisResults results, Func<ExpressionSyntax, SyntaxNode> lastAccessNodeGetter)
        {
            if (IsInsideCatchOrFinally(node))
                return;

            // for (;x != null;) or for (x != null == true;)
            if (SyntaxNodeExtensions.IsInsideForDeclaration(node))
                return;

            // while (x != null)
            if (SyntaxNodeExtensions.IsInsideWhileCondition(node))
                return;

            // do {} while (x != null)
            if (SyntaxNodeExtensions.IsInsideDoWhileCondition(node))
                return;

            // if (string.IsNullOrEmpty(var))
            if (node.Expression is MemberAccessExpressionSyntax memberAccessExpressionSyntax)
            {
                if (memberAccessExpressionSyntax.Name.Identifier.Text == "IsNullOrEmpty"
                    || memberAccessExpressionSyntax.Name.Identifier.Text == "IsNullOrWhiteSpace")
                {
                    ExpressionSyntax? argumentExpression = null;
                    // With no arguments the receiver itself is the checked value, as in an
                    // x.IsNullOrEmpty() call. With one argument that argument is checked; with
                    // more, argumentExpression stays null and AddError skips it.
                    if (node.ArgumentList.Arguments.Count == 0)
                    {
                        argumentExpression = memberAccessExpressionSyntax.Expression;
                    }
                    if (node.ArgumentList.Arguments.Count == 1)
                    {
                        argumentExpression = node.ArgumentList.Arguments.First().Expression;
                    }
                    
                    SyntaxNode? lastAccessNode = lastAccessNodeGetter(argumentExpression);
                    AddError(model, argumentExpression, lastAccessNode, results, level: 2);
                }
            }
        }

        /// <summary>
        /// Every invocation goes through both recognisers; each one filters by method name, so a
        /// single call can match at most one of them.
        /// </summary>
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            ProcessReferenceEquals(
                model,
                node,
                results,
                nodeParam => GetLastAccessNode(model, visitInfo.ParentContainer, nodeParam));

            ProcessIsNullOrEmptyOrWhiteSpace(
                model,
                node,
                results,
                nodeParam => GetLastAccessNode(model, visitInfo.ParentContainer, nodeParam));
        }

        /// <summary>
        /// Replays the null-check recognisers over branchNode for each reference variable in node's
        /// virtual-value container whose last access satisfies getIsLastAccessNodeInsideBranch.
        /// Every report from this path starts at level 2.
        /// </summary>
        void ProcessBranches(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            SyntaxNode node,
            AnalysisResults results,
            SyntaxNode branchNode,
            Func<SyntaxNode?, bool> getIsLastAccessNodeInsideBranch)
        {
            var virtualValuesFinder = new VirtualValuesFinder(model, visitInfo.ParentContainer);
            var container = virtualValuesFinder.GetVirtualValuesContainer(node);

            foreach (ReferenceVariable referenceVariable in container.ReferenceVariables)
            {
                if (referenceVariable.Value.LastAccessNode != null &&
                    getIsLastAccessNodeInsideBranch(referenceVariable.Value.LastAccessNode))
                {
                    // Returns the variable's last access only when the checked operand is
                    // AreNodesEqual to it. A check of another variable in the branch yields null,
                    // so it produces no report.
                    Func<ExpressionSyntax, SyntaxNode?> getLastAccessNode =
                        nodeParam =>
                        {
                            bool equals = VirtualValuesUtils.AreNodesEqual(model, nodeParam,
                                referenceVariable.Value.LastAccessNode);
                            if (!equals)
                                return null;

                            return referenceVariable.Value.LastAccessNode;
                        };

                    // All descendants, branchNode included, are rescanned once per matching
                    // variable; AddError's duplicate removal drops repeats that share file, line,
                    // code and message text.
                    IEnumerable<BinaryExpressionSyntax> binaryExpressions = branchNode.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>();
                    foreach (BinaryExpressionSyntax binaryExpression in binaryExpressions)
                    {
                        ProcessBinaryExpression(model, binaryExpression, results, getLastAccessNode, 2);
                    }

                    IEnumerable<MemberAccessExpressionSyntax> memberAccessExpressions = branchNode.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>();
                    foreach (MemberAccessExpressionSyntax memberAccessExpression in memberAccessExpressions)
                    {
                        ProcessMemberAccessExpression(model, memberAccessExpression, results, getLastAccessNode, 2);
                    }

                    IEnumerable<InvocationExpressionSyntax> invocationExpressions = branchNode.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>();
                    foreach (InvocationExpressionSyntax invocationExpression in invocationExpressions)
                    {
                        ProcessReferenceEquals(model, invocationExpression, results, getLastAccessNode);
                        ProcessIsNullOrEmptyOrWhiteSpace(model, invocationExpression, results, getLastAccessNode);
                    }

                    IEnumerable<ConditionalAccessExpressionSyntax> ifAccessExpressions = branchNode.DescendantNodesAndSelf().OfType<ConditionalAccessExpressionSyntax>();
                    foreach (ConditionalAccessExpressionSyntax expression in ifAccessExpressions)
                    {
                        // Null here means the receiver is a different variable, so the expression
                        // is skipped before reaching AddError.
                        SyntaxNode? lastAccessNode = getLastAccessNode(expression.Expression);
                        
                        if(lastAccessNode is null)
                            continue;

                        AddError(model, expression.Expression, lastAccessNode, results, level: 2);
                    }
                }
            }
        }

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            IfStatementSyntax node, AnalysisResults results)
        {
            // Defers the work to AfterNodeVisit, so the handler runs once the if statement has
            // been visited rather than now.
            visitInfo.AfterNodeVisit += IfStatement_AfterBlockVisit;
        }

        /// <summary>
        /// Pairs an access in the then-branch with a null check in the else-branch. Example: in if
        /// (c) x.Foo(); else if (x == null) Log(); the access x.Foo() lies under node.Statement.
        /// The else statement is then scanned, and x == null is reported at level 2 because it sits
        /// on the same or a later line.
        /// </summary>
        void IfStatement_AfterBlockVisit(object? sender, AfterBlockVisitEventArgs e)
        {
            SemanticModelAdapter model = e.Model;
            IfStatementSyntax node = (IfStatementSyntax)e.Node;
            VisitInfo visitInfo = e.VisitInfo;
            AnalysisResults results = e.Results;

            // Without an else branch there is nothing to pair with.
            if (node.Else == null || node.Else.Statement == null)
                return;

            // Walks up from the access; reaching node.Statement means the access lies in the
            // then-branch.
            Func<SyntaxNode?, bool> getIsLastAccessNodeInsideBranch = lastAccessNode =>
            {
                SyntaxNode? currentNode = lastAccessNode;
                while (currentNode is not null)
                {
                    if (currentNode == node.Statement)
                        return true;

                    currentNode = currentNode.Parent;
                }

                return false;
            };
            ProcessBranches(model, visitInfo, node, results, node.Else.Statement, getIsLastAccessNodeInsideBranch);
        }

        public void VisitSwitchStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            SwitchStatementSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += SwitchStatement_AfterBlockVisit;
        }

        void SwitchStatement_AfterBlockVisit(object? sender, AfterBlockVisitEventArgs e)
        {
            SemanticModelAdapter model = e.Model;
            SwitchStatementSyntax node = (SwitchStatementSyntax)e.Node;
            VisitInfo visitInfo = e.VisitInfo;
            AnalysisResults results = e.Results;

            // For a switch the whole statement is both the region an access must lie in and the
            // node that is scanned. An access and a check anywhere inside it, including the
            // governing expression, can therefore pair up.
            Func<SyntaxNode?, bool> getIsLastAccessNodeInsideBranch = lastAccessNode =>
            {
                SyntaxNode? currentNode = lastAccessNode;
                while (currentNode is not null)
                {
                    if (currentNode == node)
                        return true;

                    currentNode = currentNode.Parent;
                }

                return false;
            };
            ProcessBranches(model, visitInfo, node, results, node, getIsLastAccessNodeInsideBranch);
        }
    }
}
