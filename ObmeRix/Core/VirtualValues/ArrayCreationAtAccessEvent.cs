/*
 * Records a site where a new collection is created, together with the symbol involved there, as an
 * OptimizationEvent; equality and hashing use only the site and that symbol.
 */
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class ArrayCreationAtAccessEvent : OptimizationEvent
    {
        public ISymbol SiteSymbol { get; }

        public ArrayCreationAtAccessEvent(
                SyntaxNode site, float eventFrequency, ISymbol siteSymbol
            ) : base(site, eventFrequency)
        {
            SiteSymbol = siteSymbol;
        }

        public ArrayCreationAtAccessEvent(
                SyntaxNode site, SyntaxNode originatingNode, float eventFrequency, ISymbol siteSymbol
            ) : base(site, originatingNode, eventFrequency)
        {
            SiteSymbol = siteSymbol;
        }

        /// <summary>
        /// XOR of the site and symbol hashes; frequency and the originating node are left out, so a
        /// clone hashes like its source.
        /// </summary>
        public override int GetHashCode()
        {
            return Site.GetHashCode() ^ SiteSymbol.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var another = obj as ArrayCreationAtAccessEvent;
            return another != null && Site.Equals(another.Site) && SiteSymbol.EqualsSymbol(another.SiteSymbol);
        }

        public override string ToString()
        {
            return $"The creation of the new collection took place at '{Site.GetNormalizedText()}'";
        }

        public override IEvent Clone()
        {
            // Builds with frequency zero, then CopyFrequencyFrom(this) supplies the frequency; the
            // site, originating node and symbol carry over.
            var cloned = new ArrayCreationAtAccessEvent(Site, OriginatingNode, 0, SiteSymbol);
            cloned.CopyFrequencyFrom(this);
            return cloned;
        }
    }
}
