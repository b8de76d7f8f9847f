/*
 * Sets up evaluation of a loop body on its own copy of the incoming values container. The
 * constructor clones the container and installs the copy in the first visit-info entry. It then
 * collects the targets of plain assignments in the body and hands everything to a new
 * VirtualValuesProcessor, including the break and continue lists.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class LoopVirtualValuesEvaluator : BlockVirtualValuesEvaluator
    {
        public VirtualValuesContainer LoopContainer {
            get;
            private set;
        }
        public StatementSyntax LoopBody { get; }
        /// <summary>
        /// The processor receives these same list instances, so any containers it adds for break
        /// and continue show up here.
        /// </summary>
        public List<VirtualValuesContainer> BreakContainers { get; } = new List<VirtualValuesContainer>(2);
        public List<VirtualValuesContainer> ContinueContainers { get; } = new List<VirtualValuesContainer>(2);

        /// <summary>
        /// Leaves LoopContainer and LoopBody null, since only the public constructor sets them.
        /// </summary>
        protected LoopVirtualValuesEvaluator(SemanticModelAdapter model, CancellationToken cancellationToken)
            : base(model, cancellationToken) { }

        public LoopVirtualValuesEvaluator(SemanticModelAdapter model,
                                          StatementSyntax loopStatement,
                                          StatementSyntax loopBody,
                                          VirtualValuesContainer loopContainer,
                                          CancellationToken cancellationToken,
                                          List<StatementSyntax> processedLoopStatements = null,
                                          bool preserveAssignments = false,
                                          bool resetAssignedVariables = true)
            : base(model, loopStatement, cancellationToken)
        {
            // Cloning keeps work inside the loop from changing the caller's loopContainer.
            LoopContainer = loopContainer.Clone(preserveAssignments);
            VisitInfoContainer.First().VirtualValues = LoopContainer;
            LoopBody = loopBody;
            // Only SimpleAssignmentExpression counts: for a body of x = 1; y += 2; a.b = c; the
            // list is [x, a.b], because += is a compound assignment. With resetAssignedVariables
            // false, the list is empty.
            var resetVars =
                !resetAssignedVariables ?
                new List<ExpressionSyntax>() :
                loopBody.DescendantNodesAndSelf()
                    .Where(item => item.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.SimpleAssignmentExpression)
                    .OfType<AssignmentExpressionSyntax>()
                    .Select(item => item.Left)
                    .ToList();

            VirtualValuesProcessor = new VirtualValuesProcessor(model, VisitInfoContainer, true, this, resetVars, BreakContainers, ContinueContainers, processedLoopStatements);
        }

        /// <summary>
        /// The empty override means nothing extra runs after each expression statement in the loop.
        /// </summary>
        protected override void AfterProcessExpressionStatement(ExpressionStatementSyntax node)
        {
        }
    }
}
