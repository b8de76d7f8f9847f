/*
 * Describes one property-matching rule for the analyzer: a set of PropertyFlags plus optional
 * namespace, class, property-name and property-type filters. EqualsOwnerProperty tests a
 * property's declaring type and EqualsAnnotationProperty tests its type and name; a caller can
 * combine the two. Once a property matches, the boolean accessors report which flags the rule
 * carries. InfoFullnessComparer ranks rules by how many name filters they fill in, so more
 * specific rules can be told apart from broader ones. All state is set in the constructor and
 * never changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

// ReSharper disable once CheckNamespace
namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
  [DebuggerDisplay("{NamespaceName}.{ClassName}")]
  public class CSharpPropertyAnnotation
  {
    /// <summary>
    /// Optional filter on the property's own type; when it is null, EqualsAnnotationProperty skips
    /// the type check entirely.
    /// </summary>
    private CSharpPropertyTypeAnnotation TypeProperty { get; }
    /// <summary>
    /// Bit set behind every flag accessor below, read only through AreEqualFlags.
    /// </summary>
    private PropertyFlags Annotation { get; }

    /// <summary>
    /// A null namespace or class name puts no constraint on the declaring type in
    /// EqualsOwnerProperty, and a blank PropertyName matches any property name.
    /// </summary>
    private string NamespaceName { get; }
    private string ClassName { get; }
    private string PropertyName { get; }

    /// <summary>
    /// Each accessor is true only when its flag bit is set in Annotation, and several can be true
    /// at once.
    /// </summary>
    public bool AllowReassignment => AreEqualFlags(PropertyFlags.AllowReassignment);
    
    public bool IsNotTrivial => AreEqualFlags(PropertyFlags.IsNotTrivial);

    public bool IsGetterNonImmutableState => AreEqualFlags(PropertyFlags.IsGetterNonImmutableState);

    public bool IsCrossThreadDependent => AreEqualFlags(PropertyFlags.IsCrossThreadDependent);

    public bool IsPropertyToObjectTaintRelation => AreEqualFlags(PropertyFlags.PropertyToObjectTaintRelation);
    
    internal bool SqlInjectionTarget => AreEqualFlags(PropertyFlags.SqlInjectionTarget);

    internal bool CommandInjectionTarget => AreEqualFlags(PropertyFlags.CommandInjectionTarget);
    
    internal bool PathTraversalTarget => AreEqualFlags(PropertyFlags.PathTraversalTarget);
    
    internal bool XSSInjectionTarget => AreEqualFlags(PropertyFlags.XSSInjectionTarget);

    internal bool InsecureDeserializationTarget => AreEqualFlags(PropertyFlags.InsecureDeserializationTarget);

    internal bool WeakTLSTarget => AreEqualFlags(PropertyFlags.WeakTLSTarget);

    internal bool TaintedDataSource => AreEqualFlags(PropertyFlags.TaintedDataSource);

    internal bool ObjectDependentTaintedStatus => AreEqualFlags(PropertyFlags.ObjectDependentTaintedStatus);
    
    internal bool SSRFTarget => AreEqualFlags(PropertyFlags.SSRFTarget);

    internal bool MessageForLog => AreEqualFlags(PropertyFlags.MessageForLog);

    internal bool LdapInjectionTaget => AreEqualFlags(PropertyFlags.LdapInjectionTaget);

    internal bool UsedAsSessionExpirationTime => AreEqualFlags(PropertyFlags.UsedAsSessionExpirationTime);

    internal bool ReturnsPossibleSensitiveData => AreEqualFlags(PropertyFlags.ReturnsPossibleSensitiveData);
    
    internal bool ExposesSensitiveData => AreEqualFlags(PropertyFlags.ExposesSensitiveData);

    internal bool XPathInjectionTarget => AreEqualFlags(PropertyFlags.XPathInjectionTarget);

    internal bool OpenRedirectTaget => AreEqualFlags(PropertyFlags.OpenRedirectTaget);

    internal bool ConfigurationAttackTarget => AreEqualFlags(PropertyFlags.ConfigurationAttackTarget);
    internal bool CookieInjectionTarget => AreEqualFlags(PropertyFlags.CookieInjectionTarget);
    internal bool ReDoSTarget => AreEqualFlags(PropertyFlags.ReDoSTarget);
    internal bool NoSqlInjectionTarget => AreEqualFlags(PropertyFlags.NoSqlInjectionTarget);
    internal bool ZipSlipTarget => AreEqualFlags(PropertyFlags.ZipSlipTarget);
    public bool CanBeUsedAfterDispose => AreEqualFlags(PropertyFlags.CanBeUsedAfterDispose);
    public bool TrueIfCallerDisposed => AreEqualFlags(PropertyFlags.TrueIfCallerDisposed);

    /// <summary>
    /// Stored exactly as passed; this class never reads or checks them.
    /// </summary>
    public Tuple<long, bool> MinValue { get; }

    public Tuple<long, bool> MaxValue { get; }

    public CSharpPropertyAnnotation(CSharpPropertyTypeAnnotation typeProperty, PropertyFlags annotation, string namespaceName, string className, string propertyName, Tuple<long, bool> minValue, Tuple<long, bool> maxValue)
    {
      TypeProperty = typeProperty;
      Annotation = annotation;
      NamespaceName = namespaceName;
      ClassName = className;
      PropertyName = propertyName;

      MinValue = minValue;
      MaxValue = maxValue;
    }

    public bool EqualsOwnerProperty(SemanticModelAdapter model, IPropertySymbol propertySymbol)
    {
      // With neither owner filter set, the rule matches any declaring type, even when
      // propertySymbol is null.
      if (NamespaceName != null || ClassName != null)
      {
        var namedClassType = propertySymbol?.ContainingType;
        if (namedClassType == null)
          return false;

        // Exact mode compares the namespace with the containing namespace's ToString text and the
        // class with the simple type name, both case-sensitively, so a derived type does not
        // match.
        if (AreEqualFlags(PropertyFlags.NotLookToSubclass))
        {
          if (NamespaceName != null)
          {
            if (!NamespaceName.Equals(namedClassType.ContainingNamespace?.GetCachedSymbolString())) return false;
          }

          if (ClassName != null)
          {
            if (!ClassName.Equals(namedClassType.Name)) return false;
          }
        }
        else if (NamespaceName != null || ClassName != null)
        {
          // Default mode hands the match to IsSubclassOf, passing both names even when one of them
          // is null.
          if (!namedClassType.IsSubclassOf(model, NamespaceName, ClassName))
            return false;
        }
      }
      return true;
    }

    public bool EqualsAnnotationProperty(SemanticModelAdapter model, IPropertySymbol propertySymbol)
    {
      // Null when propertySymbol is null. In that case exact-mode comparisons fail for any
      // non-null filter name, and the subclass branch rejects it outright.
      var childType = propertySymbol?.Type;

      if (TypeProperty != null)
      {
        // Uses the same two modes as EqualsOwnerProperty, driven by the type annotation's own flag
        // and applied to the property's type. For example, a filter of System and String in exact
        // mode matches only a property whose type is exactly System.String.
        if (TypeProperty.AreEqualFlags(PropertyTypeFlags.NotLookToSubclass))
        {
          if (TypeProperty.NamespaceName != null)
          {
            if (!TypeProperty.NamespaceName.Equals(childType?.ContainingNamespace?.GetCachedSymbolString())) return false;
          }

          if (TypeProperty.ClassName != null)
          {
            if (!TypeProperty.ClassName.Equals(childType?.Name)) return false;
          }
        }
        else if (TypeProperty.NamespaceName != null || TypeProperty.ClassName != null)
        {
          if (childType == null || !childType.IsSubclassOf(model, TypeProperty.NamespaceName, TypeProperty.ClassName))
            return false;
        }
      }

      // The name check runs last and compares ordinally and case-sensitively; a null or
      // whitespace-only PropertyName matches any name.
      if (!string.IsNullOrWhiteSpace(PropertyName))
        return string.Equals(PropertyName, propertySymbol.Name);
      return true;
    }

    /// <summary>
    /// True only if every bit of param is set, so a combined mask requires all of its flags. For
    /// example, Annotation = A|B passes for A and for A|B but not for A|C.
    /// </summary>
    private bool AreEqualFlags(PropertyFlags param) => (Annotation & param) == param;

    /// <summary>
    /// A single shared comparer instance that holds no state; sorting ascending with it puts the
    /// least specific rules first.
    /// </summary>
    internal static IComparer<CSharpPropertyAnnotation> InfoFullnessComparer { get; } = new InfoFulnessComparer();
    
    private class InfoFulnessComparer : IComparer<CSharpPropertyAnnotation>
    {
      public int Compare(CSharpPropertyAnnotation lhs, CSharpPropertyAnnotation rhs)
      {
        // Null sorts before any annotation, and two nulls compare equal.
        if (lhs == null)
          return rhs == null ? 0 : -1;
        
        if (rhs == null)
          return 1;
        
        return GetWeight(lhs).CompareTo(GetWeight(rhs));
      }
    
      /// <summary>
      /// Counts the non-blank name filters, giving 0 to 3. A rule with namespace and class but no
      /// property name weighs 2 and sorts before a rule with all three; TypeProperty and the flags
      /// do not count.
      /// </summary>
      private static byte GetWeight(CSharpPropertyAnnotation annotation)
      {
        byte weight = 0;
        if (!string.IsNullOrWhiteSpace(annotation.ClassName))
          weight++;
        
        if (!string.IsNullOrWhiteSpace(annotation.NamespaceName))
          weight++;
        
        if (!string.IsNullOrWhiteSpace(annotation.PropertyName))
          weight++;

        return weight;
      }
    }
  }
}
