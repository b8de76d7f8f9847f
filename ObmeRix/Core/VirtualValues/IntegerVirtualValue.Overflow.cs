using System.Collections.Generic;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class IntegerVirtualValue
    {
        /// <summary>
        /// Which side of the type's domain an arithmetic result may have left before it wrapped.
        /// "WithoutRestriction": the range that left the domain is at least as wide as the domain
        /// itself, so an operand was not bounded at all (an unknown value plus anything).
        /// </summary>
        public enum OverflowState
        {
            None,
            Overflow,
            Underflow,
            OverflowWithoutRestriction,
            UnderflowWithoutRestriction
        }

        /// <summary>
        /// Set by the arithmetic operators when an exact range of the result leaves the domain of
        /// its type, so the stored (wrapped) value may differ from the mathematical one.
        /// </summary>
        public OverflowState PossiblyOverflowed { get; private set; } = OverflowState.None;

        /// <summary>
        /// True when every value of the exact result lies above the domain, false when every value
        /// lies below it, null when the result is not certain to leave the domain.
        /// </summary>
        public bool? OverflowForAllValues { get; private set; }

        /// <summary>
        /// Called on a fresh result before BalanceRanges wraps its ranges into the domain.
        /// </summary>
        private void MarkOverflow() => MarkOverflow(Ranges);

        /// <summary>
        /// Records how the exact (unwrapped) ranges stand against this value's domain.
        /// </summary>
        internal void MarkOverflow(IEnumerable<IntegerRange> exactRanges)
        {
            bool allAbove = true, allBelow = true, any = false;
            PossiblyOverflowed = OverflowState.None;
            foreach (var range in exactRanges)
            {
                any = true;
                allAbove &= range.Low > _maxValue;
                allBelow &= range.High < _minValue;

                if (PossiblyOverflowed != OverflowState.None)
                    continue;

                var unrestricted = range.High - range.Low >= _maxValue - _minValue;
                if (range.High > _maxValue)
                    PossiblyOverflowed = unrestricted ? OverflowState.OverflowWithoutRestriction : OverflowState.Overflow;
                else if (range.Low < _minValue)
                    PossiblyOverflowed = unrestricted ? OverflowState.UnderflowWithoutRestriction : OverflowState.Underflow;
            }

            OverflowForAllValues = !any ? (bool?)null : allAbove ? true : allBelow ? false : (bool?)null;
        }
    }
}
