/*
 * Reports uses of a value that came from a WeakReference target and may be null. Member access,
 * element access, foreach sources and invoked expressions all go through one check. That check
 * reads the expression's virtual value and requires a WeakReferenceTarget annotation and a null
 * state other than NotNull. It then drops the case when the enclosing block constructs a
 * WeakReference, or when the same variable was already reported. Enclosing if statements and
 * conditional expressions are scanned for a WeakReference.IsAlive test, which either suppresses
 * the warning or switches it to a different level and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3145CSharpRule: ISingleErrorCodeRule, IVisitMemberAccessExpressionRule, IVisitElementAccessExpressionRule, IVisitForEachStatementRule, IVisitInvocationExpressionRule
    {
        public string ErrorCode => "V3145";

        /// <summary>
        /// This is the base warning level. CheckIsAliveInParent returns it when no IsAlive test is
        /// found, and AddError picks the plain message exactly when the level equals it.
        /// </summary>
        public uint Level => 2;
        public uint CWEId => 476;
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            MemberAccessExpressionSyntax node, AnalysisResults results) =>
            ApplyRuleV3145(model, visitInfo, node.Expression, results);

        public void VisitElementAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ElementAccessExpressionSyntax node, AnalysisResults results) =>
            ApplyRuleV3145(model, visitInfo, node.Expression.SkipParenthesizeCastAndAs<ExpressionSyntax>(), results);

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node,
            AnalysisResults results) => ApplyRuleV3145(model, visitInfo,
            ((CommonForEachStatementSyntax)node).Expression.SkipParenthesizeCastAndAs<ExpressionSyntax>(), results);

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results) => ApplyRuleV3145(model, visitInfo,
            node.Expression.SkipParenthesizeCastAndAs<ExpressionSyntax>(), results);

        private void ApplyRuleV3145(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax? node,
            AnalysisResults results)
        {
            VariableAnnotation<OriginType>? weakAnnotation = GetWeakAnnotation(model, visitInfo, node);
            if (weakAnnotation is null)
                return;

            // Uses inside a block that itself constructs a WeakReference are not reported.
            if (HasWeakCtorInBlock(model, weakAnnotation.Site))
                return;
 
            // Variables already reported by this instance are skipped, so each variable yields at
            // most one warning per rule instance.
            if (TargetNodes.Any(x => SyntaxNodeUtils.AreNodesTheSameVariable(model, node, x)))
                return;

            // identify IfStatement with the same doesTargetIsAlive and if is alive after weak CTOR call
            uint warningLvl = CheckIsAliveInParent(model, visitInfo, node, weakAnnotation.Site);

            // Levels of 3 or more, including uint.MaxValue from CheckIsAliveOrder, produce no
            // warning.
            if (warningLvl < 3)
                AddError(warningLvl, node, results);
        }

        private VariableAnnotation<OriginType>? GetWeakAnnotation(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node)
        {
            var referenceSymbol = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, node, true);
            // A value proven non-null is never a candidate, whatever its origin.
            if (referenceSymbol.ValueNullState == NullState.NotNull)
                return null;

            VariableAnnotation<OriginType>? weakAnnotation = referenceSymbol.FindAnnotation(OriginType.WeakReferenceTarget);
            if(weakAnnotation is null)
                return null;

            return weakAnnotation;
        }
        
        private bool HasWeakCtorInBlock(SemanticModelAdapter model, SyntaxNode node) 
        {
            // The second predicate halts the ascent at class, method and property declarations. If
            // no block is found inside the current member, the method returns false below.
            SyntaxNode? currentBlock = node.FirstAncestorOrSelf(x => x is BlockSyntax, 
                x => x is not (ClassDeclarationSyntax or MethodDeclarationSyntax or PropertyDeclarationSyntax));

            if (currentBlock is not BlockSyntax)
                return false;

            // Lambdas and local functions are not descended into, so a WeakReference created there
            // does not count. A type matches either by its resolved full name or by its written
            // name.
            return currentBlock.DescendantNodes(x => x is not AnonymousFunctionExpressionSyntax
                and not LocalFunctionStatementSyntax).OfType<ObjectCreationExpressionSyntax>()
                .Where((x) => model.GetTypeSymbol(x)?.FullName() == typeof(WeakReference).FullName ||
                    x.Type.ToString() == "WeakReference")
                .Any();
        }
        
        /* search for IsAlive on all parent levels */
        private uint CheckIsAliveInParent(SemanticModelAdapter model, VisitInfo visitInfo,
            SyntaxNode node, SyntaxNode weakSite)
        {
            // Only if statements and conditional expressions among the enclosing nodes are
            // inspected. The first one whose condition contains an IsAlive access decides the
            // result.
            foreach (var currNode in visitInfo.ParentContainer.Where(x => x.Node.Kind() == SyntaxKind.IfStatement
                || x.Node.Kind() == SyntaxKind.ConditionalExpression).Select(x => x.Node))
            {
                ExpressionSyntax isAliveCheck;

                switch (currNode)
                {
                    case IfStatementSyntax ifNode:
                        isAliveCheck = ifNode.Condition;
                        break;
                    case ConditionalExpressionSyntax condNode:
                        isAliveCheck = condNode.Condition;
                        break;
                    default:
                        continue;
                }

                foreach (var accessNode in isAliveCheck.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>())
                {
                    // The match is on the resolved symbol string, so a member named IsAlive on
                    // another type does not count.
                    if (model.GetSymbol(accessNode).GetCachedSymbolString()
                        == $"{typeof(WeakReference).FullName}.IsAlive")
                        return CheckIsAliveOrder(isAliveCheck, weakSite);
                }
            }
            // When no IsAlive test encloses the use, the plain base level applies.
            return Level;
        }
        
        private uint CheckIsAliveOrder(ExpressionSyntax isAliveCheck, SyntaxNode weakSite)
        {
            // The base level is raised by IncreaseWarningLevel, and the raised value selects the
            // IsAlive message in AddError.
            uint warningLevel = Level;
            SyntaxNodeUtils.IncreaseWarningLevel(ref warningLevel);
            // This finds the declaration or assignment containing the weak site, ascending no
            // further than the enclosing member, lambda or local function.
            SyntaxNode currentBlock = weakSite.FirstAncestorOrSelf(x => x is VariableDeclarationSyntax 
                or AssignmentExpressionSyntax, x => x is not (ClassDeclarationSyntax or MethodDeclarationSyntax 
                or PropertyDeclarationSyntax or AnonymousFunctionExpressionSyntax 
                or LocalFunctionStatementSyntax))!;

            // Suppose that declaration or assignment differs from the site and starts before the
            // condition, as in var t = w.Target; placed above if (w.IsAlive). Then uint.MaxValue
            // is returned, and the use is not reported.
            if(currentBlock != weakSite && currentBlock.SpanStart < isAliveCheck.SpanStart)
                return uint.MaxValue;
            return warningLevel;
        }

        private void AddError(uint level, SyntaxNode node, AnalysisResults results)
        {
            // Each verbose message form is filled with the node's normalized text.
            string message = level == Level
                ? AnalysisResults.ChooseCorrectMessage(AnalyzerResources.V3145Message,
                    string.Format(AnalyzerResources.V3145VerboseMessage, node.GetNormalizedText()),
                    AnalyzerResources.V3145VerboseMessage.Length)
                : AnalysisResults.ChooseCorrectMessage(AnalyzerResources.V3145MessageIsAlive,
                    string.Format(AnalyzerResources.V3145VerboseMessageIsAlive, node.GetNormalizedText()),
                    AnalyzerResources.V3145VerboseMessageIsAlive.Length);
            
            results.AppendError(this, node, message, level: level);
            // The node is recorded so that ApplyRuleV3145 skips later uses of the same variable.
            TargetNodes.Add(node);
        }
        /// <summary>
        /// The list is never cleared here, so it grows for the life of the rule instance.
        /// </summary>
        private List<SyntaxNode> TargetNodes { get; } = new();
    }

}
