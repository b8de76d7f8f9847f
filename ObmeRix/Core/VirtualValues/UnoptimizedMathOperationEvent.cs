/*
 * Event for a math operation at a site, carrying the node of its complex operand as
 * ComplexValNode; Equals compares the site alone.
 */
using System;
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class UnoptimizedMathOperationEvent : OptimizationEvent
    {
        public SyntaxNode ComplexValNode { get; }

        public UnoptimizedMathOperationEvent(SyntaxNode site, SyntaxNode complexValNode, float localFrequency) : base(site, localFrequency)
        {
            ComplexValNode = complexValNode;
        }

        public override string ToString()
        {
            return $"unoptimized math operation at '{Site.GetNormalizedText()}')";
        }

        public override int GetHashCode()
        {
            return Site.GetHashCode() ^ ComplexValNode.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var another = obj as UnoptimizedMathOperationEvent;
            return another != null &&
                Site.Equals(another.Site);
        }

        public override IEvent Clone()
        {
            // Rebuilds from the site, the complex node and the current LocalEventFrequency, then
            // calls CopyFrequencyFrom(this); having the same site, the clone equals its source.
            var cloned = new UnoptimizedMathOperationEvent(Site, ComplexValNode, LocalEventFrequency);
            cloned.CopyFrequencyFrom(this);
            return cloned;
        }
    }
}
