/*
 * Event for a Unity object created or destroyed at a site, with IsCreation telling which; both
 * equality and the hash rest on the site alone.
 */
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class CreationOrDestructionUnityObjectEvent : OptimizationEvent
    {
        public bool IsCreation { get; private set; }

        public CreationOrDestructionUnityObjectEvent(SyntaxNode site, bool isCreation, float localFrequency) : base(site, localFrequency)
        {
            IsCreation = isCreation;
        }

        public override string ToString()
        {
            return $"Creating Unity game object at '{Site.GetNormalizedText()}')";
        }

        public override int GetHashCode()
        {
            return Site.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var another = obj as CreationOrDestructionUnityObjectEvent;
            return another != null &&
                Site.Equals(another.Site);
        }

        public override IEvent Clone()
        {
            // Rebuilds through the site-only constructor with the current LocalEventFrequency and
            // IsCreation, then calls CopyFrequencyFrom(this).
            var cloned = new CreationOrDestructionUnityObjectEvent(Site, IsCreation, LocalEventFrequency);
            cloned.CopyFrequencyFrom(this);
            return cloned;
        }
    }
}
