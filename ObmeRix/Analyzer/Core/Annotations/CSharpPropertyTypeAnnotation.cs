/*
 * Holds the filter on a property's type used by CSharpPropertyAnnotation.EqualsAnnotationProperty:
 * optional namespace and class names plus flags, all fixed at construction.
 */
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
  [DebuggerDisplay("{NamespaceName}.{ClassName}")]
  public class CSharpPropertyTypeAnnotation
  {
    private PropertyTypeFlags Annotation { get; }

    public string NamespaceName { get; }
    public string ClassName { get; }

    public bool NotLookToSubclass => AreEqualFlags(PropertyTypeFlags.NotLookToSubclass);

    public CSharpPropertyTypeAnnotation(PropertyTypeFlags annotation, string namespaceName, string className)
    {
      Annotation = annotation;
      NamespaceName = namespaceName;
      ClassName = className;
    }

    /// <summary>
    /// True only when every bit in param is also set in Annotation.
    /// </summary>
    public bool AreEqualFlags(PropertyTypeFlags param)
    {
      return (Annotation & param) == param;
    }
  }
}
