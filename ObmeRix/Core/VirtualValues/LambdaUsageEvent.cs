using System.Collections.Generic;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class LambdaUsageEvent : OptimizationEvent
    {
        /// <summary>
        /// Empty rather than null when built through the second constructor, but stays null through
        /// the first constructor; clones keep the value of their source.
        /// </summary>
        public IEnumerable<ISymbol> CapturedSymbols { get; }

        public LambdaUsageEvent(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency) : base(site, originatingNode, eventFrequency)
        {
        }

        private LambdaUsageEvent(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency, IEnumerable<ISymbol> capturedSymbols)
            : base(site, originatingNode, eventFrequency)
        {
            CapturedSymbols = capturedSymbols;
        }

        /// <summary>
        /// Constructor for new semantics algorithm
        /// </summary>
        /// <param name="site"></param>
        /// <param name="eventFrequency"></param>
        /// <param name="capturedSymbols">Symbols present at captured structure (declaring a lambda exression)</param>
        public LambdaUsageEvent(SyntaxNode site, float eventFrequency, IEnumerable<ISymbol> capturedSymbols = null) :
            base(site, eventFrequency)
        {
            CapturedSymbols = capturedSymbols ?? new List<ISymbol>();
        }

        public override string ToString()
        {
            return $"Possible capturing at '{Site.GetNormalizedText()}')";
        }

        public override int GetHashCode()
        {
            return Site.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var lambdaEvent = obj as LambdaUsageEvent;
            return lambdaEvent != null && Site.Equals(lambdaEvent.Site);
        }

        public override IEvent Clone()
        {
            // Frequency 0 is passed because CopyFrequencyFrom overwrites it; CapturedSymbols is
            // carried over from this event.
            var cloned = new LambdaUsageEvent(Site, OriginatingNode, 0, CapturedSymbols);
            cloned.CopyFrequencyFrom(this);

            return cloned;
        }
    }
}
