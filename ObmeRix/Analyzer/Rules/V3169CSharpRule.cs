/*
 * Reports a function-like body whose only return statement yields a local variable that value
 * tracking finds to be null. Each visit of a method, accessor, local function, anonymous method or
 * lambda pushes a fresh record onto a shared stack. It also registers a callback that pops the
 * record after the node's subtree is visited, so a return statement updates the record of its
 * innermost enclosing body. Only a body's first return is examined, and a second return stops any
 * report. The callback then reports the recorded expression unless the body contains an #if
 * directive.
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
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3169CSharpRule : ISingleErrorCodeRule, IVisitReturnStatementRule, IVisitMethodDeclarationRule, IVisitAccessorDeclarationRule, IVisitLocalFunctionStatementRule, IVisitAnonymousMethodExpressionRule, IVisitParenthesizedLambdaExpressionRule, IVisitSimpleLambdaExpressionRule
    {
        public string ErrorCode => "V3169";
        public uint Level => 2;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        
        /// <summary>
        /// Each Visit method below pushes a record on entry and pops it in AfterBlockVisit when its
        /// subtree is done. The push and the registration must stay paired, or later pops would
        /// take records belonging to other bodies.
        /// </summary>
        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            _methodInfos.Push(new V3169MethodInfo());
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        public void VisitAccessorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, AccessorDeclarationSyntax node, AnalysisResults results)
        {
            _methodInfos.Push(new V3169MethodInfo());
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        public void VisitLocalFunctionStatement(SemanticModelAdapter model, VisitInfo visitInfo, LocalFunctionStatementSyntax node, AnalysisResults results)
        {
            _methodInfos.Push(new V3169MethodInfo());
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        public void VisitAnonymousMethodExpression(SemanticModelAdapter model, VisitInfo visitInfo, AnonymousMethodExpressionSyntax node, AnalysisResults results)
        {
            _methodInfos.Push(new V3169MethodInfo());
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            _methodInfos.Push(new V3169MethodInfo());
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        public void VisitSimpleLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, SimpleLambdaExpressionSyntax node, AnalysisResults results)
        {
            _methodInfos.Push(new V3169MethodInfo());
            visitInfo.AfterNodeVisit += (s, e) => AfterBlockVisit(model, results);
        }

        /// <summary>
        /// Expression-bodied members and lambdas contain no return statements, so their records
        /// stay empty and are never reported.
        /// </summary>
        public void VisitReturnStatement(SemanticModelAdapter model, VisitInfo visitInfo, ReturnStatementSyntax node, AnalysisResults results)
        {
            ApplyRule3169(model, visitInfo, node);
        }

        private void ApplyRule3169(SemanticModelAdapter model, VisitInfo visitInfo, ReturnStatementSyntax node)
        {
            if (_methodInfos.Count == 0)
                return;
            
            var currMethodInfo = _methodInfos.Peek();
            // A second return in the same body sets MultipleReturns, which makes AfterBlockVisit
            // skip the body even if the first return was suspicious.
            if (currMethodInfo.AlreadyVisitedMethod)
            {
                currMethodInfo.MultipleReturns = true;
                return;
            }
            
            // The flag is set before the expression check, so a bare return; still counts as the
            // body's one return.
            currMethodInfo.AlreadyVisitedMethod = true;

            var returnIdentifier = node.Expression;
            if (returnIdentifier == null)
                return;

            // Only a bare identifier that IsLocal accepts qualifies; member accesses, calls, casts
            // and conditionals are ignored.
            if (returnIdentifier.IsKind(SyntaxKind.IdentifierName) && returnIdentifier.IsLocal(model))
            {
                var symbol = model.GetSymbol(returnIdentifier);
                // Pattern and foreach variables, which have no VariableDeclaratorSyntax, are
                // skipped. So are locals captured by a lambda or local function, whose value the
                // capturing code can change.
                if (!(symbol?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() is VariableDeclaratorSyntax variableDeclarationNode) ||
                    SyntaxNodeUtils.IsCaptured(model, (IdentifierNameSyntax)returnIdentifier, symbol))
                    return;
                
                // Two intended-null cases are exempt: a null or default declaration followed at
                // once by the return, and, in an override, a local initialized from the base call
                // of the same method name.
                if (IsReturnedAsNullRightAfterDeclar(variableDeclarationNode, node) ||
                    IsAssignedNullFromOverridden(model, variableDeclarationNode, node)) 
                    return;

                var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, returnIdentifier, true);
                // IsNull is compared with true, so an unknown (null) or false result leaves the
                // record empty.
                if (virtualValue.IsNull == true &&
                    currMethodInfo.SuspiciousReturnStatement == null)
                {
                    currMethodInfo.SuspiciousReturnStatement = returnIdentifier;
                }
            }
        }

        /// <summary>
        /// For example, var r = base.Find(key); inside override Find returns true. Arguments and
        /// overloads are not compared, only the called name.
        /// </summary>
        private static bool IsAssignedNullFromOverridden(SemanticModelAdapter model, VariableDeclaratorSyntax declarator, ReturnStatementSyntax returnNode)
        {
            var currentMethod = returnNode.UpTo<MethodDeclarationSyntax>();
            var currentMethodSymbol = model.GetSymbol(currentMethod);
            if (!(currentMethodSymbol is IMethodSymbol methodSymbol) || !methodSymbol.IsOverride)
                return false;

            if (declarator.Initializer?.Value is InvocationExpressionSyntax invocation &&
                invocation.Expression is MemberAccessExpressionSyntax memberAccess)
            {
                return memberAccess.Expression is BaseExpressionSyntax && currentMethod?.Identifier.Text == memberAccess.Name.Identifier.Text;
            }

            return false;
        }

        /// <summary>
        /// For { string s = null; return s; } the declaration sits at index 0 and the return at 1,
        /// so the result is true. Any statement in between, or a return in another block, gives
        /// false.
        /// </summary>
        private static bool IsReturnedAsNullRightAfterDeclar(VariableDeclaratorSyntax declarNode, ReturnStatementSyntax returnStatement)
        {
            if (!IsDeclaredAsNull(declarNode))
                return false;
            
            // IndexOf yields -1 when the declaration statement belongs to a different block than
            // the return.
            var parBlock = declarNode.UpTo<StatementSyntax>();
            if (returnStatement.Parent is BlockSyntax parent)
            {
                var currIndex = parent.Statements.IndexOf(returnStatement);
                var declarIndex = parent.Statements.IndexOf(parBlock);
                if (declarIndex != -1 && currIndex == declarIndex + 1)
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Accepts null, the default literal and default(T). Other expressions that evaluate to
        /// null are left to the value tracking.
        /// </summary>
        private static bool IsDeclaredAsNull(VariableDeclaratorSyntax variableDeclarator)
        {
            var value = variableDeclarator.Initializer?.Value;
            return value?.IsKind(SyntaxKind.NullLiteralExpression) == true ||
                   value?.IsKind(SyntaxKind.DefaultLiteralExpression) == true ||
                   value?.IsKind(SyntaxKind.DefaultExpression) == true;
        }

        /// <summary>
        /// Inner bodies finish first, so their records are popped before the outer ones.
        /// </summary>
        private void AfterBlockVisit(SemanticModelAdapter model, AnalysisResults results)
        {
            if (_methodInfos.Count == 0)
                return;

            var currMethodInfo = _methodInfos.Pop();
            // Nothing is reported for a body with more than one return or with no null-returning
            // first return.
            if (currMethodInfo.MultipleReturns || currMethodInfo.SuspiciousReturnStatement == null)
                return;

            var suspDeclarationStatement = currMethodInfo.SuspiciousReturnStatement;

            // Looks for an enclosing node of the listed kinds. GetAccessorDeclaration is the only
            // accessor kind listed.
            var parBlock = suspDeclarationStatement.UpToKind(
                      SyntaxKind.ParenthesizedLambdaExpression
                    , SyntaxKind.SimpleLambdaExpression
                    , SyntaxKind.AnonymousMethodExpression
                    , SyntaxKind.LocalFunctionStatement
                    , SyntaxKind.MethodDeclaration
                    , SyntaxKind.GetAccessorDeclaration
                    );

            if (parBlock == null)
                return;

            bool HasIfDirective(SyntaxTrivia trivia) => trivia.IsKind(SyntaxKind.IfDirectiveTrivia);

            // Any #if directive anywhere inside the body suppresses the report, because
            // conditional compilation can include code the tracking did not see.
            if (parBlock.DescendantTrivia().Any(HasIfDirective))
                return;

            // The message calls a get accessor a property and every other listed kind a method.
            var declarationType = parBlock.IsKind(SyntaxKind.GetAccessorDeclaration) ? "property" : "method";

            var message = string.Format(AnalyzerResources.V3169Message, declarationType);
            var messageVerbose = string.Format(AnalyzerResources.V3169MessageVerbose, declarationType, suspDeclarationStatement.GetNormalizedText());
            results.AppendError(this, suspDeclarationStatement, message, messageVerbose);
        }

        /// <summary>
        /// Holds one record per body currently being visited. The top is the innermost body, which
        /// is why ApplyRule3169 uses Peek.
        /// </summary>
        private readonly Stack<V3169MethodInfo> _methodInfos = new Stack<V3169MethodInfo>();

        /// <summary>
        /// Holds per-body state: the first suspicious returned expression, whether a second return
        /// appeared, and whether a return has been seen.
        /// </summary>
        private sealed class V3169MethodInfo
        {
            public ExpressionSyntax SuspiciousReturnStatement { get; set; }
            public bool MultipleReturns { get; set; }
            public bool AlreadyVisitedMethod { get; set; }
        }
    }
}
