using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesProcessor
    {
        /// <summary>
        /// Records the declarator or assignment that gave the variable its value as the value's only
        /// OriginType.Value origin; a join of branches later holds the origins of each branch.
        /// </summary>
        private void SetValueOrigin(VirtualValuesContainer container, SyntaxNode variableNode, SyntaxNode site)
        {
            var value = VirtualValuesUtils.FindVirtualVariable<IVirtualVariable>(Model, container.AllVariables, variableNode)?.GetValue();
            if (value == null)
                return;

            value.RemoveAnnotations(OriginType.Value);
            value.AppendOrigin(site, OriginType.Value);
        }
    }
}
