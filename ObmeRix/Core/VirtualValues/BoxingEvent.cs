/*
 * Records the boxing of a value of some type at a syntax site, as an OptimizationEvent keyed by
 * that type and that site.
 */
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class BoxingEvent : OptimizationEvent
    {
        public ITypeSymbol BoxedType { get; }

        public BoxingEvent(SyntaxNode site, float eventFrequency, ITypeSymbol boxedType) : base(site, eventFrequency)
        {
            BoxedType = boxedType;
        }

        public BoxingEvent(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency, ITypeSymbol boxedType) : base(site, originatingNode, eventFrequency)
        {
            BoxedType = boxedType;
        }

        /// <summary>
        /// Shorthand that fixes the frequency at 1 and uses the site-only base constructor.
        /// </summary>
        public BoxingEvent(SyntaxNode site, ITypeSymbol boxedType) : base(site, 1)
        {
            BoxedType = boxedType;
        }

        public override string ToString()
        {
            // Name is the type's simple name, so types with the same name in different namespaces
            // print alike; Equals compares the symbols through EqualsSymbol instead.
            return $"Boxing ('{BoxedType.Name}' at '{Site.GetNormalizedText()}')";
        }

        public override int GetHashCode()
        {
            return BoxedType.GetHashCode() ^ Site.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var another = obj as BoxingEvent;
            return another != null &&
                BoxedType.EqualsSymbol(another.BoxedType) &&
                Site.Equals(another.Site);
        }

        public override IEvent Clone()
        {
            // Zero is passed as the frequency, and CopyFrequencyFrom(this) is then called to set
            // it from this event.
            var cloned = new BoxingEvent(Site, OriginatingNode, 0, BoxedType);
            cloned.CopyFrequencyFrom(this);
            return cloned;
        }
    }
}
