using System.Linq;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// The destroy state of a UnityEngine.Object reference: a check of the object as a boolean
    /// (`!obj`, `obj == null`) that finds it false leaves it destroyed or null on that path.
    /// </summary>
    public partial class ReferenceVirtualValue
    {
        /// <summary>
        /// The state recorded last on the value, with the node that set it and where it comes
        /// from; UnknownOrNotDestroyed when none is recorded.
        /// </summary>
        public UnityObjectDestroyState GetUnityObjDestroyState(out SyntaxNode stateSource, out UnityDestroyStateSourceType sourceType)
        {
            var annotation = Annotations.OfType<UnityObjectDestroyStateAnnotation>().LastOrDefault();
            stateSource = annotation?.OriginatingNode;
            sourceType = annotation?.SourceType ?? UnityDestroyStateSourceType.Unknown;
            return annotation?.State ?? UnityObjectDestroyState.UnknownOrNotDestroyed;
        }

        /// <summary>
        /// Records the state, replacing the one recorded before.
        /// </summary>
        public void SetUnityObjDestroyState(SyntaxNode stateSource, UnityObjectDestroyState state, UnityDestroyStateSourceType sourceType)
        {
            _annotations ??= new System.Collections.Generic.HashSet<IVariableAnnotation>();
            _annotations.RemoveWhere(annotation => annotation is UnityObjectDestroyStateAnnotation);
            _annotations.Add(new UnityObjectDestroyStateAnnotation(stateSource, state, sourceType));
        }
    }
}
