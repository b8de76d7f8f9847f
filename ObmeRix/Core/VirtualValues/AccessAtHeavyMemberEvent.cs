/*
 * Records a site where a symbol is accessed, as an OptimizationEvent that carries that symbol.
 * Events are compared by site and symbol, so a clone, which keeps both, equals its source.
 */
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class AccessAtHeavyMemberEvent : OptimizationEvent
    {
        public ISymbol SiteSymbol { get; }

        public AccessAtHeavyMemberEvent(SyntaxNode site, float eventFrequency, ISymbol siteSymbol) : base(site, eventFrequency)
        {
            SiteSymbol = siteSymbol;
        }

        public AccessAtHeavyMemberEvent(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency, ISymbol siteSymbol) : base(site, originatingNode, eventFrequency)
        {
            SiteSymbol = siteSymbol;
        }

        /// <summary>
        /// XOR of the site and symbol hashes; frequency and the originating node play no part.
        /// </summary>
        public override int GetHashCode()
        {
            return Site.GetHashCode() ^ SiteSymbol.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var another = obj as AccessAtHeavyMemberEvent;
            return another != null && Site.Equals(another.Site) && SiteSymbol.EqualsSymbol(another.SiteSymbol);
        }

        public override string ToString()
        {
            return $"Accessing a heavy member place at '{Site.GetNormalizedText()}'";
        }

        public override IEvent Clone()
        {
            // Zero is passed as the frequency and CopyFrequencyFrom(this) is called next, so the
            // clone's frequency comes from that call rather than from the argument.
            var cloned = new AccessAtHeavyMemberEvent(Site, OriginatingNode, 0, SiteSymbol);
            cloned.CopyFrequencyFrom(this);
            return cloned;
        }
    }
}
