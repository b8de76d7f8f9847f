using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    /// <summary>
    /// The visit info of a try statement: besides the values of the try block, the values each
    /// catch clause starts from and those of the finally block.
    /// </summary>
    public class TryVisitInfo : VisitInfo
    {
        /// <summary>
        /// The node from which the values are restored when the evaluation of the try starts again
        /// (null: from the try statement itself).
        /// </summary>
        public SyntaxNode RestoreFromNode { get; }

        /// <summary>
        /// Whether the flow that raises no exception goes on with the container the try started with.
        /// </summary>
        public bool UsePreviousContainerForFlowWithoutExceptions { get; }

        /// <summary>
        /// The nodes the evaluation starts at (none: at the try statement).
        /// </summary>
        public IReadOnlyList<SyntaxNode> StartExecutionNodes { get; }

        /// <summary>
        /// Whether the variables assigned in the try block are reset when the finally block is
        /// evaluated (any of the assignments may have been skipped by an exception).
        /// </summary>
        public bool ResetAssignedVarsInFinally { get; }

        public Dictionary<SyntaxNode, VirtualValuesContainer> CatchContainers { get; set; } = new();

        public VirtualValuesContainer FinallyContainer { get; set; }

        public TryVisitInfo(
            VisitInfoContainer parentContainer,
            SemanticModelAdapter model,
            SyntaxNode node,
            SyntaxNode restoreFromNode,
            bool usePreviousContainerForFlowWithoutExceptions,
            IEnumerable<SyntaxNode> startExecutionNodes,
            bool resetAssignedVarsInFinally,
            VisibleVariablesContainer visibleVariablesContainer = null,
            bool isDummy = false)
            : base(parentContainer, model, node, visibleVariablesContainer, isDummy)
        {
            RestoreFromNode = restoreFromNode;
            UsePreviousContainerForFlowWithoutExceptions = usePreviousContainerForFlowWithoutExceptions;
            StartExecutionNodes = startExecutionNodes?.ToList() ?? new List<SyntaxNode>();
            ResetAssignedVarsInFinally = resetAssignedVarsInFinally;
        }
    }

    /// <summary>
    /// The visit info of an if statement: its VirtualValues hold the values of the then branch,
    /// its WhenFalseVirtualValues those of the else branch.
    /// </summary>
    public class IfVisitInfo : VisitInfo
    {
        public IfVisitInfo(VisitInfoContainer parentContainer, SemanticModelAdapter model, SyntaxNode node,
            VisibleVariablesContainer visibleVariablesContainer, bool isDummy)
            : base(parentContainer, model, node, visibleVariablesContainer, isDummy)
        {
        }
    }

    /// <summary>
    /// The visit info of a switch statement: its CaseContainers hold the values of each section.
    /// </summary>
    public class SwitchVisitInfo : VisitInfo
    {
        public SwitchVisitInfo(VisitInfoContainer parentContainer, SemanticModelAdapter model, SyntaxNode node,
            VisibleVariablesContainer visibleVariablesContainer, bool isDummy)
            : base(parentContainer, model, node, visibleVariablesContainer, isDummy)
        {
            CaseContainers = new Dictionary<SyntaxNode, VirtualValuesContainer>();
        }
    }
}
