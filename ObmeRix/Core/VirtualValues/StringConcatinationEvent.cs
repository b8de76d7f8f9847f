/*
 * Records a string concatenation at a site as an OptimizationEvent; when the event is built from
 * an assignment, it keeps the assignment's left side. Equality and hashing use the site alone.
 */
using System;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class StringConcatinationEvent : OptimizationEvent
    {
        public SyntaxNode LeftOperand { get; private set; }

        public StringConcatinationEvent(AssignmentExpressionSyntax site, float eventFrequency)
               : base(site, eventFrequency)
        {
            LeftOperand = site.Left;
        }

        /// <summary>
        /// Leaves LeftOperand null; Clone uses this constructor, so a clone has no LeftOperand even
        /// when its source has one.
        /// </summary>
        public StringConcatinationEvent(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency)
               : base(site, originatingNode, eventFrequency)
        {
        }

        public override int GetHashCode()
        {
            return Site.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var another = obj as StringConcatinationEvent;
            return another != null && Site.Equals(another.Site);
        }

        public override string ToString()
        {
            return "String concatenation happened at " + Site.GetNormalizedText();
        }

        public override IEvent Clone()
        {
            // Frequency zero is passed here and then set through CopyFrequencyFrom(this).
            var cloned = new StringConcatinationEvent(Site, OriginatingNode, 0);
            cloned.CopyFrequencyFrom(this);
            return cloned;
        }
    }
}
