/*
 * Models a reference during analysis as an abstract value: a VirtualState plus a NullState, an
 * optional contract expression and type, a lazily created set of annotations (origins, taint,
 * type, utilization events, XML reader states), a count interval and the member values kept by
 * MemberContainingValue. Paths that meet are combined with & (CalculateAnd) and | (CalculateOr).
 * After each merge, CheckExcludeAnnotation drops DefaultNullValue or AsCast annotations that the
 * operands or the result no longer support. ExcludeConstant narrows a value once a comparison
 * against a constant is known, and ! swaps a definite Null with NotNull. Clone and CopyFrom build
 * separate copies, and equality compares state, nullness, count, members and annotations.
 */
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Numerics;

using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeExtensions;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class ReferenceVirtualValue : MemberContainingValue, IVirtualValue
    {
        /// <summary>
        /// A count whose max bound equals this value is treated as unbounded above. The Count
        /// getter widens such a bound to long.MaxValue, and IsDefault accepts either limit as the
        /// upper end of an untouched count.
        /// </summary>
        private static readonly BigInteger _maxCount32 = new BigInteger(int.MaxValue);
        private static readonly BigInteger _maxCount64 = new BigInteger(long.MaxValue);

        /// <summary>
        /// Stays null until the first append, so every method that adds annotations creates the set
        /// first, and Annotations reports an empty array while it is null.
        /// </summary>
        private HashSet<IVariableAnnotation> _annotations;

        /// <summary>
        /// Hidden from the debugger view; the LastAccessNode property exposes the same field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SyntaxNode _lastAccessNode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SyntaxNode _lastNullCheck;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _reAssigned;

        /// <summary>
        /// Holds the count interval. A fresh value gets a UInt32-typed IntegerVirtualValue.
        /// CalculateAnd and CalculateOr combine the counts of both operands with &amp; and |, and
        /// CopyFrom clones the source count, so copies never share it.
        /// </summary>
        private IntegerVirtualValue _count;

        /// <summary>
        /// Points back to the value this one was made from: Clone and CopyAsDefault set it to the
        /// source, &amp; sets it to the left operand and | sets it to the right operand.
        /// </summary>
        public IVirtualValue Parent { get; set; }

        public VirtualState State { get; private set; }

        public NullState ValueNullState { get; private set; }

        /// <summary>
        /// Used by CanBePotentialNull and by ExcludeConstant to treat a definite null and a
        /// possible null alike.
        /// </summary>
        public bool isNullOrPotentialNull =>
            this.ValueNullState == NullState.PotentialNull || this.ValueNullState == NullState.Null;

        /// <summary>
        /// Only NotNull and Null give a definite answer; PotentialNull, Unknown and any other state
        /// map to null.
        /// </summary>
        public bool? IsNull
        {
            get
            {
                return ValueNullState switch
                {
                    NullState.NotNull => false,
                    NullState.Null => true,
                    _ => null
                };
            }
        }

        public SyntaxNode ContractExpression { get; private set; }

        public ContractType ContractType { get; private set; }

        /// <summary>
        /// The cast lets the null-coalescing fall back to an empty array, so callers never see
        /// null.
        /// </summary>
        public IReadOnlyCollection<IVariableAnnotation> Annotations => (IReadOnlyCollection<IVariableAnnotation>)this._annotations ?? Array.Empty<IVariableAnnotation>();

        public SyntaxNode LastAccessNode
        {
            get => this._lastAccessNode;
            set => this._lastAccessNode = value;
        }

        public SyntaxNode LastNullCheck
        {
            get => this._lastNullCheck;
            set => this._lastNullCheck = value;
        }

        public bool Disposed { get; set; }

        public bool Assigned { get; set; }

        public bool ReAssigned
        {
            get => this._reAssigned;
            set => this._reAssigned = value;
        }

        /// <summary>
        /// The count as it is held, without the clamping and widening the Count getter applies.
        /// </summary>
        public IntegerVirtualValue CountWithoutNormalization => this._count;

        /// <summary>
        /// Reading this property changes the stored count. A negative min bound is raised to 0, and
        /// the first range is rebuilt with the same Low, High and IsHighPrecise but false for the
        /// third flag. For example, a range of -5 to 10 becomes 0 to 10. A max bound equal to
        /// int.MaxValue is then widened to long.MaxValue. CountWithoutNormalization reads the same
        /// field, so it shows these changes after any read of Count.
        /// </summary>
        public IntegerVirtualValue Count
        {
            get
            {
                if (this._count.GetMinBound() < 0)
                {
                    _count.RestrictMinBound(0);
                    var ranges = _count.GetRanges();

                    if (ranges.Count > 0)
                    {
                        ranges[0] = new IntegerRange(ranges[0].Low, ranges[0].High, false, ranges[0].IsHighPrecise);
                    }
                }

                if(this._count.GetMaxBound() == _maxCount32)
                {
                    this._count.ExpandMaxBoundToInt64Max();
                }

                return this._count;
            }
        }

        /// <summary>
        /// Reads _count directly and not through Count, so checking it does not normalize the
        /// count. The count must hold exactly one range whose Low is 0 or less and whose High is
        /// int.MaxValue or long.MaxValue. Any annotation, assignment flag, access or null-check
        /// node, or non-default member keeps the value from counting as default.
        /// </summary>
        public bool IsDefault =>
            this.State == VirtualState.Unknown && this.ValueNullState == NullState.Unknown && !this.Assigned && !this.ReAssigned &&
            this.LastAccessNode is null && this.LastNullCheck is null && (this._annotations is null || this._annotations.Count == 0) &&
            !this.IsNull.HasValue && this.AreAllMembersDefault()
            && this._count.GetRanges().Count == 1 && this._count.GetRanges().First() is var range && range.Low <= 0 &&
                (range.High == _maxCount32 || range.High == _maxCount64);

        /// <summary>
        /// Starts every value with a fresh UInt32 count; the public constructors reach this one
        /// through the chain below.
        /// </summary>
        public ReferenceVirtualValue()
            : this(new IntegerVirtualValue(SpecialType.System_UInt32))
        { }

        /// <summary>
        /// Clone passes null here so that no count is allocated; CopyFrom then installs a clone of
        /// the source count.
        /// </summary>
        private ReferenceVirtualValue(IntegerVirtualValue count)
        {
            _count = count;
        }
        
        /// <summary>
        /// ContractType is only taken from the argument when an expression is given; otherwise it
        /// keeps its initial value. Annotations go into a new set only when there is at least one,
        /// so an empty sequence leaves _annotations null. WeakReferenceTarget annotations are
        /// removed only after the others have been copied, because a NotNull value cannot stand for
        /// a weak reference target.
        /// </summary>
        public ReferenceVirtualValue(VirtualState state, NullState nullState = NullState.Unknown,
            SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit,
            IEnumerable<IVariableAnnotation> annotations = null,
            Dictionary<ValueMemberItem, List<IVirtualValue>> memberValues = null)
            : this()
        {
            this.State = state;
            this.ValueNullState = nullState;
            this.ContractExpression = contractExpression;

            if (contractExpression is not null)
            {
                this.ContractType = contractType;
            }
            if (annotations != null && annotations.Any())
            {
                this._annotations = new HashSet<IVariableAnnotation>();
                this._annotations.UnionWith(annotations);
            }
            if (memberValues is not null)
            {
                CopyMemberValues(memberValues, preserveAssignments: true, preserveMembersParent: true);
            }

            if (this.ValueNullState == NullState.NotNull)
            {
                this.RemoveAnnotations(OriginType.WeakReferenceTarget);
            }
        }
        
        /// <summary>
        /// Always gets NullState.Unknown from the chained call, and that call does not pass
        /// contractType. The argument is applied afterwards unless it is Undefined, and it also
        /// overrides the Explicit default the chained call uses. &amp; and | use this overload for
        /// Empty, Unknown and NullCondition results, which need a given count.
        /// </summary>
        private ReferenceVirtualValue(VirtualState state, IntegerVirtualValue count,
            SyntaxNode contractExpression = null, ContractType contractType = ContractType.Undefined, IEnumerable<IVariableAnnotation> annotations = null,
            Dictionary<ValueMemberItem, List<IVirtualValue>> memberValues = null)
            : this(state, NullState.Unknown, contractExpression: contractExpression, annotations: annotations, memberValues: memberValues)
        {
            this._count = count;

            if (contractType != ContractType.Undefined)
            {
                this.ContractType = contractType;
            }
        }

        /// <summary>
        /// Yields a Set value with a definite nullness: Null when isNull is true, NotNull
        /// otherwise.
        /// </summary>
        public ReferenceVirtualValue(bool isNull, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit,
            IEnumerable<IVariableAnnotation> annotations = null, Dictionary<ValueMemberItem, List<IVirtualValue>> memberValues = null)
            : this(VirtualState.Set, isNull ? NullState.Null : NullState.NotNull, contractExpression, contractType, annotations, memberValues)
        {
        }

        /// <summary>
        /// The chained call starts with a fresh default count, which is then replaced by the given
        /// one.
        /// </summary>
        public ReferenceVirtualValue(bool isNull, SyntaxNode contractExpression, IntegerVirtualValue count, ContractType contractType = ContractType.Explicit,
            IEnumerable<IVariableAnnotation> annotations = null, Dictionary<ValueMemberItem, List<IVirtualValue>> memberValues = null)
            : this(isNull, contractExpression, contractType, annotations, memberValues)
        {
            this._count = count;
        }

        /// <summary>
        /// Only NullState.Unknown maps to VirtualState.Unknown; every other null state,
        /// PotentialNull included, produces a Set value.
        /// </summary>
        public ReferenceVirtualValue(NullState valueNullState, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit,
            IEnumerable<IVariableAnnotation> annotations = null, Dictionary<ValueMemberItem, List<IVirtualValue>> memberValues = null)
            : this(valueNullState == NullState.Unknown ? VirtualState.Unknown : VirtualState.Set, valueNullState, contractExpression, contractType, annotations, memberValues)
        {
        }

        /// <summary>
        /// Same mapping as the overload above, and then the given count replaces the default one.
        /// </summary>
        public ReferenceVirtualValue(NullState valueNullState, SyntaxNode contractExpression, IntegerVirtualValue count, ContractType contractType = ContractType.Explicit,
            IEnumerable<IVariableAnnotation> annotations = null, Dictionary<ValueMemberItem, List<IVirtualValue>> memberValues = null)
            : this(valueNullState, contractExpression, contractType, annotations, memberValues)
        {
            this._count = count;
        }

        /// <summary>
        /// The expression is always replaced. A non-null expression changes the type only when
        /// ContainerUtils.CanOverrideContractType allows the new type over the current one, and a
        /// null expression resets the type to Undefined.
        /// </summary>
        public void SetContract(SyntaxNode contractExpression, ContractType contractType = ContractType.Explicit)
        {
            this.ContractExpression = contractExpression;
            if (contractExpression is not null)
            {
                if (ContainerUtils.CanOverrideContractType(ContractType, contractType))
                {
                    this.ContractType = contractType;
                }
            }
            else
            {
                this.ContractType = ContractType.Undefined;
            }
        }

        /// <summary>
        /// Makes this value a null constant. this is passed as both the left operand and the
        /// target, beside a fresh null constant. Because both sides are then definitely null, a
        /// DefaultNullValue or AsCast annotation on this is removed, and the contract ends up as
        /// the constant's: a null expression and the constant's type.
        /// </summary>
        public void SetConstant()
        {
            this.State = VirtualState.Set;
            this.ValueNullState = NullState.Null;
            var constRefValue =
                new ReferenceVirtualValue(isNull: true, contractExpression: null, contractType: ContractType.Explicit,
                                          annotations: null, memberValues: null);
            CheckExcludeAnnotation(OriginType.DefaultNullValue, this, constRefValue, this);
            CheckExcludeAnnotation(OriginType.AsCast, this, constRefValue, this);
        }

        /// <summary>

        /// Adds annotations made elsewhere (the relations a value takes over from another one).

        /// </summary>

        public void AppendAnnotations(IEnumerable<IVariableAnnotation> annotations)

        {

            // UnionWith keeps set semantics, so an annotation equal to one already held is not
            // added twice.
            _annotations ??= new HashSet<IVariableAnnotation>();

            _annotations.UnionWith(annotations);

        }


        /// <summary>
        /// The originating node is stored in both node slots of the annotation.
        /// </summary>
        public void AppendOrigin(SyntaxNode originatingNode, OriginType originType)
        {
            if (this._annotations == null)
                this._annotations = new HashSet<IVariableAnnotation>();

            this._annotations.Add(new VariableAnnotation<OriginType>(originType, originatingNode, originatingNode));
        }

        /// <summary>
        /// Stores a clone of valueAtSite, a separate object, so later changes to the value at the
        /// site do not alter what this annotation recorded.
        /// </summary>
        internal void AppendOrigin(Microsoft.CodeAnalysis.CSharp.Syntax.BinaryExpressionSyntax node, OriginType originType, ReferenceVirtualValue valueAtSite)
        {
            if (_annotations is null)
                _annotations = new HashSet<IVariableAnnotation>();

            _annotations.Add(new VariableAnnotation<OriginType>(originType, node, node, valueAtSite.Clone()));
        }

        /// <summary>
        /// Records that conditionValue of a bool corresponds to the given variable at relationSite.
        /// </summary>
        internal void AppendDependencyOnBool(bool conditionValue, ReferenceVariable variableWithCorrespondingValue,
            SyntaxNode relationSite)
        {
            if (_annotations == null)
                _annotations = new HashSet<IVariableAnnotation>();

            _annotations.Add(new BoolRelatedToVarAnnotation<ReferenceVariable>(conditionValue, variableWithCorrespondingValue, relationSite));
        }

        /// <summary>
        /// A taint starts with SanitizationType.None unless a level is given; SanitizeTaintInfo
        /// raises it later.
        /// </summary>
        internal void AppendTaintAnnotation(SyntaxNode originatingNode, SanitizationType sanitizationType = SanitizationType.None)
        {
            if (this._annotations == null)
                this._annotations = new HashSet<IVariableAnnotation>();

            this._annotations.Add(new TaintAnnotation(originatingNode, sanitizationType));
        }

        /// <summary>
        /// Finds the TaintedObject annotation and casts it; SanitizeTaintInfo depends on this to
        /// reach the stored taint.
        /// </summary>
        internal TaintAnnotation GetTaintAnnotation() =>
            (TaintAnnotation)this.FindAnnotation(OriginType.TaintedObject);

        /// <summary>
        /// An equal annotation already in the set is removed first, because HashSet.Add would
        /// otherwise keep the old entry. The new one is added only when it is vulnerable, so a
        /// state that is not vulnerable just drops any earlier record of the same reader state.
        /// </summary>
        internal void AppendXmlReaderStateAnnotation(XmlReaderStateAnnotation annotation)
        {
            if (this._annotations == null)
                this._annotations = new HashSet<IVariableAnnotation>();

            if (_annotations.Contains(annotation))
            {
                _annotations.Remove(annotation);
            }

            if (annotation.IsVulnerableState)
            {
                this._annotations.Add(annotation);
            }
        }

        /// <summary>
        /// Yields nothing when no annotation set exists yet.
        /// </summary>
        internal IEnumerable<XmlReaderStateAnnotation> GetXmlReaderStateAnnotations() =>
            this._annotations?.OfType<XmlReaderStateAnnotation>() ?? Enumerable.Empty<XmlReaderStateAnnotation>();

        /// <summary>
        /// Sanitize changes the stored annotation in place. A partly sanitized taint stays in the
        /// set, and only a Full sanitization removes it.
        /// </summary>
        internal void SanitizeTaintInfo(SanitizationType sanitizationType)
        {
            var taintAnnotation = GetTaintAnnotation();
            if (taintAnnotation is not null)
            {
                taintAnnotation.Sanitize(sanitizationType);
                if (taintAnnotation.SanitizationType == SanitizationType.Full)
                {
                    this._annotations.Remove(taintAnnotation);
                }
            }
        }

        /// <summary>
        /// The tuple selects the Or branch of AppendType.
        /// </summary>
        public void AppendTypeOr(SemanticModelAdapter model, SyntaxNode typeNode, ObjectTypeInfo infoType)
        {
            AppendType(model, typeNode, infoType, (true, false));
        }

        /// <summary>
        /// The tuple selects the And branch of AppendType.
        /// </summary>
        public void AppendTypeAnd(SemanticModelAdapter model, SyntaxNode typeNode, ObjectTypeInfo infoType)
        {
            AppendType(model, typeNode, infoType, (false, true));
        }

        /// <summary>
        /// Each value keeps at most one TypeAnnotation. The first one found is reused, and one is
        /// created and added when none exists. Every type fact is then combined into it with Or or
        /// And logic.
        /// </summary>
        private void AppendType(SemanticModelAdapter model, SyntaxNode typeNode, ObjectTypeInfo infoType, (bool Or, bool And) logic)
        {
            TypeAnnotation typeAnnotation = _annotations
                ?.FirstOrDefault(x => x is TypeAnnotation) as TypeAnnotation;

            if (typeAnnotation == null)
            {
                typeAnnotation = new TypeAnnotation();
                if(_annotations is null)
                {
                    _annotations = new HashSet<IVariableAnnotation>();
                }
                _annotations.Add(typeAnnotation);
            }
            if (logic.Or)
            {
                typeAnnotation.AppendTypeOr(model, typeNode, infoType);
            }
            if (logic.And)
            {
                typeAnnotation.AppendTypeAnd(model, typeNode, infoType);
            }
        }

        /// <summary>
        /// A null symbol, a missing TypeAnnotation, or an answer of NotType, Unknown or Empty is
        /// returned as is. Any other answer is settled by TypeAnnotation.CheckInParents.
        /// </summary>
        public ObjectTypeInfo GetTypeInfo(ITypeSymbol typeSymbol)
        {
            if (typeSymbol == null)
                return ObjectTypeInfo.Unknown;

            TypeAnnotation typeAnnotation = _annotations
                ?.FirstOrDefault(x => x is TypeAnnotation) as TypeAnnotation;

            if (typeAnnotation == null)
                return ObjectTypeInfo.Unknown;

            ObjectTypeInfo info = typeAnnotation.GetInfoAboutType(typeSymbol);
            if (info == ObjectTypeInfo.NotType ||
                info == ObjectTypeInfo.Unknown ||
                info == ObjectTypeInfo.Empty)
            {
                return info;
            }

            return typeAnnotation.CheckInParents(typeSymbol);
        }

        /// <summary>
        /// Does nothing until an annotation set exists.
        /// </summary>
        public void RemoveAnnotations<T>(T type) where T : Enum
        {
            var annotations = _annotations;
            if (annotations == null)
                return;

            AnnotationUtils.RemoveAnnotations(annotations, type);
        }

        /// <summary>
        /// Builds a null constant with the given contract and excludes it, so the value learns that
        /// it is not null.
        /// </summary>
        public void ExcludeConstant(SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            var constRefValue =
                new ReferenceVirtualValue(isNull: true, contractExpression, contractType,
                                          annotations: null, memberValues: null);

            ExcludeConstant(constRefValue, contractExpression, contractType);
        }

        /// <summary>
        /// Stores site and valueAtSite as given, without cloning, unlike the BinaryExpressionSyntax
        /// overload of AppendOrigin.
        /// </summary>
        public void AppendUtilizationEvent(SyntaxNode originatingNode, UtilizationEventType eventType, SyntaxNode site, IVirtualValue valueAtSite)
        {
            if(this._annotations == null)
            {
                this._annotations = new();
            }

            this._annotations.Add(new VariableAnnotation<UtilizationEventType>(eventType, originatingNode, site, valueAtSite));
        }

        /// <summary>
        /// The new entry is built by AnnotationUtils from the old annotation and the new
        /// originating node.
        /// </summary>
        void IVirtualValue.AppendUtilizationEvent(SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation)
        {
            if(this._annotations == null)
            {
                this._annotations = new();
            }

            AnnotationUtils.AppendUtilizationEvent(this._annotations, newOriginatingNode, oldAnnotation);
        }

        /// <summary>
        /// Adds the given annotation object itself rather than a copy.
        /// </summary>
        public void AppendUtilizationEvent(VariableAnnotation<UtilizationEventType> annotation)
        {
            if (this._annotations == null)
            {
                this._annotations = new();
            }

            this._annotations.Add(annotation);
        }

        /// <summary>
        /// Creates the set as soon as other has any annotation, even if none of them is a
        /// utilization event. Only UtilizationEventType annotations are taken over, and they are
        /// the same objects rather than copies.
        /// </summary>
        public void MergeUtilizationAnnotations(IVirtualValue other)
        {
            if(other.Annotations.Any())
            {
                if (_annotations == null)
                {
                    _annotations = new();
                }

                foreach (var annotation in other.Annotations.OfType<VariableAnnotation<UtilizationEventType>>())
                {
                    this._annotations.Add(annotation);
                }
            }
        }

        /// <summary>
        /// Works on a clone, so the operand stays unchanged and the result's Parent is the operand.
        /// Only a Set or NullCondition value with definite nullness changes: NotNull becomes Null
        /// and Null becomes NotNull. PotentialNull, Unknown and the Empty and Unknown states pass
        /// through as they are.
        /// </summary>
        public static ReferenceVirtualValue operator !(ReferenceVirtualValue other)
        {
            var inverted = other.Clone();
            switch (other.State)
            {
                case VirtualState.Set:
                case VirtualState.NullCondition:
                    switch (other.ValueNullState)
                    {
                        case NullState.PotentialNull:
                        case NullState.Unknown:
                            break;
                        case NullState.NotNull:
                            inverted.ValueNullState = NullState.Null;
                            break;
                        case NullState.Null:
                            inverted.ValueNullState = NullState.NotNull;
                            break;
                        default:
                            break;
                    }
                    break;
                case VirtualState.Empty:
                case VirtualState.Unknown:
                    break;
                default:
                    break;
            }

            return inverted;
        }

        /// <summary>
        /// Lets callers that only know IVirtualValue apply the ! operator.
        /// </summary>
        public IVirtualValue NotOperator() => !this;

        /// <summary>
        /// Any constant that is not a ReferenceVirtualValue raises ArgumentException, and the
        /// contract is reset to none and Explicit.
        /// </summary>
        void IVirtualValue.ExcludeConstant(IVirtualValue constant)
        {
            if (constant is not ReferenceVirtualValue refValue)
            {
                throw new ArgumentException("Constant should be of 'ReferenceVirtualValue' type.");
            }
            ExcludeConstant(refValue, contractExpression: null, ContractType.Explicit);
        }

        /// <summary>
        /// Narrows this value by excluding a constant, and only a Set or NullCondition constant has
        /// an effect. Example: an Unknown value excluding a Set Null constant becomes Set NotNull
        /// and takes the given contract. A Set Null value excluding Null becomes Empty, meaning no
        /// value remains possible. A PotentialNull value excluding Null becomes NotNull. A
        /// NullCondition constant only turns a Set or NullCondition value into Unknown. Empty
        /// values never change, and states outside the four handled here raise
        /// NotSupportedException.
        /// </summary>
        public void ExcludeConstant(ReferenceVirtualValue other, SyntaxNode contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            if (other.State == VirtualState.Set)
            {
                // A Set constant must have definite nullness; a PotentialNull constant trips this
                // check in debug builds.
                Debug.Assert(other.IsNull != null);

                switch (State)
                {
                    case VirtualState.Unknown:
                        if (other.IsNull.Equals(true))
                        {
                            ValueNullState = NullState.NotNull;
                            State = VirtualState.Set;

                            // The merge is always computed but only applied when the constant has
                            // annotations. It then replaces this value's annotations entirely, and
                            // type annotations are left out.
                            var mergedAnnotations = AnnotationUtils.MergeAnnotationsAndExcludeTypeAnnotation(other, this);
                            if (other.Annotations.Any())
                            {
                                if (_annotations is null)
                                    _annotations = new HashSet<IVariableAnnotation>();

                                _annotations.Clear();
                                _annotations.UnionWith(mergedAnnotations);
                            }

                            // By now the value is NotNull, so a DefaultNullValue annotation is
                            // removed if present. The contract written next overrides whatever
                            // this call copied.
                            CheckExcludeAnnotation(OriginType.DefaultNullValue, this, other, this);

                            ContractExpression = contractExpression;
                            ContractType = contractType;
                        }
                        break;

                    case VirtualState.Set:
                        if (IsNull.Equals(true) && other.IsNull.Equals(true))
                        {
                            State = VirtualState.Empty;
                            ValueNullState = NullState.Unknown;
                            CheckExcludeAnnotation(OriginType.DefaultNullValue, this, other, this);
                        }
                        else if (isNullOrPotentialNull && other.IsNull.Equals(true))
                        {
                            ValueNullState = NullState.NotNull;
                            CheckExcludeAnnotation(OriginType.DefaultNullValue, this, other, this);
                        }

                        // The contract is overwritten in every Set case, including when the
                        // constant is NotNull and nothing else changes.
                        ContractExpression = contractExpression;
                        ContractType = contractType;

                        break;

                    case VirtualState.NullCondition:
                        if (other.IsNull.Equals(true))
                        {
                            ValueNullState = NullState.NotNull;
                            State = VirtualState.Set;
                            
                            // Unlike the Unknown case, the constant's annotations replace this
                            // value's as they are, with no merge and type annotations kept.
                            if (other.Annotations.Any())
                            {
                                if (_annotations is null)
                                    _annotations = new HashSet<IVariableAnnotation>();

                                _annotations.Clear();
                                _annotations.UnionWith(other.Annotations);
                            }

                            CheckExcludeAnnotation(OriginType.DefaultNullValue, this, other, this);

                            ContractExpression = contractExpression;
                            ContractType = contractType;
                        }
                        else
                        {
                            // Excluding a NotNull constant from a null condition leaves nothing
                            // definite, so the value becomes Unknown.
                            State = VirtualState.Unknown;
                        }

                        break;
                    case VirtualState.Empty:
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            else if (other.State == VirtualState.NullCondition)
            {
                switch (State)
                {
                    case VirtualState.Unknown:
                        break;

                    case VirtualState.Set:
                    case VirtualState.NullCondition:
                        // A value compared against a null condition loses what it knew.
                        State = VirtualState.Unknown;
                        break;

                    case VirtualState.Empty:
                        break;
                    default:
                        throw new NotSupportedException();

                }
            }
        }

        /// <summary>
        /// Resets everything that can be reset: assignment flags, count, last null check and
        /// annotations.
        /// </summary>
        public void ResetToDefault() =>
            ResetToDefault(preserveAssignments: false, preserveCount: false, preserveLastNullCheck: false, preserveAnnotations: false);

        /// <summary>
        /// Resets everything except what preserveAssignments keeps; count, last null check and
        /// annotations are reset.
        /// </summary>
        public void ResetToDefault(bool preserveAssignments) =>
            ResetToDefault(preserveAssignments, preserveCount: false, preserveLastNullCheck: false, preserveAnnotations: false);

        /// <summary>
        /// Unless preserveAssignments is set, both assignment flags become true rather than false,
        /// so IsDefault is false after such a reset. LastAccessNode and member values are not
        /// touched here. With preserveAnnotations, BoolToReferenceRelation annotations are still
        /// removed. The early return is harmless because that removal is the last step.
        /// </summary>
        public void ResetToDefault(bool preserveAssignments, bool preserveCount, bool preserveLastNullCheck, bool preserveAnnotations)
        {
            this.State = VirtualState.Unknown;
            this.ValueNullState = NullState.Unknown;
            if (!preserveAssignments)
            {
                this.Assigned = this.ReAssigned = true;
            }

            if (!preserveLastNullCheck)
            {
                this.LastNullCheck = null;
            }

            this.Disposed = false;
            this.ContractExpression = null;
            this.ContractType = ContractType.Undefined;

            if (!preserveCount)
            {
                this._count = new IntegerVirtualValue(SpecialType.System_UInt32);
            }

            if (!preserveAnnotations)
            {
                _annotations?.Clear();
            }
            else
            {
                var annotations = _annotations;
                if (annotations == null)
                    return;

                AnnotationUtils.RemoveAnnotations(annotations, OriginType.BoolToReferenceRelation);
            }
        }

        /// <summary>
        /// Marks the value Empty and clears the count in place. LastAccessNode, LastNullCheck, the
        /// flags and member values remain as they were.
        /// </summary>
        public void Clear()
        {
            this.State = VirtualState.Empty;
            this.ValueNullState = NullState.Unknown;
            this.ContractExpression = null;
            this.ContractType = ContractType.Undefined;
            this._count.Clear();
            _annotations?.Clear();
        }

        /// <summary>
        /// Copies nothing but the link: the result is a fresh default value whose Parent is this
        /// one.
        /// </summary>
        public ReferenceVirtualValue CopyAsDefault()
        {
            return new ReferenceVirtualValue()
            {
                Parent = this,
            };
        }

        IVirtualValue IVirtualValue.Clone() => Clone();

        IVirtualValue IVirtualValue.Clone(bool preserveAssignments) => Clone(preserveAssignments);

        /// <summary>
        /// The null count avoids an allocation that CopyFrom would replace anyway. Parent is set
        /// after CopyFrom because CopyFrom copies the source's own Parent. Members are copied with
        /// preserveMembersParent false.
        /// </summary>
        public ReferenceVirtualValue Clone(bool preserveAssignments = false)
        {
            var clone = new ReferenceVirtualValue((IntegerVirtualValue)null);
            clone.CopyFrom(this, preserveAssignments, preserveAnnotations: true, preserveMembersParent: false);
            clone.Parent = this;
            return clone;
        }

        /// <summary>
        /// Copies with annotations and member parents kept, while this value's assignment flags
        /// stay as they are.
        /// </summary>
        public void CopyFrom(IVirtualValue other)
        {
            CopyFrom(other, preserveAssignments: false, preserveAnnotations: true, preserveMembersParent: true);
        }

        public void CopyFrom(IVirtualValue other, bool preserveAssignments = false, bool preserveAnnotations = true)
        {
            CopyFrom(other, preserveAssignments, preserveAnnotations, preserveMembersParent: true);
        }

        /// <summary>
        /// Parent is taken from the source, and the count is cloned, not shared. Assignment flags
        /// are copied only with preserveAssignments; otherwise this value keeps its own. With
        /// preserveAnnotations, the existing set is cleared and refilled with Copy() of each source
        /// annotation. Without it, this value's annotations are left as they were.
        /// </summary>
        protected void CopyFrom(IVirtualValue other, bool preserveAssignments = false, bool preserveAnnotations = true, bool preserveMembersParent = true)
        {
            if (other is not ReferenceVirtualValue refValue)
                throw new ArgumentException("The value should be of 'ReferenceVirtualValue' type.");

            this.State = refValue.State;
            this.Parent = other.Parent;
            this.ValueNullState = refValue.ValueNullState;
            this.LastAccessNode = refValue.LastAccessNode;
            this.LastNullCheck = refValue.LastNullCheck;
            this.Disposed = refValue.Disposed;
            this._count = refValue._count.Clone();
            this.ContractExpression = refValue.ContractExpression;
            this.ContractType = refValue.ContractType;

            if (preserveAssignments)
            {
                this.Assigned = refValue.Assigned;
                this.ReAssigned = refValue.ReAssigned;
            }

            if (preserveAnnotations)
            {
                _annotations?.Clear();
                if (refValue.Annotations.Any())
                {
                    if (_annotations is null)
                        _annotations = new HashSet<IVariableAnnotation>(refValue._annotations.Count);

                    foreach (var annotation in other.Annotations)
                    {
                        var annotationCopy = annotation.Copy();
                        this._annotations.Add(annotationCopy);
                    }
                }
            }
         
            CopyMemberValues(refValue, preserveAssignments, preserveMembersParent);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other kind of value.
        /// </summary>
        IVirtualValue IVirtualValue.AndOperator(IVirtualValue other) => this & (ReferenceVirtualValue)other;
         
        /// <summary>
        /// The result's Parent is the left operand. The annotation checks run after the merge so
        /// that they see the merged annotations.
        /// </summary>
        public static ReferenceVirtualValue operator &(ReferenceVirtualValue left, ReferenceVirtualValue right)
        {
            var result = CalculateAnd(left, right);
            CheckExcludeAnnotation(OriginType.AsCast, left, right, result);
            CheckExcludeAnnotation(OriginType.DefaultNullValue, left, right, result);
            result.Parent = left;
            return result;
        }

        /// <summary>
        /// Intersects two possible values. The count and member values are merged first and shared
        /// by every branch. Empty on either side gives Empty. Unknown with Unknown keeps only the
        /// left side's TypeAnnotations. Set or NullCondition against Unknown returns the known
        /// side. Set with Set keeps an equal definite nullness, keeps PotentialNull when both are
        /// PotentialNull, and takes the one definite side when exactly one is definite. For
        /// example, NotNull &amp; PotentialNull gives NotNull. Any other Set pair, such as Null
        /// &amp; NotNull, contradicts and gives Empty with no annotations.
        /// </summary>
        private static ReferenceVirtualValue CalculateAnd(ReferenceVirtualValue left, ReferenceVirtualValue right)
        {
            var count = left._count & right._count;
            var memberValues = MemberContainingValue.MergeMemberValues(left, right, static (leftMembVal, rightMembVal) => leftMembVal.AndOperator(rightMembVal));

            if (left.State == VirtualState.Empty || right.State == VirtualState.Empty)
            {
                var leftOrRight = left.State == VirtualState.Empty ? left : right;
                return new ReferenceVirtualValue(VirtualState.Empty, count, leftOrRight.ContractExpression, leftOrRight.ContractType,
                    AnnotationUtils.MergeAnnotationsAnd(left, right), memberValues);
            }

            if (left.State == VirtualState.Unknown && right.State == VirtualState.Unknown)
            {
                return new ReferenceVirtualValue(VirtualState.Unknown, count, annotations: left.Annotations.OfType<TypeAnnotation>(), memberValues: memberValues);
            }

            if (left.State == VirtualState.Set && right.State == VirtualState.Unknown)
            {
                return new ReferenceVirtualValue(left.ValueNullState, left.ContractExpression, count, left.ContractType, annotations: left.Annotations, memberValues);
            }

            if (left.State == VirtualState.NullCondition && right.State == VirtualState.Unknown)
            {
                return new ReferenceVirtualValue(VirtualState.NullCondition, count, annotations: left.Annotations, memberValues: memberValues);
            }

            if (left.State  == VirtualState.Unknown && right.State == VirtualState.Set)
            {
                return new ReferenceVirtualValue(right.ValueNullState, right.ContractExpression, count, right.ContractType, annotations: right.Annotations, memberValues);
            }

            if (left.State == VirtualState.Unknown && right.State == VirtualState.NullCondition)
            {
                return new ReferenceVirtualValue(VirtualState.NullCondition, count, annotations: right.Annotations, memberValues: memberValues);
            }

            if (left.State == VirtualState.Set && right.State == VirtualState.Set)
            {
                if (left.IsNull != null && left.IsNull == right.IsNull)
                {
                    return new ReferenceVirtualValue(left.IsNull.Value, left.ContractExpression ?? right.ContractExpression, count, ContainerUtils.GetContractType(left, right), AnnotationUtils.MergeAnnotationsAnd(left, right), memberValues);
                }

                if (left.ValueNullState == NullState.PotentialNull && right.ValueNullState == NullState.PotentialNull)
                {
                    return new ReferenceVirtualValue(NullState.PotentialNull, left.ContractExpression ?? right.ContractExpression, count, ContainerUtils.GetContractType(left, right), AnnotationUtils.MergeAnnotationsAnd(left, right), memberValues);
                }

                if ((left.IsNull != null) != (right.IsNull != null))
                {
                    return new ReferenceVirtualValue(left.IsNull ?? right.IsNull!.Value, left.ContractExpression ?? right.ContractExpression, count, ContainerUtils.GetContractType(left, right), AnnotationUtils.MergeAnnotationsAnd(left, right), memberValues);
                }
                else
                {
                    return new ReferenceVirtualValue(VirtualState.Empty, count, left.ContractExpression ?? right.ContractExpression, ContainerUtils.GetContractType(left, right), null, memberValues);
                }

            }
            else if (left.State == VirtualState.NullCondition && right.State == VirtualState.NullCondition)
            {
                return new ReferenceVirtualValue(VirtualState.NullCondition, count, annotations: AnnotationUtils.MergeAnnotationsAnd(left, right), memberValues: memberValues);
            }
            else if (left.State == VirtualState.Set && right.State == VirtualState.NullCondition)
            {
                return new ReferenceVirtualValue( left.ValueNullState, left.ContractExpression, count, left.ContractType, AnnotationUtils.MergeAnnotationsAnd(left, right), memberValues);
            }
            else if (left.State == VirtualState.NullCondition && right.State == VirtualState.Set)
            {
                return new ReferenceVirtualValue(right.ValueNullState, right.ContractExpression, count, right.ContractType, AnnotationUtils.MergeAnnotationsAnd(left, right), memberValues);
            }
            else
            {
                // Reached only for a state outside Empty, Unknown, Set and NullCondition, since
                // every pair of those four is handled above.
                throw new System.NotSupportedException();
            }
        }

        IVirtualValue IVirtualValue.OrOperator(IVirtualValue other) => this | (ReferenceVirtualValue)other;

        /// <summary>
        /// A contract of type Expression or OwnerNotNull keeps a null or possibly null value from
        /// widening into PotentialNull.
        /// </summary>
        private static bool CanBePotentialNull(ReferenceVirtualValue value) =>
            value.isNullOrPotentialNull && 
            value.ContractType != ContractType.Expression &&
            value.ContractType != ContractType.OwnerNotNull;

        private static bool CanBePotentialNull(ReferenceVirtualValue left, ReferenceVirtualValue right) =>
            CanBePotentialNull(left) || CanBePotentialNull(right);

        /// <summary>
        /// Unlike &amp;, the result's Parent is the right operand.
        /// </summary>
        public static ReferenceVirtualValue operator |(ReferenceVirtualValue left, ReferenceVirtualValue right)
        {
            var result = CalculateOr(left, right);
            CheckExcludeAnnotation(OriginType.DefaultNullValue, left, right, result);
            CheckExcludeAnnotation(OriginType.AsCast, left, right, result);
            result.Parent = right;

            return result;
        }

        /// <summary>
        /// A side qualifies when its state is not Unknown and it is either definitely null, or
        /// could be null without carrying the annotation. The result loses the annotation when a
        /// side qualifies or when the result is definitely not null. The contract then comes from
        /// the qualifying side, and the right side wins when both qualify. For example, if a
        /// PotentialNull left without DefaultNullValue is merged with a right that carries it, and
        /// the result holds it, it is removed and the result takes the left contract.
        /// </summary>
        private static void CheckExcludeAnnotation<T>(T annotationType, ReferenceVirtualValue left, ReferenceVirtualValue right, ReferenceVirtualValue value) where T : Enum
        {
            bool leftContainsAnnotation =
                (left.State != VirtualState.Unknown && (
                                left.IsNull == true ||
                                                        (CanBePotentialNull(left) && !left.ContainsAnnotation(annotationType))));

            bool rightContainsAnnotation =
                (right.State != VirtualState.Unknown && (
                                right.IsNull == true || 
                                                        (CanBePotentialNull(right) && !right.ContainsAnnotation(annotationType))));

            if (value.ContainsAnnotation(annotationType) &&
                (leftContainsAnnotation || rightContainsAnnotation || value.IsNull == false))
            {
                value.RemoveAnnotations(annotationType);
                if (leftContainsAnnotation)
                {
                    value.ContractExpression = left.ContractExpression;
                    value.ContractType = left.ContractType;
                }
                if (rightContainsAnnotation)
                {
                    value.ContractExpression = right.ContractExpression;
                    value.ContractType = right.ContractType;
                }
            }
        }

        /// <summary>
        /// Unites two possible values. If either side is Unknown, the result is PotentialNull when
        /// a Set side can be potentially null. That branch uses a constructor without a count, so
        /// it gets a fresh default count instead of the merged one. Otherwise it is Unknown. Any
        /// NullCondition gives NullCondition, and Empty with Empty keeps only the count. A Set side
        /// with Empty keeps the Set side under an Explicit contract. Set with Set keeps an equal
        /// definite nullness. Otherwise it gives PotentialNull when either side can be potentially
        /// null, so Null | NotNull becomes PotentialNull unless both contracts block it. In that
        /// case the result is Unknown with no annotations.
        /// </summary>
        private static ReferenceVirtualValue CalculateOr(ReferenceVirtualValue left, ReferenceVirtualValue right)
        {
            var count = left._count | right._count;
            (var contract, var contractExpression) = ContainerUtils.GetContractTypeAndExpressionOR(left, right);
            var memberValues = MemberContainingValue.MergeMemberValues(left, right, static (leftMembVal, rightMembVal) => leftMembVal.OrOperator(rightMembVal));

            if (left.State == VirtualState.Unknown || right.State == VirtualState.Unknown)
            {
                if (left.State == VirtualState.Set && CanBePotentialNull(left) ||
                    right.State == VirtualState.Set && CanBePotentialNull(right))
                {
                    return new ReferenceVirtualValue(NullState.PotentialNull,
                        contractExpression, contract, AnnotationUtils.MergeAnnotationsOr(left, right),
                        memberValues: memberValues);
                }

                return new ReferenceVirtualValue(VirtualState.Unknown, count,
                    annotations: AnnotationUtils.MergeAnnotationsOr(left, right),
                    memberValues: memberValues);
            }

            if (left.State == VirtualState.NullCondition || right.State == VirtualState.NullCondition)
            {
                return new ReferenceVirtualValue(VirtualState.NullCondition, count,
                    annotations: AnnotationUtils.MergeAnnotationsOr(left, right),
                    memberValues: memberValues);
            }

            if (left.State == VirtualState.Empty && right.State == VirtualState.Empty)
            {
                return new ReferenceVirtualValue(VirtualState.Empty, count);
            }

            if (left.State == VirtualState.Set && right.State == VirtualState.Empty)
            {
                return new ReferenceVirtualValue(left.ValueNullState, left.ContractExpression, count, ContractType.Explicit,
                    annotations: left.Annotations, memberValues: memberValues);
            }

            if (left.State == VirtualState.Empty && right.State == VirtualState.Set)
            {
                return new ReferenceVirtualValue(right.ValueNullState, right.ContractExpression, count, ContractType.Explicit,
                    annotations: right.Annotations, memberValues: memberValues);
            }

            if (left.State == VirtualState.Set && right.State == VirtualState.Set)
            {
                if (left.IsNull is not null && left.IsNull == right.IsNull)
                {
                    return new ReferenceVirtualValue(left.IsNull.Value,
                        left.ContractExpression ?? right.ContractExpression, count, ContainerUtils.GetContractType(left, right),
                        AnnotationUtils.MergeAnnotationsOr(left, right),
                        memberValues: memberValues);
                }

                if(CanBePotentialNull(left, right))
                {
                    return new ReferenceVirtualValue(NullState.PotentialNull, contractExpression, count, contract, AnnotationUtils.MergeAnnotationsOr(left, right), memberValues: memberValues);
                }

                return new ReferenceVirtualValue(VirtualState.Unknown, count, memberValues: memberValues);
            }

            // Reached only for a state outside the four handled above.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stricter than Equals: utilization annotations are compared too, and LastAccessNode and
        /// LastNullCheck must match under ==.
        /// </summary>
        public bool PreciseEquals(IVirtualValue other)
        {
            if (EqualsInternal(other, compareUtilization: true)
                && other is ReferenceVirtualValue otherReference
                && otherReference.LastAccessNode == this.LastAccessNode
                && otherReference.LastNullCheck == this.LastNullCheck)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return EqualsInternal(obj, compareUtilization: false);
        }

        /// <summary>
        /// Nullness is compared through IsNull, so PotentialNull and Unknown compare equal. Reading
        /// Count normalizes both counts as a side effect. Contract, Parent, Disposed, assignment
        /// flags and the tracked nodes do not take part.
        /// </summary>
        private bool EqualsInternal(object obj, bool compareUtilization)
        {
            if (obj is not ReferenceVirtualValue other)
            {
                return ReferenceEquals(this, obj);
            }

            return State == other.State
                && IsNull == other.IsNull
                && Count.Equals(other.Count, valueOnly: false, compareUtilization: false)
                && MembersEquals(other)
                && AnnotationUtils.AreAnnotationsEqual(_annotations, other._annotations, compareUtilization);
        }

        /// <summary>
        /// Only ValueNullState feeds the hash, so values that differ in other fields share a hash
        /// code.
        /// </summary>
        public override int GetHashCode()
        {
            return ValueNullState.GetHashCode();
        }

        /// <summary>
        /// A null left operand is handled here. A null right operand reaches Equals, where it is
        /// not a ReferenceVirtualValue, and so compares unequal to any value.
        /// </summary>
        public static bool operator ==(ReferenceVirtualValue a, ReferenceVirtualValue b)
        {
            if (a is null)
            {
                return ReferenceEquals(a, b);
            }

            return a.Equals(b);
        }

        public static bool operator !=(ReferenceVirtualValue a, ReferenceVirtualValue b)
        {
            if (a is null)
            {
                return !ReferenceEquals(a, b);
            }

            return !a.Equals(b);
        }

        /// <summary>
        /// For Set, the null state's name is shown. Tracked nodes, flags, the contract type and
        /// annotation type strings follow in short tags only when present. A state outside the four
        /// known ones returns a fixed marker instead.
        /// </summary>
        public override string ToString()
        {
            var stateString = string.Empty;
            switch (State)
            {
                case VirtualState.Empty:
                    stateString = "Empty";
                    break;

                case VirtualState.Set:
                    stateString = ValueNullState.ToString();
                    break;

                case VirtualState.NullCondition:
                    stateString = "Null condition";
                    break;

                case VirtualState.Unknown:
                    stateString = "Unknown";
                    break;
                default:
                    return "Incorrect State;";
            }

            return $"[{stateString};" +
                $"{(LastAccessNode is not null ? "LstAcss:" + LastAccessNode.GetNormalizedText() + ";" : "")}" +
                $"{(LastNullCheck is not null ? "LstNllChk:" + LastNullCheck.GetNormalizedText() + ";" : "")}" +
                $"{(Disposed ? "disposed;" : "")}" +
                $"{(Assigned ? "Asgnd;" : "")}" +
                $"{(ReAssigned ? "RAsgnd;" : "")}" +
                $"{(ContractExpression is not null ? $"(Ctr:{ContractType.ToString()});" : "")}" +
                $"{(Annotations.Any() ? $"({string.Join(",", Annotations.Select(item => item.TypeString))})" : string.Empty)}]";
        }
    }
}
