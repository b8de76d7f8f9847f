/*
 * Concrete form of the block evaluator exposing only the seeding constructor, so a block is
 * evaluated from an optional starting VirtualValuesContainer.
 */
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core;
using System.Threading;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class StandaloneBlockEvaluator : BlockVirtualValuesEvaluator
    {
        public StandaloneBlockEvaluator(SemanticModelAdapter model, SyntaxNode block, CancellationToken cancellationToken, VirtualValuesContainer seedContainer = null)
            : base(model, block, cancellationToken, seedContainer)
        {
        }
    }
}
