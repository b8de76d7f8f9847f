/*
 * Walks syntax with the rules walker but no rule types and a no-op rule dispatch, so a visit only
 * drives a VirtualValuesProcessor sharing this evaluator's VisitInfoContainer. The seeding
 * constructor adds a VisitInfo for the block, carrying the caller's VirtualValuesContainer or a
 * fresh one; the other leaves the container empty and passes dummyVisitor to the base. Evaluate
 * starts the walk.
 */
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis;
using System.Threading;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System.Linq;
using System;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public abstract class BlockVirtualValuesEvaluator : CSharpRulesWalker
    {
        public BlockVirtualValuesEvaluator(
            SemanticModelAdapter model, 
            SyntaxNode block, 
            CancellationToken cancellationToken, 
            VirtualValuesContainer seedContainer = null)
            :
            base(
                model, 
                null, 
                null, 
                new RulesContainer(Enumerable.Empty<Type>(), false, false), 
                null, 
                cancellationToken)
        {
            // Built first because both the seed VisitInfo and the processor take this container.
            VisitInfoContainer = new VisitInfoContainer(this);

            var visitInfo = new VisitInfo(
                VisitInfoContainer, 
                Model, 
                block, 
                null, 
                false) {VirtualValues = seedContainer ?? new VirtualValuesContainer()};

            VisitInfoContainer.Add(visitInfo);

            VirtualValuesProcessor = new VirtualValuesProcessor(model, VisitInfoContainer, false, this);
        }

        public BlockVirtualValuesEvaluator(
            SemanticModelAdapter model,
            CancellationToken cancellationToken)
            :
            base(
                model,
                null,
                null,
                new RulesContainer(Enumerable.Empty<Type>(), false, false),
                null,
                cancellationToken,
                dummyVisitor: true)
        {
            VisitInfoContainer = new VisitInfoContainer(this);

            VirtualValuesProcessor = new VirtualValuesProcessor(model, VisitInfoContainer, false, this);
        }

        /// <summary>
        /// Left empty: the RulesContainer registers no rule types, so nothing is dispatched.
        /// </summary>
        protected override void VisitRules(Type typeRuleBase, SyntaxNode node, Action<IRule, VisitInfo> actionVisitRule, VisitInfo visitInfo)
        {
            
        }

        /// <summary>
        /// Callers using the seedless constructor start with no VisitInfo in the container.
        /// </summary>
        public void Evaluate(SyntaxNode node)
        {
            this.Visit(node);
        }
    }
}
