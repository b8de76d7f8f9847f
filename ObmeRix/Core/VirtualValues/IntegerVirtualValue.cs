/*
 * Models the possible values of an integer variable as a list of closed ranges, each with flags
 * telling whether its low and high ends are exact, inside a domain [_minValue, _maxValue] taken
 * from the integral type. Many edits and most binary operators end with BalanceRanges, which wraps
 * anything outside the domain around to the other end, sorts and merges touching ranges, and caps
 * their number. The overall bounds are then read from the first and last ranges. Operators pick a
 * result type through GetCommonType and return a new value that carries contract data and, for the
 * set operators, annotations from both operands.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System.Linq;
using System.Numerics;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class IntegerVirtualValue : IVirtualValue
    {
        /// <summary>
        /// Orders the range list in BalanceRanges before neighbouring ranges are merged.
        /// </summary>
        private static readonly IntegerRangesComparer IntegerRangesComparer = new IntegerRangesComparer();
        /// <summary>
        /// Limits of short, int and long. IsOneOfDefaultRanges and IsOneOfDefaultRangesBorder use
        /// them to recognise a value that still spans a whole standard type, within one unit at
        /// each end.
        /// </summary>
        private static readonly List<(BigInteger min, BigInteger max)> _defaultRanges = new List<(BigInteger, BigInteger)>
        {
            (short.MinValue, short.MaxValue),
            (int.MinValue, int.MaxValue),
            (long.MinValue, long.MaxValue)
        };

        /// <summary>
        /// Cap checked at the end of BalanceRanges; reaching it makes the outermost ranges get
        /// trimmed and replaced by two bridging ranges.
        /// </summary>
        private const int MaxRangesCount = 100;
        /// <summary>
        /// Compared with the domain limits in MinBoundNotTooSmallForOverflow and
        /// MaxBoundNotTooBigForOverflow. MarkRangesAsPrecise uses it as the open interval (-16383,
        /// 16383) for range ends.
        /// </summary>
        private const int LoopOverflowThreshold = 16383;
        /// <summary>
        /// Domain limits: the type's lowest and highest values unless SetBounds changes them.
        /// BalanceRanges wraps ranges around these, and fallbacks for an empty list, such as
        /// GetMinBound, return them.
        /// </summary>
        private BigInteger _minValue;
        private BigInteger _maxValue;
        /// <summary>
        /// Created only when the first annotation is added; null and an empty set both read as
        /// having no annotations.
        /// </summary>
        private HashSet<IVariableAnnotation> _annotations = null;

        /// <summary>
        /// Clone and CopyAsDefault set this to the source value, &amp; sets it to the left operand
        /// and | to the right one. CopyFrom takes the other value's Parent instead of the other
        /// value.
        /// </summary>
        public IVirtualValue Parent { get; set; } = null;

        public VirtualState State { get; private set; } = VirtualState.Unknown;

        public SpecialType Type { get; }

        /// <summary>
        /// Assigned once in a constructor and afterwards only edited in place; GetRanges hands out
        /// this same list.
        /// </summary>
        private List<IntegerRange> Ranges { get; } = null;

        /// <summary>
        /// Clone and CopyFrom copy this only when preserveAssignments is true, and ResetToDefault()
        /// sets it to true.
        /// </summary>
        public bool Assigned { get; set; }

        public SyntaxNode ContractExpression { get; private set; }

        public ContractType ContractType { get; private set; } = ContractType.Undefined;

        /// <summary>
        /// Exposes the set directly when present, otherwise an empty array, so callers never see
        /// null.
        /// </summary>
        public IReadOnlyCollection<IVariableAnnotation> Annotations =>
            _annotations as IReadOnlyCollection<IVariableAnnotation> ?? Array.Empty<IVariableAnnotation>();

        /// <summary>
        /// Starts with a single range spanning the whole domain of the type.
        /// </summary>
        public IntegerVirtualValue(SpecialType type) : this(type, true)
        { }

        /// <summary>
        /// Used by Clone: copies the domain limits and reserves room for the ranges, but leaves the
        /// list empty for the caller to fill.
        /// </summary>
        private IntegerVirtualValue(SpecialType type, in BigInteger minValue, in BigInteger maxValue, int rangesCapacity) : this(type, false)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            Ranges = new List<IntegerRange>(rangesCapacity);
        }

        private IntegerVirtualValue(SpecialType type, bool initDefaultRanges)
        {
            // A None type is treated as Int64, so the default domain is the long range.
            if (type == SpecialType.None)
            {
                type = SpecialType.System_Int64;
            }

            State = VirtualState.Unknown;
            Type = type;

            if (initDefaultRanges)
            {
                // Fills both domain fields from the type. Only this path needs it, because the
                // cloning constructor supplies its own limits.
                TypeUtils.GetMinAndMaxValues(Type, out _minValue, out _maxValue);

                Ranges = new List<IntegerRange>(1);
                Ranges.Add(new IntegerRange(_minValue, _maxValue));
            }
        }

        /// <summary>
        /// The expression is always stored. A non-null one changes ContractType only when
        /// ContainerUtils.CanOverrideContractType allows replacing the current kind with the new
        /// one, and passing null resets the kind to Undefined.
        /// </summary>
        public void SetContract(SyntaxNode contractExpression, ContractType contractType = ContractType.Explicit)
        {
            ContractExpression = contractExpression;

            if (contractExpression != null)
            {
                if (contractExpression is {})
                {
                    if (ContainerUtils.CanOverrideContractType(ContractType, contractType))
                    {
                        ContractType = contractType;
                    }
                }
            }
            else
            {
                ContractType = ContractType.Undefined;
            }
        }

        /// <summary>
        /// Picks the type that an operation on two integral types is given. Char counts as UInt16.
        /// UInt64 wins over everything, then Int64. UInt32 together with a signed 8-, 16- or 32-bit
        /// type widens to Int64. With withPromotion, every other pair becomes Int32, as in binary
        /// arithmetic. Without promotion, the narrowest type that holds both is kept, e.g. (Char,
        /// Int16) gives Int32 and (Byte, SByte) gives Int16.
        /// </summary>
        private static SpecialType GetCommonType(SpecialType type1, SpecialType type2, bool withPromotion)
        {
            if (type1 == SpecialType.System_Char)
            {
                type1 = SpecialType.System_UInt16;
            }
            if (type2 == SpecialType.System_Char)
            {
                type2 = SpecialType.System_UInt16;
            }

            // UInt64 is returned even against a signed type, so (UInt64, Int32) gives UInt64.
            if (type1 == SpecialType.System_UInt64 ||
                type2 == SpecialType.System_UInt64)
            {
                return SpecialType.System_UInt64;
            }

            if (type1 == SpecialType.System_Int64 ||
                type2 == SpecialType.System_Int64)
            {
                return SpecialType.System_Int64;
            }

            // A 32-bit unsigned type mixed with a signed type of up to 32 bits needs 64 bits to
            // hold both ranges, e.g. (UInt32, SByte) gives Int64.
            if (type1 == SpecialType.System_UInt32 &&
                    (type2 == SpecialType.System_SByte ||
                    type2 == SpecialType.System_Int16 ||
                    type2 == SpecialType.System_Int32)
                ||
                    (type1 == SpecialType.System_SByte ||
                    type1 == SpecialType.System_Int16 ||
                    type1 == SpecialType.System_Int32) &&
                type2 == SpecialType.System_UInt32)
            {
                return SpecialType.System_Int64;
            }

            if (type1 == SpecialType.System_UInt32 ||
                type2 == SpecialType.System_UInt32)
            {
                return SpecialType.System_UInt32;
            }

            // With promotion, every pair that reaches this point becomes Int32, even (Byte, Byte).
            if (withPromotion)
            {
                return SpecialType.System_Int32;
            }

            // Without promotion, an unsigned 16-bit type with a signed 8- or 16-bit one needs
            // Int32, and Byte with SByte needs Int16.
            if (type1 == SpecialType.System_Int32 ||
                type2 == SpecialType.System_Int32)
            {
                return SpecialType.System_Int32;
            }
            else if ((type1 == SpecialType.System_UInt16 &&
                     (type2 == SpecialType.System_SByte ||
                     type2 == SpecialType.System_Int16)) ||
                     ((type1 == SpecialType.System_SByte ||
                     type1 == SpecialType.System_Int16) &&
                     type2 == SpecialType.System_UInt16))
            {
                return SpecialType.System_Int32;
            }
            else if (type1 == SpecialType.System_UInt16 ||
                     type2 == SpecialType.System_UInt16)
            {
                return SpecialType.System_UInt16;
            }
            else if (type1 == SpecialType.System_Int16 ||
                     type2 == SpecialType.System_Int16)
            {
                return SpecialType.System_Int16;
            }
            else if ((type1 == SpecialType.System_Byte &&
                     type2 == SpecialType.System_SByte) ||
                     (type1 == SpecialType.System_SByte &&
                     type2 == SpecialType.System_Byte))
            {
                return SpecialType.System_Int16;
            }

            // Reached for pairs that none of the rules above covers, such as (Byte, Byte) or
            // (SByte, SByte), and returns the first type unchanged.
            return type1;
        }

        /// <summary>
        /// Normalises the list in three passes. First it wraps ranges that stick out of [_minValue,
        /// _maxValue] to the other end of the domain. Then it sorts and merges ranges that overlap
        /// or touch. Finally it caps the count at MaxRangesCount.
        /// </summary>
        private void BalanceRanges()
        {
            BigInteger appendLowBound, appendHighBound;
            bool appendLowBoundIsPrecise, appendHighBoundIsPrecise;
            bool rangeModified = true;

            // Walks the original entries backwards; pieces appended at the end during this loop
            // sit above index i and are never revisited.
            for (int i = Ranges.Count - 1; i >= 0; i--)
            {
                IntegerRange range = Ranges[i];

                // An inverted range describes no values and is dropped.
                if (range.High < range.Low)
                {
                    Ranges.Remove(range);
                }
                else if (range.Low < _minValue)
                {
                    // Low-side spill: first the part inside the domain, if any, is kept, clamped
                    // to _maxValue and with its low end marked imprecise. A range that spills past
                    // both ends only takes this branch.
                    if (_minValue <= range.High)
                    {
                        appendLowBound = _minValue;
                        appendHighBound = range.High < _maxValue ? range.High : _maxValue;
                        appendLowBoundIsPrecise = false;
                        appendHighBoundIsPrecise = range.High < _maxValue ? range.IsHighPrecise : false;
                        Ranges.Add(new IntegerRange(appendLowBound, appendHighBound, appendLowBoundIsPrecise, appendHighBoundIsPrecise));
                    }

                    // The out-of-domain part wraps to the top and always runs up to _maxValue.
                    // E.g. sbyte [-130, 5] gives low = 127 + 1 - (-128 + 130) = 126, so [126,
                    // 127], since -129 and -130 wrap to 127 and 126. A spill wider than the domain
                    // clamps to the whole domain.
                    BigInteger low = _maxValue + BigInteger.One - (_minValue - range.Low);
                    appendLowBound = low > _minValue ? low : _minValue;
                    appendHighBound = _maxValue;

                    Ranges.Remove(range);
                    Ranges.Add(new IntegerRange(appendLowBound, appendHighBound));
                }
                else if (_maxValue < range.High)
                {
                    // High-side spill, mirroring the low side: the in-domain part is kept, clamped
                    // to _minValue, with an imprecise high end.
                    if (range.Low <= _maxValue)
                    {
                        appendLowBound = range.Low > _minValue ? range.Low : _minValue;
                        appendHighBound = _maxValue;
                        appendLowBoundIsPrecise = range.Low > _minValue ? range.IsLowPrecise : false;
                        appendHighBoundIsPrecise = false;
                        Ranges.Add(new IntegerRange(appendLowBound, appendHighBound, appendLowBoundIsPrecise, appendHighBoundIsPrecise));
                    }

                    // Wraps the excess to the bottom of the domain, starting at _minValue. E.g.
                    // sbyte [100, 130] gives high = -128 - 1 + (130 - 127) = -126, so [-128,
                    // -126], since 128, 129 and 130 wrap to -128, -127 and -126.
                    BigInteger high = _minValue - BigInteger.One + (range.High - _maxValue);
                    appendLowBound = _minValue;
                    appendHighBound = high < _maxValue ? high : _maxValue;

                    Ranges.Remove(range);
                    Ranges.Add(new IntegerRange(appendLowBound, appendHighBound));
                }
            }

            // Repeats sort-then-scan until a full pass finds nothing to merge. Each merge restarts
            // the scan because adding and removing entries upsets the order.
            while (rangeModified)
            {
                rangeModified = false;

                Ranges.Sort(IntegerRangesComparer);

                for (int i = 0; i < Ranges.Count - 1; i++)
                {
                    IntegerRange currentRange = Ranges[i];
                    IntegerRange nextRange = Ranges[i + 1];

                    // Ranges separated by at least one absent value stay apart. [1, 3] and [4, 6]
                    // are merged into [1, 6] because 3 + 1 is not below 4.
                    if (currentRange.High + BigInteger.One < nextRange.Low)
                    {
                        continue;
                    }

                    // The merged low end comes from the earlier range in sorted order, and a bound
                    // is precise only when both source ranges mark it precise.
                    appendLowBound = currentRange.Low;
                    appendHighBound = currentRange.High >= nextRange.High ? currentRange.High : nextRange.High;

                    appendLowBoundIsPrecise = currentRange.IsLowPrecise && nextRange.IsLowPrecise;
                    appendHighBoundIsPrecise = currentRange.IsHighPrecise && nextRange.IsHighPrecise;

                    Ranges.Add(new IntegerRange(appendLowBound, appendHighBound, appendLowBoundIsPrecise, appendHighBoundIsPrecise));

                    Ranges.Remove(currentRange);
                    Ranges.Remove(nextRange);

                    rangeModified = true;
                    break;
                }
            }

            // When too many ranges remain, the outer ones are cut away in pairs. Two bridging
            // ranges are then put back, from the old outermost ends to the new ones. This keeps
            // the overall minimum and maximum and their precision flags, but loses the gaps near
            // the edges.
            if (Ranges.Count >= MaxRangesCount)
            {
                BigInteger oldMinValue = GetMinBound();
                bool oldIsMinValuePrecise = GetIsMinBoundPrecise();
                BigInteger oldMaxValue = GetMaxBound();
                bool oldIsMaxValuePrecise = GetIsMaxBoundPrecise();
                // Each pass drops four entries, so from 100 the loop stops at 96 and the two
                // inserts leave 98.
                while (Ranges.Count >= MaxRangesCount)
                {
                    Ranges.RemoveAt(0);
                    Ranges.RemoveAt(0);

                    Ranges.RemoveAt(Ranges.Count - 1);
                    Ranges.RemoveAt(Ranges.Count - 1);
                }

                Ranges.Insert(0, new IntegerRange(oldMinValue, GetMinBound(), oldIsMinValuePrecise, GetIsMinBoundPrecise()));
                Ranges.Add(new IntegerRange(GetMaxBound(), oldMaxValue, GetIsMaxBoundPrecise(), oldIsMaxValuePrecise));
            }
        }

        /// <summary>
        /// Leaves no possible values and marks the state Empty; annotations and Assigned are kept,
        /// unlike in ResetToDefault.
        /// </summary>
        public void Clear()
        {
            Ranges.Clear();
            State = VirtualState.Empty;

            ContractExpression = null;
            ContractType = ContractType.Undefined;
        }

        /// <summary>
        /// Same as ResetToDefault(false), which also sets Assigned to true.
        /// </summary>
        public void ResetToDefault()
        {
            ResetToDefault(false);
        }

        /// <summary>
        /// Returns to the whole domain with Unknown state, no contract and no annotations. Assigned
        /// is forced to true unless preserveAssignments is set, in which case it keeps its current
        /// value.
        /// </summary>
        public void ResetToDefault(bool preserveAssignments)
        {
            Ranges.Clear();
            Ranges.Add(new IntegerRange(_minValue, _maxValue));
            if (!preserveAssignments)
            {
                Assigned = true;
            }
            State = VirtualState.Unknown;
            ContractExpression = null;
            ContractType = ContractType.Undefined;
            _annotations?.Clear();
        }

        public bool IsConstant
        {
            get
            {
                // Compares the first range's low end with the last range's high end; with no
                // ranges it compares the domain limits instead.
                return GetMinBound() == GetMaxBound();
            }
        }

        public bool IsSingleValue
        {
            get
            {
                // Stricter than IsConstant: needs exactly one range holding one value.
                return Ranges.Count == 1 && Ranges[0].High == Ranges[0].Low;
            }
        }

        public bool IsDefault
        {
            get
            {
                // True only for an untouched value: Unknown state, no annotations, not assigned,
                // and a single range within one unit of a full short, int or long range.
                return State == VirtualState.Unknown
                    && (_annotations == null || _annotations.Count == 0)
                    && !Assigned
                    && IsOneOfDefaultRanges();
            }
        }

        public bool Empty()
        {
            return Ranges.Count == 0;
        }

        public bool Undefined()
        {
            // True when the one remaining range still covers the whole domain; more than one
            // range, or none, is never undefined.
            if (Ranges.Count != 1)
            {
                return false;
            }

            BigInteger low = Ranges.First().Low;
            BigInteger high = Ranges.First().High;

            return low <= _minValue && high >= _maxValue;
        }

        public static bool IsOneOfDefaultRangesBorder(BigInteger val)
        {
            // Passes when |limit| - |val| is at most 1 for any limit of any entry. 32767 and
            // -32768 pass and 0 fails. Any value with a magnitude of 32766 or more also passes
            // against the short entry.
            return _defaultRanges.Any(item => BigInteger.Abs(item.max) - BigInteger.Abs(val) <= 1
                                              || BigInteger.Abs(item.min) - BigInteger.Abs(val) <= 1);
        }

        /// <summary>
        /// Needs a single range whose ends each lie within one of the same default pair. [-32768,
        /// 32767] and [-32767, 32766] match; a byte range [0, 255] does not.
        /// </summary>
        public bool IsOneOfDefaultRanges()
        {
            if (Ranges.Count != 1)
            {
                return false;
            }

            BigInteger low = Ranges.First().Low;
            BigInteger high = Ranges.First().High;

            return _defaultRanges.Any(defRng => BigInteger.Abs(defRng.min - low) <= 1 &&
                                                BigInteger.Abs(defRng.max - high) <= 1);
        }

        /// <summary>
        /// Builds a fresh full-domain value of the same Type, linked back to this one. Annotations,
        /// contract, Assigned and the range list are not copied.
        /// </summary>
        public IntegerVirtualValue CopyAsDefault()
        {
            // The object initializer runs after the constructor has built the range from the
            // Type's own limits. So _minValue/_maxValue copied here after a SetBounds change are
            // not reflected in that range.
            IntegerVirtualValue result = new IntegerVirtualValue(Type)
            {
                _minValue = _minValue,
                _maxValue = _maxValue,
                State = VirtualState.Unknown,
                Parent = this,
            };
            return result;
        }

        IVirtualValue IVirtualValue.Clone() => Clone(false);
        IVirtualValue IVirtualValue.Clone(bool preserveAssigmnents) => Clone(preserveAssigmnents);

        /// <summary>
        /// Deep-copies the ranges into a new instance with the same domain, state, contract and
        /// overflow flags. The annotation set is new but holds the same annotation objects.
        /// Assigned stays false unless preserveAssignments is true, and Parent points back to this
        /// source.
        /// </summary>
        public IntegerVirtualValue Clone(bool preserveAssignments = false)
        {
            IntegerVirtualValue result = new IntegerVirtualValue(Type, in _minValue, in _maxValue, Ranges.Count);
            for (int i = 0; i < Ranges.Count; ++i)
            {
                IntegerRange range = Ranges[i];
                result.Ranges.Add(new IntegerRange(range.Low, range.High, range.IsLowPrecise, range.IsHighPrecise));
            }

            if (preserveAssignments)
            {
                result.Assigned = Assigned;
            }

            result.State = State;
            result.ContractExpression = ContractExpression;
            result.ContractType = ContractType;
            result.PossiblyOverflowed = PossiblyOverflowed;
            result.OverflowForAllValues = OverflowForAllValues;

            if (_annotations != null && _annotations.Count > 0)
            {
                result._annotations = new HashSet<IVariableAnnotation>(Annotations);
            }
            result.Parent = this;
            return result;
        }

        public void CopyFrom(IVirtualValue other) => CopyFrom(other, false, true);

        public void CopyFrom(IVirtualValue other, bool preserveAssignments = false, bool preserveAnnotations = true)
        {
            IntegerVirtualValue oth = other as IntegerVirtualValue;
            // Anything other than an IntegerVirtualValue, including null, is rejected with
            // ArgumentException.
            if ((other as IntegerVirtualValue) == null)
            {
                throw new ArgumentException("The value should be of 'IntegerVirtualValue' type.");
            }

            Ranges.Clear();
            foreach (IntegerRange range in oth.Ranges)
            {
                Ranges.Add(new IntegerRange(range.Low, range.High, range.IsLowPrecise, range.IsHighPrecise));
            }

            // Rebalancing against this instance's own limits, which are not copied, wraps any
            // ranges from a wider source into this domain.
            BalanceRanges();

            State = other.State;
            // Takes the other value's Parent rather than pointing at the other value, unlike
            // Clone.
            Parent = other.Parent;
            PossiblyOverflowed = oth.PossiblyOverflowed;
            OverflowForAllValues = oth.OverflowForAllValues;

            if (preserveAssignments)
            {
                Assigned = other.Assigned;
            }

            ContractExpression = other.ContractExpression;
            ContractType = other.ContractType;

            // With preserveAnnotations, the set is replaced by the other's annotations; without
            // it, this value's annotations stay untouched.
            if (preserveAnnotations)
            {
                _annotations?.Clear();
                if (other.Annotations.Any())
                {
                    if (_annotations == null)
                    {
                        _annotations = new HashSet<IVariableAnnotation>();
                    }
                    _annotations.UnionWith(other.Annotations);
                }
            }
        }

        /// <summary>
        /// Collapses to one exact value. The contract is stored directly, bypassing the override
        /// check in SetContract, and annotations are cleared.
        /// </summary>
        public void SetConstant(BigInteger value, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            Ranges.Clear();
            Ranges.Add(new IntegerRange(value, value, isLowPrecise: true, isHighPrecise: true));
            State = VirtualState.Set;
            ContractExpression = contractExpression;
            ContractType = contractType;
            _annotations?.Clear();
        }

        /// <summary>
        /// The set removes duplicates, so adding an annotation equal to one already present has no
        /// effect.
        /// </summary>
        public void AppendUtilizationEvent(SyntaxNode originatingNode, UtilizationEventType eventType, SyntaxNode site, IVirtualValue valueAtSite)
        {
            if (_annotations == null)
            {
                _annotations = new HashSet<IVariableAnnotation>();
            }

            _annotations.Add(
                new VariableAnnotation<UtilizationEventType>(eventType, originatingNode, site, valueAtSite));
        }

        public void AppendUtilizationEvent(VariableAnnotation<UtilizationEventType> annotation)
        {
            if (_annotations == null)
            {
                _annotations = new HashSet<IVariableAnnotation>();
            }

            _annotations.Add(annotation);
        }

        /// <summary>
        /// Delegates to AnnotationUtils, which receives both the new originating node and the
        /// earlier annotation.
        /// </summary>
        void IVirtualValue.AppendUtilizationEvent(SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation)
        {
            if (_annotations == null)
            {
                _annotations = new HashSet<IVariableAnnotation>();
            }

            AnnotationUtils.AppendUtilizationEvent(_annotations, newOriginatingNode, oldAnnotation);
        }

        /// <summary>
        /// Copies only utilization-event annotations from the other value; other kinds, such as
        /// origins, are not merged.
        /// </summary>
        public void MergeUtilizationAnnotations(IVirtualValue other)
        {
            if (other.Annotations.Any())
            {
                if (_annotations == null)
                {
                    _annotations = new HashSet<IVariableAnnotation>();
                }

                foreach (VariableAnnotation<UtilizationEventType> annotation in other.Annotations.OfType<VariableAnnotation<UtilizationEventType>>())
                {
                    _annotations.Add(annotation);
                }
            }
        }

        /// <summary>

        /// Adds annotations made elsewhere (the relations a value takes over from another one).

        /// </summary>

        public void AppendAnnotations(IEnumerable<IVariableAnnotation> annotations)

        {

            _annotations ??= new HashSet<IVariableAnnotation>();

            _annotations.UnionWith(annotations);

        }


        public void AppendOrigin(SyntaxNode originatingNode, OriginType originType)
        {
            if (_annotations == null)
            {
                _annotations = new HashSet<IVariableAnnotation>();
            }

            // The originating node is recorded as both origin and site, with no value attached.
            _annotations.Add(
                new VariableAnnotation<OriginType>(originType, originatingNode, originatingNode, null));
        }

        /// <summary>
        /// Adds one exact value to the possible set. A value that still covers the whole domain is
        /// emptied first, so the result is just the constant. Otherwise the point merges with the
        /// rest: [1, 3] plus 4 becomes [1, 4], and plus 7 gives [1, 3], [7, 7].
        /// </summary>
        public void AppendConstant(BigInteger value)
        {
            if (Undefined())
            {
                Ranges.Clear();
            }

            Ranges.Add(new IntegerRange(value, value, isLowPrecise: true, isHighPrecise: true));
            State = VirtualState.Set;

            BalanceRanges();
        }

        public void RemoveAnnotations<T>(T type) where T: Enum
        {
            // No-op when no annotation was ever added.
            if (_annotations == null)
            {
                return;
            }

            AnnotationUtils.RemoveAnnotations(_annotations, type);
        }

        /// <summary>
        /// Wraps the number in a temporary exact value of the same Type. The inner call then copies
        /// the temporary's null contract and leaves annotations alone, since the temporary has
        /// none. The contract is then overwritten with the arguments given here.
        /// </summary>
        public void ExcludeConstant(BigInteger value, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            IntegerVirtualValue integer = new IntegerVirtualValue(Type);
            integer.SetConstant(value, null, ContractType.Explicit);
            ExcludeConstant(integer);

            ContractExpression = contractExpression;
            ContractType = contractType;
        }

        void IVirtualValue.ExcludeConstant(IVirtualValue constant)
        {
            // Rejects non-integer values with ArgumentException before delegating.
            IntegerVirtualValue integer = constant as IntegerVirtualValue;
            if (integer == null)
            {
                throw new ArgumentException("Constant should be of 'IntegerVirtualValue' type.");
            }
            ExcludeConstant(integer);
        }

        public void ExcludeConstant(IntegerVirtualValue other)
        {
            // Only a single exact value can be removed; any other argument leaves this value, its
            // contract and its annotations unchanged.
            if (other.Ranges.Count != 1 || other.Ranges.First().Low != other.Ranges.First().High)
            {
                return;
            }

            BigInteger value = other.Ranges.First().Low;
            // The count is taken before the loop, so pieces appended at the end are not revisited.
            int count = Ranges.Count;
            var isRangeModified = false;

            for (int i = count - 1; i >= 0; i--)
            {
                IntegerRange range = Ranges[i];

                if (!(range.Low <= value && value <= range.High))
                {
                    continue;
                }

                // Splits the containing range around the value: [0, 10] minus 5 gives [0, 4] and
                // [6, 10], minus 0 gives [1, 10], and 3 removed from [3, 3] leaves nothing. The
                // new end beside the removed value keeps the old end's flag when the value sat on
                // that end. Otherwise it is precise only if both old ends were.
                if (value != range.Low)
                {
                    Ranges.Add(new IntegerRange(range.Low, value - BigInteger.One, range.IsLowPrecise, value == range.High ? range.IsHighPrecise : range.IsLowPrecise & range.IsHighPrecise));
                }

                if (value != range.High)
                {
                    Ranges.Add(new IntegerRange(value + BigInteger.One, range.High, value == range.Low ? range.IsLowPrecise : range.IsLowPrecise & range.IsHighPrecise, range.IsHighPrecise));
                }

                isRangeModified = true;

                Ranges.Remove(range);
            }

            // Rebalances only when something was split; the contract below is copied either way.
            if (isRangeModified)
            {
                BalanceRanges();
            }

            ContractExpression = other.ContractExpression;
            ContractType = other.ContractType;

            // Annotations are replaced by the constant's only when it has some; otherwise this
            // value's set stays.
            if (!other.Annotations.Any())
            {
                return;
            }

            if (_annotations == null)
            {
                _annotations = new HashSet<IVariableAnnotation>();
            }
            _annotations.Clear();
            _annotations.UnionWith(other.Annotations);
        }

        /// <summary>
        /// Replaces everything with one range exactly as given, without BalanceRanges. A low end
        /// above the high end, or ends outside the domain, are stored as they are; contract and
        /// annotations are not touched.
        /// </summary>
        public void SetRange(BigInteger low, BigInteger high, bool isLowPrecise = false, bool isHighPrecise = false)
        {
            Ranges.Clear();
            Ranges.Add(new IntegerRange(low, high, isLowPrecise, isHighPrecise));
            State = VirtualState.Set;
        }

        public List<IntegerRange> GetRanges()
        {
            // Returns the live list, not a copy: changes made by the caller alter this value and
            // bypass BalanceRanges.
            return Ranges;
        }

        /// <summary>
        /// Collapses to one range from the domain minimum to the current highest end, keeping only
        /// that end's precision; with no ranges the whole domain is used.
        /// </summary>
        public void ExpandToMinValue()
        {
            var maxRange = Ranges.Count > 0 ? Ranges.Last() : new IntegerRange(_minValue, _maxValue, false, false);
            Ranges.Clear();
            Ranges.Add(new IntegerRange(_minValue, maxRange.High, false, maxRange.IsHighPrecise));
        }

        /// <summary>
        /// Mirror of ExpandToMinValue: one range from the current lowest end up to the domain
        /// maximum.
        /// </summary>
        public void ExpandToMaxValue()
        {
            var minRange = Ranges.Count > 0 ? Ranges.First() : new IntegerRange(_minValue, _maxValue, false, false);
            Ranges.Clear();
            Ranges.Add(new IntegerRange(minRange.Low, _maxValue, minRange.IsLowPrecise, false));
        }

        /// <summary>
        /// Widens toward the given value on one side only; the gaps are lost, the new end is
        /// imprecise and zero changes nothing. With [-5, -1] and [3, 8], 20 gives [-5, 20] and -10
        /// gives [-10, 8]. A positive value below the current top still becomes the top, so 5 gives
        /// [-5, 5].
        /// </summary>
        public void ExpandToValue(BigInteger value)
        {
            if (value == 0)
            {
                return;
            }
            var minRange = Ranges.Count > 0 ? Ranges.First() : new IntegerRange(_minValue, _maxValue, false, false);
            var maxRange = Ranges.Count > 0 ? Ranges.Last() : new IntegerRange(_minValue, _maxValue, false, false);
            Ranges.Clear();
            Ranges.Add(value > 0 ? new IntegerRange(minRange.Low, value, minRange.IsLowPrecise, false) : new IntegerRange(value, maxRange.High, false, maxRange.IsHighPrecise));
        }

        public void ExpandToZero()
        {
            // Replaces the ranges with [0, highest end]; with no ranges the upper end is the
            // domain maximum.
            var range = Ranges.Count > 0 ? Ranges.Last() : new IntegerRange(BigInteger.Zero, _maxValue, false, false);
            Ranges.Clear();
            Ranges.Add(new IntegerRange(BigInteger.Zero, range.High, false, range.IsHighPrecise));
        }

        /// <summary>
        /// Stretches only the last range's high end to long.MaxValue, keeping its flags and
        /// skipping BalanceRanges. For narrower types that end lies outside the domain until a
        /// later rebalance wraps it.
        /// </summary>
        public void ExpandMaxBoundToInt64Max()
        {
            if (Ranges.Count == 0)
            {
                return;
            }

            IntegerRange oldMaxRange = Ranges[Ranges.Count - 1];
            Ranges[Ranges.Count - 1] = new IntegerRange(oldMaxRange.Low, new BigInteger(long.MaxValue), oldMaxRange.IsLowPrecise, oldMaxRange.IsHighPrecise);
        }

        public bool MinBoundNotTooSmallForOverflow()
        {
            // Tests the domain limit, not the current ranges: short or int domains pass, while
            // sbyte's -128 and an unsigned type's 0 do not.
            return _minValue < -LoopOverflowThreshold;
        }

        public bool MaxBoundNotTooBigForOverflow()
        {
            // Same test on the domain maximum: byte's 255 and sbyte's 127 fail, while short's
            // 32767 and ushort's 65535 pass.
            return _maxValue > LoopOverflowThreshold;
        }

        public BigInteger GetMinValue()
        {
            // Domain limits, unaffected by the current ranges.
            return _minValue;
        }

        public BigInteger GetMaxValue()
        {
            return _maxValue;
        }

        public BigInteger GetMinBound()
        {
            // Lowest possible value, read from the first range; with no ranges the domain minimum
            // is returned, so an empty value still reports the full span.
            return Ranges.Count > 0 ? Ranges.First().Low : _minValue;
        }

        public BigInteger GetMaxBound()
        {
            return Ranges.Count > 0 ? Ranges.Last().High : _maxValue;
        }

        /// <summary>
        /// Drops whole ranges below minBound from the front and trims the first one that contains
        /// it. E.g. [1, 3], [5, 9] restricted to 4 becomes [5, 9], and to 6 becomes [6, 9]. State
        /// and precision flags are left as they were.
        /// </summary>
        public void RestrictMinBound(BigInteger minBound)
        {
            while (Ranges.Count > 0)
            {
                IntegerRange range = Ranges[0];

                if (range.High < minBound)
                {
                    Ranges.RemoveAt(0);
                    continue;
                }

                if (range.Low <= minBound && minBound <= range.High)
                {
                    Ranges[0] = new IntegerRange(minBound, range.High, range.IsLowPrecise, range.IsHighPrecise);
                    break;
                }

                if (minBound <= range.Low)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Mirror of RestrictMinBound, working from the back: [1, 3], [5, 9] with maxBound 4 keeps
        /// [1, 3], and with 7 gives [1, 3], [5, 7].
        /// </summary>
        public void RestrictMaxBound(BigInteger maxBound)
        {
            while (Ranges.Count > 0)
            {
                var index = Ranges.Count - 1;
                IntegerRange range = Ranges[index];

                if (maxBound < range.Low)
                {
                    Ranges.RemoveAt(index);
                    continue;
                }

                if (range.Low <= maxBound && maxBound <= range.High)
                {
                    Ranges[index] = new IntegerRange(range.Low, maxBound, range.IsLowPrecise, range.IsHighPrecise);
                    break;
                }

                if (range.High <= maxBound)
                {
                    break;
                }
            }
        }

        public bool GetIsMinBoundPrecise()
        {
            // An empty value reports imprecise bounds.
            return Ranges.Count > 0 ? Ranges.First().IsLowPrecise : false;
        }

        public bool GetIsMaxBoundPrecise()
        {
            return Ranges.Count > 0 ? Ranges.Last().IsHighPrecise : false;
        }

        /// <summary>
        /// Finds the lowest range end that is not the domain minimum. For [min, 3], [7, 9] it
        /// returns 7; it returns null when every range starts at the minimum or there are none.
        /// </summary>
        public BigInteger? GetNoDefaultMinValue()
        {
            foreach(IntegerRange range in Ranges)
            {
                if (range.Low != _minValue)
                    return range.Low;
            }
            return null;
        }
        /// <summary>
        /// Mirror of GetNoDefaultMinValue, working from the top.
        /// </summary>
        public BigInteger? GetNoDefaultMaxValue()
        {
            // Reverse<IntegerRange>() binds to Enumerable.Reverse and yields a reversed sequence
            // without flipping the list in place.
            foreach(IntegerRange range in Ranges.Reverse<IntegerRange>())
            {
                if (range.High != _maxValue)
                    return range.High;
            }
            return null;
        }

        /// <summary>
        /// Precision flag of the same end that GetNoDefaultMinValue returns, or false when there is
        /// none.
        /// </summary>
        public bool GetIsNoDefaultMinValuePrecise()
        {
            foreach(IntegerRange range in Ranges)
            {
                if (range.Low != _minValue)
                    return range.IsLowPrecise;
            }
            return false;
        }

        public bool GetIsNoDefaultMaxValuePrecise()
        {
            foreach(IntegerRange range in Ranges.Reverse<IntegerRange>())
            {
                if (range.High != _maxValue)
                    return range.IsHighPrecise;
            }
            return false;
        }

        /// <summary>
        /// Changing the domain rebalances at once, so ranges outside the new limits wrap: [200,
        /// 200] with bounds (-128, 127) becomes [-128, -56].
        /// </summary>
        public void SetBounds(BigInteger min, BigInteger max)
        {
            _minValue = min;
            _maxValue = max;
            BalanceRanges();
        }

        /// <summary>
        /// Marks both ends precise only for ranges lying strictly between -16383 and 16383; a range
        /// reaching either threshold keeps its flags.
        /// </summary>
        public void MarkRangesAsPrecise()
        {
            for (int i = 0; i < Ranges.Count; i++)
            {
                IntegerRange range = Ranges[i];
                if (range.Low > -LoopOverflowThreshold && range.High < LoopOverflowThreshold)
                {
                    Ranges[i] = new IntegerRange(range.Low, range.High, true, true);
                }
            }
        }

        /// <summary>
        /// Interval addition over every pair of ranges: [1, 2] + [10, 20] gives [11, 22]. The
        /// result type is promoted, so two shorts yield an int domain.
        /// </summary>
        public static IntegerVirtualValue operator+(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, true));
            result.Ranges.Clear();
            foreach (var leftRange in left.Ranges)
            {
                foreach (var rightRange in right.Ranges)
                {
                    result.Ranges.Add(new IntegerRange(leftRange.Low + rightRange.Low,
                                                       leftRange.High + rightRange.High,
                                                       leftRange.IsLowPrecise & rightRange.IsLowPrecise,
                                                       leftRange.IsHighPrecise & rightRange.IsHighPrecise));
                }
            }
            // Overflow is marked while the raw sums are still in place, before BalanceRanges wraps
            // any out-of-domain part around.
            result.MarkOverflow();
            result.BalanceRanges();

            // State stays at the constructor's Unknown here, unlike in subtraction.
            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            return result;
        }

        /// <summary>
        /// Subtracts the other operand's far end from each end: [10, 20] - [1, 5] gives [5, 19].
        /// Each result end takes its precision from the two ends that produced it.
        /// </summary>
        public static IntegerVirtualValue operator-(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, true));
            result.Ranges.Clear();
            foreach (var leftRange in left.Ranges)
            {
                foreach (var rightRange in right.Ranges)
                {
                    result.Ranges.Add(new IntegerRange(leftRange.Low - rightRange.High,
                                                       leftRange.High - rightRange.Low,
                                                       leftRange.IsLowPrecise & rightRange.IsHighPrecise,
                                                       leftRange.IsHighPrecise & rightRange.IsLowPrecise));
                }
            }
            result.MarkOverflow();
            result.BalanceRanges();
            // Set only when both operands are Set.
            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;

            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            return result;
        }

        /// <summary>
        /// Copies the ranges, state and contract unchanged into a value of the operand's unpromoted
        /// type; annotations and Assigned are not carried over.
        /// </summary>
        public static IntegerVirtualValue operator+(IntegerVirtualValue operand)
        {
            var result = new IntegerVirtualValue(GetCommonType(operand.Type, operand.Type, false));
            result.Ranges.Clear();
            foreach (var range in operand.Ranges)
            {
                result.Ranges.Add(new IntegerRange(+range.Low, +range.High, range.IsLowPrecise, range.IsHighPrecise));
            }
            result.State = operand.State;
            result.ContractExpression = operand.ContractExpression;
            result.ContractType = operand.ContractType;
            return result;
        }

        /// <summary>
        /// Negates each range and walks the list backwards so the result stays ascending, swapping
        /// the precision flags along with the ends: [1, 3], [5, 9] becomes [-9, -5], [-3, -1]. No
        /// BalanceRanges runs, so -(-128) on sbyte stays as 128.
        /// </summary>
        public static IntegerVirtualValue operator-(IntegerVirtualValue operand)
        {
            var result = new IntegerVirtualValue(GetCommonType(operand.Type, operand.Type, false));
            result.Ranges.Clear();
            for (int i = operand.Ranges.Count - 1; i >= 0; --i)
            {
                var range = operand.Ranges[i];
                result.Ranges.Add(new IntegerRange(-range.High, -range.Low, range.IsHighPrecise, range.IsLowPrecise));
            }
            result.State = operand.State;
            result.ContractExpression = operand.ContractExpression;
            result.ContractType = operand.ContractType;
            return result;
        }

        /// <summary>
        /// Narrows left to the values below right's maximum: left [0, 10] &lt; right [3, 5] keeps
        /// [0, 4], and the cut end takes right's maximum precision. Ranges entirely at or above
        /// that maximum are dropped; if right has no ranges, its domain maximum is the bound.
        /// </summary>
        public static IntegerVirtualValue operator<(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, true));
            result.Ranges.Clear();
            BigInteger bound = right.GetMaxBound();

            foreach (var leftRange in left.Ranges)
            {
                if (leftRange.Low >= bound)
                    continue;

                result.Ranges.Add(new IntegerRange(leftRange.Low,
                                                   leftRange.High >= bound ? bound - BigInteger.One : leftRange.High,
                                                   leftRange.IsLowPrecise,
                                                   leftRange.High >= bound ? right.GetIsMaxBoundPrecise() : leftRange.IsHighPrecise));
            }

            result.BalanceRanges();

            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;
            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            return result;
        }

        /// <summary>
        /// As &lt;, but the bound itself stays: [0, 10] &lt;= [3, 5] keeps [0, 5].
        /// </summary>
        public static IntegerVirtualValue operator<=(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, true));
            result.Ranges.Clear();
            BigInteger bound = right.GetMaxBound();

            foreach (var leftRange in left.Ranges)
            {
                if (leftRange.Low > bound)
                    continue;

                result.Ranges.Add(new IntegerRange(leftRange.Low,
                                                   leftRange.High > bound ? bound : leftRange.High,
                                                   leftRange.IsLowPrecise,
                                                   leftRange.High > bound ? right.GetIsMaxBoundPrecise() : leftRange.IsHighPrecise));
            }

            result.BalanceRanges();

            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;

            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            return result;
        }

        /// <summary>
        /// Keeps the left values above right's minimum: [0, 10] &gt; [3, 5] keeps [4, 10], with the
        /// cut end taking right's minimum precision.
        /// </summary>
        public static IntegerVirtualValue operator>(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, true));
            result.Ranges.Clear();
            BigInteger bound = right.GetMinBound();

            foreach (var leftRange in left.Ranges)
            {
                if (leftRange.High <= bound)
                    continue;

                result.Ranges.Add(new IntegerRange(leftRange.Low <= bound ? bound + BigInteger.One : leftRange.Low,
                                                   leftRange.High,
                                                   leftRange.Low <= bound ? right.GetIsMinBoundPrecise() : leftRange.IsLowPrecise,
                                                   leftRange.IsHighPrecise));
            }

            result.BalanceRanges();

            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;

            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            return result;
        }

        /// <summary>
        /// As &gt;, but including the bound: [0, 10] &gt;= [3, 5] keeps [3, 10].
        /// </summary>
        public static IntegerVirtualValue operator>=(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, true));
            result.Ranges.Clear();
            BigInteger bound = right.GetMinBound();

            foreach (var leftRange in left.Ranges)
            {
                if (leftRange.High < bound)
                    continue;

                result.Ranges.Add(new IntegerRange(leftRange.Low < bound ? bound : leftRange.Low,
                                                   leftRange.High,
                                                   leftRange.Low < bound ? right.GetIsMinBoundPrecise() : leftRange.IsLowPrecise,
                                                   leftRange.IsHighPrecise));
            }

            result.BalanceRanges();

            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;

            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            return result;
        }

        IVirtualValue IVirtualValue.AndOperator(IVirtualValue other)
        {
            // The cast throws InvalidCastException for a value of another kind.
            return this & (IntegerVirtualValue)other;
        }

        /// <summary>
        /// Set intersection of the two range lists, typed without promotion. Bitwise AND is
        /// BitwiseAnd. Annotations of both sides are pooled, and Parent is the left operand.
        /// </summary>
        public static IntegerVirtualValue operator&(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, false));
            result.Ranges.Clear();

            // intersection of ranges

            int i = 0;
            int j = 0;
            // Two-pointer walk over both sorted lists: left [0, 5], [10, 20] and right [3, 12]
            // give [3, 5] and [10, 12].
            while (i < left.Ranges.Count && j < right.Ranges.Count)
            {
                var r1 = left.Ranges[i];
                var r2 = right.Ranges[j];

                if (r1.High < r2.Low)
                {
                    ++i;
                    continue;
                }
                if (r2.High < r1.Low)
                {
                    ++j;
                    continue;
                }

                var low = r1.Low > r2.Low ? r1.Low : r2.Low;
                var high = r1.High < r2.High ? r1.High : r2.High;
                // Each end's precision comes from whichever range supplied that end; on a tie, the
                // right operand's flag is used.
                var lowPrecise = r1.Low > r2.Low ? r1.IsLowPrecise : r2.IsLowPrecise;
                var highPrecise = r1.High < r2.High ? r1.IsHighPrecise : r2.IsHighPrecise;
                result.Ranges.Add(new IntegerRange(low, high, lowPrecise, highPrecise));

                // Advances past whichever range ends at the overlap's top, or past both when they
                // end together, since that range cannot meet anything further on the other side.
                if (high == r1.High)
                {
                    ++i;
                }
                if (high == r2.High)
                {
                    ++j;
                }
            }

            result.BalanceRanges();

            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;

            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);

            if (left.Annotations.Any() || right.Annotations.Any())
            {
                result._annotations = new HashSet<IVariableAnnotation>();
                result._annotations.UnionWith(left.Annotations);
                result._annotations.UnionWith(right.Annotations);
            }

            result.Parent = left;
            return result;
        }

        /// <summary>
        /// Over-approximates bitwise AND one pair of ranges at a time. Each pair adds candidate
        /// ranges computed within the full limits of the unpromoted common type, and the union is
        /// rebalanced.
        /// </summary>
        public IntegerVirtualValue BitwiseAnd(IntegerVirtualValue other)
        {
            var left = this;
            var right = other;
            SpecialType type = GetCommonType(left.Type, right.Type, false);
            TypeUtils.GetMinAndMaxValues(type, out BigInteger min, out BigInteger max);

            var result = new IntegerVirtualValue(type);
            result.Ranges.Clear();

            foreach (var rangeLeft in left.Ranges)
            {
                foreach (var rangeRight in right.Ranges)
                {
                    BitwiseAnd(rangeLeft, rangeRight, in min, in max, result.Ranges);
                }
            }

            result.BalanceRanges();

            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;

            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            return result;
        }

        /// <summary>
        /// Estimates x &amp; y from one end of each operand. Two positives give [0, smaller]. The
        /// type maximum with a non-positive limit gives [0, max - |min(l1, l2) + 1|], e.g.
        /// int.MaxValue and -4 give [0, int.MaxValue - 3]. Any other positive with a non-positive
        /// limit gives [0, larger].
        /// </summary>
        internal static IntegerRange GetBitwiseAndRange(BigInteger limit1, BigInteger limit2, in BigInteger min, in BigInteger max)
        {
            if (limit1 > 0 || limit2 > 0)
            {
                if (limit1 > 0 && limit2 > 0)
                {
                    // [0, 100] & [0, 200] = [0, 100]
                    return new IntegerRange(0, BigInteger.Min(limit1, limit2));
                }

                if (limit1 == max || limit2 == max)
                {
                    return new IntegerRange(0, max - BigInteger.Abs(BigInteger.Min(limit1, limit2) + 1));
                }

                return new IntegerRange(0, BigInteger.Max(limit1, limit2));
            }

            // Both negative: -3 and -5 give [min, -5]; if either is the minimum, the other one is
            // the top, and two minimums give [min, -1]. The remaining pairs, a zero with a zero or
            // with a negative, fall through to the whole [min, max].
            if (limit1 < 0 && limit2 < 0)
            {
                if (limit1 == min && limit2 == min)
                {
                    return new IntegerRange(min, -1);
                }

                if (limit1 == min || limit2 == min)
                {
                    return new IntegerRange(min, BigInteger.Max(limit1, limit2));
                }

                return new IntegerRange(min, BigInteger.Min(limit1, limit2));
            }
            // Full range
            return new IntegerRange(min, max);
        }
        /// <summary>
        /// Appends candidates for one pair of ranges. Two single values get their exact AND.
        /// Otherwise it adds the estimates for the two high ends and for the two low ends, plus [0,
        /// 0] when either range holds zero. E.g. [1, 3] &amp; [4, 6] adds [0, 3] and [0, 1], which
        /// merge into [0, 3].
        /// </summary>
        private static void BitwiseAnd(IntegerRange range1, IntegerRange range2, in BigInteger min, in BigInteger max,
            List<IntegerRange> rangeToAppend)
        {
            // const & const
            // 1 & 4, then [0, 0]
            if (range1.High == range1.Low && range2.High == range2.Low)
            {
                BigInteger val = range1.High & range2.High;
                rangeToAppend.Add(new IntegerRange(val, val));
                return;
            }

            rangeToAppend.Add(GetBitwiseAndRange(range1.High, range2.High, in min, in max));
            rangeToAppend.Add(GetBitwiseAndRange(range1.Low, range2.Low, in min, in max));

            if (range1.Contains(0) || range2.Contains(0))
            {
                rangeToAppend.Add(new IntegerRange(0, 0));
            }
        }

        IVirtualValue IVirtualValue.OrOperator(IVirtualValue other)
        {
            // Same cast rule as AndOperator.
            return this | (IntegerVirtualValue)other;
        }

        /// <summary>
        /// Set union through CalculateOr; unlike &amp;, Parent is the right operand.
        /// </summary>
        public static IntegerVirtualValue operator|(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = CalculateOr(left, right);

            result.Parent = right;
            return result;
        }

        /// <summary>
        /// Merges the two sorted lists as in a merge sort. Disjoint ranges are copied in order, and
        /// an overlapping pair becomes its hull: [0, 3] with [2, 8], [10, 12] gives [0, 8], [10,
        /// 12]. Both cursors advance after a hull, so a range that overlaps several on the other
        /// side can leave overlaps, which the later BalanceRanges merges.
        /// </summary>
        private static IntegerVirtualValue CalculateOr(IntegerVirtualValue left, IntegerVirtualValue right)
        {
            var result = new IntegerVirtualValue(GetCommonType(left.Type, right.Type, false));
            result.Ranges.Clear();

            int i = 0;
            int j = 0;
            while (i < left.Ranges.Count || j < right.Ranges.Count)
            {
                // Once one list is used up, the rest of the other is copied as it is.
                if (i == left.Ranges.Count)
                {
                    result.Ranges.Add(new IntegerRange(right.Ranges[j].Low, right.Ranges[j].High, right.Ranges[j].IsLowPrecise, right.Ranges[j].IsHighPrecise));
                    ++j;
                    continue;
                }
                if (j == right.Ranges.Count)
                {
                    result.Ranges.Add(new IntegerRange(left.Ranges[i].Low, left.Ranges[i].High, left.Ranges[i].IsLowPrecise, left.Ranges[i].IsHighPrecise));
                    ++i;
                    continue;
                }

                var r1 = left.Ranges[i];
                var r2 = right.Ranges[j];

                if (r1.High < r2.Low)
                {
                    result.Ranges.Add(new IntegerRange(r1.Low, r1.High, r1.IsLowPrecise, r1.IsHighPrecise));
                    ++i;
                    continue;
                }
                if (r2.High < r1.Low)
                {
                    result.Ranges.Add(new IntegerRange(r2.Low, r2.High, r2.IsLowPrecise, r2.IsHighPrecise));
                    ++j;
                    continue;
                }

                var low = r1.Low <= r2.Low ? r1.Low : r2.Low;
                var high = r1.High >= r2.High ? r1.High : r2.High;
                var lowPrecise = r1.IsLowPrecise && r2.IsLowPrecise;
                var highPrecise = r1.IsHighPrecise && r2.IsHighPrecise;
                result.Ranges.Add(new IntegerRange(low, high, lowPrecise, highPrecise));
                ++i;
                ++j;
            }

            result.ContractExpression = left.ContractExpression ?? right.ContractExpression;
            result.ContractType = ContainerUtils.GetContractType(left, right);
            result.BalanceRanges();
            result.State = left.State == VirtualState.Set && right.State == VirtualState.Set
                         ? VirtualState.Set
                         : VirtualState.Unknown;

            if (left.Annotations.Any() || right.Annotations.Any())
            {
                result._annotations = new HashSet<IVariableAnnotation>();
                result._annotations.UnionWith(left.Annotations);
                result._annotations.UnionWith(right.Annotations);

                // The union keeps ComparedToZero unless exactly one side carries it and that
                // side's ranges exclude zero, in which case it is removed.
                bool leftContainsComparedToZero = left.ContainsAnnotation(UtilizationEventType.ComparedToZero);
                bool rightContainsComparedToZero = right.ContainsAnnotation(UtilizationEventType.ComparedToZero);
                if (leftContainsComparedToZero && !left.IsInRange(0) && !rightContainsComparedToZero)
                {
                    result.RemoveAnnotations(UtilizationEventType.ComparedToZero);
                }
                else if (rightContainsComparedToZero && !right.IsInRange(0) && !leftContainsComparedToZero)
                {
                    result.RemoveAnnotations(UtilizationEventType.ComparedToZero);
                }
            }

            return result;
        }

        /// <summary>
        /// True when each range of this value lies wholly inside a single range of the other. An
        /// empty value is a subset of anything, and two ranges of the other that together cover a
        /// range do not count.
        /// </summary>
        public bool IsSubsetOf(IntegerVirtualValue other)
        {
            bool result = true;
            var otherRanges = other.GetRanges();
            foreach (var thisRange in Ranges)
            {
                var found = false;
                foreach (var otherRange in otherRanges)
                {
                    if (otherRange.Low <= thisRange.Low && otherRange.High >= thisRange.High)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        public IVirtualValue NotOperator()
        {
            return !this;
        }

        /// <summary>
        /// Complement within the full limits of the operand's own type: with byte limits, [3, 5],
        /// [9, 9] gives [0, 2], [6, 8], [10, 255]. Gap ranges take their precision from the
        /// neighbouring ends; the two outer pieces are built without explicit flags.
        /// </summary>
        public static IntegerVirtualValue operator !(IntegerVirtualValue other)
        {
            var result = new IntegerVirtualValue(GetCommonType(other.Type, other.Type, false));
            // An empty value complements to the whole domain, and ResetToDefault also marks the
            // result Assigned.
            if (other.Ranges.Count == 0)
            {
                result.ResetToDefault();
                return result;
            }
            result.Ranges.Clear();
            var notBalanced = other.Ranges.First();
            if (notBalanced.Low > result._minValue)
            {
                result.Ranges.Add(new IntegerRange(result._minValue, notBalanced.Low - BigInteger.One));
            }
            // Each gap between neighbouring ranges becomes a range, which relies on the operand's
            // list being sorted and merged.
            for (int i = 0; i < other.Ranges.Count - 1; i++)
            {
                var currentRange = other.Ranges[i];
                var nextRange = other.Ranges[i + 1];
                result.Ranges.Add(new IntegerRange(currentRange.High + BigInteger.One,
                                                   nextRange.Low - BigInteger.One,
                                                   currentRange.IsHighPrecise,
                                                   nextRange.IsLowPrecise));
            }
            var notBalanced1 = other.Ranges.Last();
            if (notBalanced1.High < result._maxValue)
            {
                result.Ranges.Add(new IntegerRange(notBalanced1.High + BigInteger.One, result._maxValue));
            }
            result.BalanceRanges();
            result.State = other.State;
            result.ContractExpression = other.ContractExpression;
            result.ContractType = other.ContractType;

            if (other.Annotations.Any())
            {
                result._annotations = new HashSet<IVariableAnnotation>();
                result._annotations.UnionWith(other.Annotations);
            }

            return result;
        }

        /// <summary>
        /// Whether the value is known to be exactly the given one (a single range of it alone).
        /// </summary>
        public bool IsExactValue(BigInteger value)
        {
            var ranges = GetRanges();
            return ranges.Count == 1 && ranges[0].Low == value && ranges[0].High == value;
        }

        public bool IsInRange(BigInteger value)
        {
            // Plain membership across all ranges; an empty value contains nothing.
            foreach (IntegerRange range in Ranges)
            {
                if (range.Low <= value && value <= range.High)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts a value only where its precision is known: an end flagged precise, or an inner
        /// point of a range whose ends are both precise. With [0, 10] precise only at the low end,
        /// 0 counts and 5 does not.
        /// </summary>
        public bool IsInPreciseRange(BigInteger value)
        {
            foreach (IntegerRange range in Ranges)
            {
                if (range.IsLowPrecise && value == range.Low)
                {
                    return true;
                }
                if (range.IsHighPrecise && value == range.High)
                {
                    return true;
                }
                if (range.IsLowPrecise && range.IsHighPrecise && range.Low < value && value < range.High)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Alternates ascending and descending enumeration, so [1, 3] yields 1, 3, 2, 2, 3, 1.
        /// Every value appears twice, and the sequence is twice as long as the number of possible
        /// values.
        /// </summary>
        public IEnumerator<BigInteger> GetMinAndMaxValuesEnumerator()
        {
            IEnumerator<BigInteger> enumerator = GetEnumerator();
            IEnumerator<BigInteger> reverseEnumerator = GetReverseEnumerator();

            while (enumerator.MoveNext() && reverseEnumerator.MoveNext())
            {
                yield return enumerator.Current;
                yield return reverseEnumerator.Current;
            }
        }

        /// <summary>
        /// Lazy: each value of each range is produced one by one as a BigInteger, so a full int or
        /// long domain yields billions of items or more. Ranges is re-read on each step, so editing
        /// the list during enumeration changes what is produced.
        /// </summary>
        public IEnumerator<BigInteger> GetEnumerator()
        {
            for (int i = 0; i < Ranges.Count; i++)
            {
                for (BigInteger j = Ranges[i].Low; j <= Ranges[i].High; ++j)
                {
                    yield return j;
                }
            }
        }

        /// <summary>
        /// Mirror of GetEnumerator, running from the highest value down.
        /// </summary>
        public IEnumerator<BigInteger> GetReverseEnumerator()
        {
            for (int i = Ranges.Count - 1; i >= 0; i--)
            {
                for (BigInteger j = Ranges[i].High; j >= Ranges[i].Low; --j)
                {
                    yield return j;
                }
            }
        }

        /// <summary>
        /// Equality that also compares utilization annotations.
        /// </summary>
        public bool PreciseEquals(IVirtualValue other) => Equals(other, false, true);

        public override bool Equals(object obj) => Equals(obj, false, false);

        /// <summary>
        /// Compares Type, the ranges one by one including precision flags, and, unless valueOnly is
        /// set, the annotations through AnnotationUtils. State, Assigned, contract, domain limits
        /// and Parent are ignored. Asking for both valueOnly and compareUtilization throws
        /// ArgumentException.
        /// </summary>
        public bool Equals(object obj, bool valueOnly = false, bool compareUtilization = false)
        {
            if (valueOnly && compareUtilization)
            {
                throw new ArgumentException("'compareUtilization' argument should not be set to 'true' when 'valueOnly' argument is set to 'true'");
            }

            var other = obj as IntegerVirtualValue;

            if (other == null)
            {
                // A non-integer argument, including null, can only match by reference, which this
                // value never does, so the result is false.
                return (Object)this == obj;
            }

            var sameRanges = Ranges.Count == other.Ranges.Count;
            if (sameRanges)
            {
                for (var i = 0; i < Ranges.Count; i++)
                {
                    if (Ranges[i].Low != other.Ranges[i].Low ||
                        Ranges[i].High != other.Ranges[i].High ||
                        Ranges[i].IsHighPrecise != other.Ranges[i].IsHighPrecise ||
                        Ranges[i].IsLowPrecise != other.Ranges[i].IsLowPrecise)
                    {
                        sameRanges = false;
                    }
                }
            }
            bool ret = Type == other.Type && sameRanges && (valueOnly || AnnotationUtils.AreAnnotationsEqual(_annotations, other._annotations, compareUtilization));
            return ret;
        }

        public override int GetHashCode()
        {
            // XOR of the range hashes, so the order of the ranges does not matter; only the ranges
            // feed it, and Equals compares them too.
            return Ranges.Aggregate(0, (accum, prev) => accum ^ prev.GetHashCode());
        }

        public static bool operator ==(IntegerVirtualValue a, IntegerVirtualValue b)
        {
            // Null-safe: a null left side equals only a null right side; otherwise Equals(object)
            // decides, annotations included.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(a, b);
            }
            return a.Equals(b);
        }

        public static bool operator !=(IntegerVirtualValue a, IntegerVirtualValue b)
        {
            if (ReferenceEquals(a, null))
            {
                return !ReferenceEquals(a, b);
            }
            return !a.Equals(b);
        }

        public override string ToString()
        {
            // Prints each range as [low, high] followed by the Assigned, contract and annotation
            // tags, which repeat after every range; an empty value prints an empty string.
            string result = string.Empty;
            foreach (var range in Ranges)
            {
                result += $"[{range.Low.ToString()}, {range.High.ToString()}]"
                       + $"{(Assigned ? "(Asgnd)" : string.Empty)}"
                       + $"{(ContractExpression != null ? "(Ctr:" + ContractType.ToString() + ")" : string.Empty)}"
                       + $"{(Annotations.Any() ? "(" + String.Join(",", Annotations.Select(item => item.TypeString)) + ")" : string.Empty)}"
                       + $" ";
            }

            return result.TrimEnd();
        }
    }
}
