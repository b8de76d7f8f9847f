/*
 * Both evaluators start an analysis at a try statement by placing one top-level TryVisitInfo into
 * the inherited VisitInfoContainer and exposing it as TopVisitInfo. The caller's container becomes
 * that record's virtual values, while the catch and finally containers start empty. The two
 * classes differ only in their base: block evaluation or loop evaluation.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using System.Threading;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{

    public class TryVirtualValuesEvaluator : BlockVirtualValuesEvaluator
    {
        public TryVisitInfo TopVisitInfo { get; private set; }
        public TryVirtualValuesEvaluator(SemanticModelAdapter model, TryStatementSyntax tryStatement, CancellationToken cancellationToken, VirtualValuesContainer container, bool resetAssignedVarsInFinally = true) : base(model, cancellationToken)
        {
            // Empty start nodes and a null restore node mark this as the root record, and
            // resetAssignedVarsInFinally is passed through unchanged, true by default.
            var top = new TryVisitInfo(VisitInfoContainer, Model, tryStatement, restoreFromNode: null, 
                usePreviousContainerForFlowWithoutExceptions: false, 
                startExecutionNodes: new SyntaxNode[0], 
                resetAssignedVarsInFinally);
            top.VirtualValues = container;
            top.CatchContainers = new();
            top.FinallyContainer = new();
            VisitInfoContainer.Add(top);

            TopVisitInfo = top;
        }
    }

    public class TryInsideLoopVirtualValuesEvaluator : LoopVirtualValuesEvaluator
    {
        public TryVisitInfo TopVisitInfo { get; private set; }
        public TryInsideLoopVirtualValuesEvaluator(SemanticModelAdapter model, TryStatementSyntax tryStatement, CancellationToken cancellationToken, VirtualValuesContainer container, bool resetAssignedVarsInFinally = true) : base(model, cancellationToken)
        {
            // This builds the same root record as the block variant; only the loop-aware base
            // evaluator that owns VisitInfoContainer differs.
            var top = new TryVisitInfo(VisitInfoContainer, Model, tryStatement, restoreFromNode: null,  
                usePreviousContainerForFlowWithoutExceptions: false,
                startExecutionNodes: new SyntaxNode[0],
                resetAssignedVarsInFinally);
            top.VirtualValues = container;
            top.CatchContainers = new();
            top.FinallyContainer = new();
            VisitInfoContainer.Add(top);

            TopVisitInfo = top;
        }
    }
}
