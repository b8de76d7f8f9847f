/*
 * Records a destroy state on a variable, together with the node it came from and the kind of
 * source. Update overwrites all three, and Copy builds a fresh annotation from the current values.
 */
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
  public class UnityObjectDestroyStateAnnotation : VariableAnnotation<OriginType>
  {
    public UnityObjectDestroyState State { get; private set; }
    public UnityDestroyStateSourceType SourceType { get; private set; }
    public UnityObjectDestroyStateAnnotation(SyntaxNode originatingNode, UnityObjectDestroyState state, UnityDestroyStateSourceType sourceType)
      : base(OriginType.UnityObjectDestroyAnnotation, originatingNode, originatingNode)
    {
      // The constructor goes through Update, so both paths set the same three fields.
      Update(state, originatingNode, sourceType);
    }

    public void Update(UnityObjectDestroyState newState, SyntaxNode stateSource, UnityDestroyStateSourceType sourceType)
    {
      State = newState;
      OriginatingNode = stateSource;
      SourceType = sourceType;
    }

    public override IVariableAnnotation Copy()
    {
      // A copy made after Update passes the updated node to both base node arguments.
      return new UnityObjectDestroyStateAnnotation(OriginatingNode, State, SourceType);
    }
  }
}
