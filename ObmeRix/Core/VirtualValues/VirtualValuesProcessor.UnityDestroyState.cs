using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesProcessor
    {
        /// <summary>
        /// A member of a UnityEngine.Object called or read through it dereferences the object:
        /// the callers of a method learn from it that their argument is dereferenced there.
        /// </summary>
        private void ProcessUnityObjectDereference(MemberAccessExpressionSyntax node, VirtualValuesContainer container)
        {
            if (!UnityUtils.IsUnityEngineObject(node.Expression, Model))
                return;
            var value = VirtualValuesUtils.GetOrCreateReferenceVirtualValue(Model, container, node.Expression, CancellationToken);
            if (!value.ContainsAnnotation(UtilizationEventType.UnityObjectDereference))
                value.AppendUtilizationEvent(node, UtilizationEventType.UnityObjectDereference, node, value.Clone());
        }
    }
}
