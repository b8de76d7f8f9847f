namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class IntegerVirtualValue
    {
        /// <summary>
        /// Which side of the type's domain an arithmetic result may have left before it wrapped.
        /// </summary>
        public enum OverflowState
        {
            None,
            Overflow,
            Underflow
        }

        /// <summary>
        /// Set by the arithmetic operators when an exact range of the result leaves the domain of
        /// its type, so the stored (wrapped) value may differ from the mathematical one.
        /// </summary>
        public OverflowState PossiblyOverflowed { get; private set; } = OverflowState.None;

        /// <summary>
        /// Called on a fresh result before BalanceRanges wraps its ranges into the domain.
        /// </summary>
        private void MarkOverflow()
        {
            foreach (var range in Ranges)
            {
                if (range.High > _maxValue)
                {
                    PossiblyOverflowed = OverflowState.Overflow;
                    return;
                }

                if (range.Low < _minValue)
                {
                    PossiblyOverflowed = OverflowState.Underflow;
                    return;
                }
            }
        }
    }
}
