/*
 * Holds two kinds of annotation data: a group that pairs one origin type with a list of
 * annotations, and an integer-relation annotation that records whether it belongs to an assigned
 * value.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;


namespace BelraVex.ObmeRix.Core.VirtualValues
{
  // группа аннотаций
  public class AnnotationsGroup
  {
    public OriginType AnnotationsType { get; private set; }
    public List<VariableAnnotation<OriginType>> Annotations{ get; private set; }
    public AnnotationsGroup(OriginType groupType, List<VariableAnnotation<OriginType>> groupAnnotations = null)
    {
      AnnotationsType = groupType;
      // A null argument becomes an empty list, so Annotations is never null after construction.
      Annotations = groupAnnotations ?? new List<VariableAnnotation<OriginType>>();
    }
  }

  public class IntegersRelation : VariableAnnotation<OriginType>
  {
    public bool BelongsToAssignedValue { get; set; }

    public IntegersRelation(bool isAssignedValue, SyntaxNode site) : base(OriginType.IntegersRelation, site, site)
    {
      this.BelongsToAssignedValue = isAssignedValue;
    }

    /// <summary>
    /// The constructor passes the same node to the base twice, so the copy then reassigns
    /// OriginatingNode to carry over a value that may have been changed since construction.
    /// </summary>
    public override IVariableAnnotation Copy()
    {
      var newRelation = new IntegersRelation(this.BelongsToAssignedValue, this.Site);
      newRelation.OriginatingNode = this.OriginatingNode;
      newRelation.BelongsToAssignedValue = this.BelongsToAssignedValue;
      return newRelation;
    }
  }
}
