/*
 * Plain data holder for a condition: its variables, its node and block, the variables reassigned
 * in it, and whether new relations should be created.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
  public class AssignedValToConditionRelationData
  {
    public IEnumerable<IVirtualVariable> ConditionVariables;
    public SyntaxNode ConditionNode;
    public SyntaxNode BlockNode;
    public bool NeedToCreateNewRelations;
    public List<IVirtualVariable> ReassignedVariables;
  }

}
