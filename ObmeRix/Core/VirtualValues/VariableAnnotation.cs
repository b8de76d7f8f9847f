/*
 * Defines the annotation kinds attached to virtual variables: a generic enum-tagged annotation
 * with its taint, bool-relation and annotated-argument forms, a separate XML reader setting
 * annotation, and a field marker attribute. Each kind decides its own equality and Copy, and they
 * differ in which members count. The generic form compares originating node and enum tag, and
 * taint also compares sanitization flags. The bool relation adds the related variable's node and
 * value, and XML reader state compares only the setting.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class VariableAnnotation<T> : IVariableAnnotation, System.IEquatable<VariableAnnotation<T>> where T : System.Enum
    {
        /// <summary>
        /// Computed once in the constructor from the originating node and the tag, and returned by
        /// GetHashCode from then on.
        /// </summary>
        private readonly int _hashCode;

        public VariableAnnotation(T type, SyntaxNode originatingNode, SyntaxNode site, IVirtualValue valueAtSite = null)
        {
            OriginatingNode = originatingNode;
            Site = site;
            Type = type;
            ValueAtSite = valueAtSite;
            _hashCode = OriginatingNode.GetHashCode() ^ EqualityComparer<T>.Default.GetHashCode(Type);
        }

        public T Type { get; }

        public virtual SyntaxNode OriginatingNode { get; set; }
        
        public virtual SyntaxNode Site { get; set; }
        
        public IVirtualValue ValueAtSite { get; }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
                return true;
            if(!(obj is VariableAnnotation<T> other))
                return false;

            return Equals(other);
        }
        string IVariableAnnotation.TypeString => Type.ToString();

        public override int GetHashCode() => _hashCode;
        public override string ToString() => $"{OriginatingNode}:{Type}";

        public virtual IVariableAnnotation Copy() =>
            new VariableAnnotation<T>(Type, OriginatingNode, Site, ValueAtSite);

        /// <summary>
        /// Site and ValueAtSite play no part in equality, so annotations from the same node with
        /// the same tag are equal even at different sites.
        /// </summary>
        public bool Equals(VariableAnnotation<T> other) =>
            OriginatingNode == other.OriginatingNode && EqualityComparer<T>.Default.Equals(Type, other.Type);
    }

    /// <summary>
    /// Taint keeps a single node field: OriginatingNode and Site both read and write it, so setting
    /// one changes the other, and the base constructor's two assignments land in the same field.
    /// </summary>
    public class TaintAnnotation : VariableAnnotation<OriginType>
    {
        private SyntaxNode _originatingNode;

        public SanitizationType SanitizationType { get; private set; }

        public override SyntaxNode OriginatingNode
        {
            get => _originatingNode;
            set => _originatingNode = value;
        }

        public override SyntaxNode Site
        {
            get => _originatingNode;
            set => _originatingNode = value;
        }

        public TaintAnnotation(SyntaxNode originatingNode, SanitizationType sanitizationType = SanitizationType.None)
            : base(OriginType.TaintedObject, originatingNode, originatingNode)
        {
            SanitizationType = sanitizationType;
        }

        public void Sanitize(SanitizationType sanitizationType)
        {
            // Flags only accumulate; nothing here removes a sanitization once it is added.
            SanitizationType |= sanitizationType;
        }

        public bool IsSanitized(SanitizationType sanitizationType)
        {
            // True only when every requested bit is present: with A and B sanitized, A gives true
            // but A combined with C gives false.
            return (SanitizationType & sanitizationType) == sanitizationType;
        }

        public override int GetHashCode()
        {
            // The flags are part of the hash, so Sanitize changes the hash after construction.
            return (int) SanitizationType ^ base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (!(obj is TaintAnnotation arg))
                return false;

            // The tag is not compared, because every TaintAnnotation is created with
            // TaintedObject.
            return SanitizationType == arg.SanitizationType && (OriginatingNode == arg.OriginatingNode);
        }

        public override IVariableAnnotation Copy()
        {
            // The constructor only takes a starting value, so the flags are copied through the
            // private setter in the initializer.
            return new TaintAnnotation(OriginatingNode, SanitizationType.None) {SanitizationType = SanitizationType};
        }
    }

    /// <summary>
    /// Links a bool outcome to a variable, and both the node of that variable and the expected bool
    /// value take part in equality beyond the base node and tag.
    /// </summary>
    public class BoolRelatedToVarAnnotation<RelatedVarType> : VariableAnnotation<OriginType> where RelatedVarType : IVirtualVariable
    {
        public RelatedVarType VariableWithCorrespondingValue { get; }
        public bool ValueForRelation { get; }
        
        public BoolRelatedToVarAnnotation(
            bool value,
            RelatedVarType variableWithCorrespondingValue,
            SyntaxNode relationSite) : 
            base(OriginType.BoolToReferenceRelation, relationSite, relationSite)
        {
            ValueForRelation = value;
            VariableWithCorrespondingValue = variableWithCorrespondingValue;
        }

        /// <summary>
        /// A related variable whose GetNode() is null contributes zero to the hash.
        /// </summary>
        public override int GetHashCode() => 
            base.GetHashCode() ^ (VariableWithCorrespondingValue.GetNode()?.GetHashCode() ?? 0);

        public override bool Equals(object obj)
        {
            if(base.Equals(obj) && obj is BoolRelatedToVarAnnotation<RelatedVarType> other)
            {
                return other.ValueForRelation == ValueForRelation &&
                    other.VariableWithCorrespondingValue.GetNode() == VariableWithCorrespondingValue.GetNode();
            }

            return false;
        }
    }
    
    public class XmlReaderStateAnnotation : IVariableAnnotation, System.IEquatable<XmlReaderStateAnnotation>
    {
        public string TypeString { get; }
        
        public XmlReaderSetting Setting { get; }
        
        public SyntaxNode OriginatingNode { get; }

        public bool IsVulnerableState { get; }

        public bool IsExplicitlySet { get; }

        public XmlReaderStateAnnotation(
            SyntaxNode originatingNode, 
            XmlReaderSetting setting, 
            bool isVulnerableState, 
            bool isExplicitlySet
            )
        {
            OriginatingNode = originatingNode;
            Setting = setting;
            IsVulnerableState = isVulnerableState;
            TypeString = setting.ToString();
            IsExplicitlySet = isExplicitlySet;
        }
        
        public IVariableAnnotation Copy() => 
            new XmlReaderStateAnnotation(OriginatingNode, Setting, IsVulnerableState, IsExplicitlySet);

        public override string ToString() =>
            $"[{Setting}; IsVulnerable:{IsVulnerableState}]";

        /// <summary>
        /// Equality and hash depend on Setting alone, so two annotations for the same setting are
        /// equal even if they come from different nodes or differ in IsVulnerableState or
        /// IsExplicitlySet.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as XmlReaderStateAnnotation);
        }

        public override int GetHashCode() => (int)Setting;

        public bool Equals(XmlReaderStateAnnotation other)
        {
            if (other == null)
            {
                return false;
            }

            // The class defines no == operator, so this is a reference check that short-cuts the
            // setting comparison.
            if (this == other)
            {
                return true;
            }

            return Setting == other.Setting;
        }
    }
    
    /// <summary>
    /// ArgumentIndex is carried through Copy but, like Site, does not affect the inherited equality
    /// or hash.
    /// </summary>
    public class AnnotatedArgumentAnnotation : VariableAnnotation<UtilizationEventType>
    {
        public AnnotatedArgumentAnnotation(SyntaxNode originatingNode, UtilizationEventType type, SyntaxNode site,
            IVirtualValue valueAtSite, int annotatedArgumentIndex) : base(type, originatingNode, site, valueAtSite)
        {
            ArgumentIndex = annotatedArgumentIndex;
        }

        public override IVariableAnnotation Copy()
        {
            return new AnnotatedArgumentAnnotation(OriginatingNode, Type, Site, ValueAtSite, ArgumentIndex);
        }

        public int ArgumentIndex { get; }
    }

    /// <summary>
    /// A marker with no members, allowed once per field.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
    public class TaintAnalysisAnnotationAttribute : System.Attribute
    {
        public TaintAnalysisAnnotationAttribute()
        {
        }
    }
}
