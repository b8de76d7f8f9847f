/*
 * Flags calls to Unity physics query methods listed in a fixed table, each paired with the name of
 * the method to suggest in its place. The static AppendIfNecessary builds a call's full name and
 * looks it up. On a hit it hands the suggested name to a callback, which builds the event. The
 * event's identity is that name plus the site.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class AllocCastEvent : OptimizationEvent
    {
        public string AllocCastSwapName { get; }

        public AllocCastEvent(SyntaxNode site, float eventFrequency, string name) : base(site, eventFrequency)
        {
            AllocCastSwapName = name;
        }

        public AllocCastEvent(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency, string name) : base(site, originatingNode, eventFrequency)
        {
            AllocCastSwapName = name;
        }

        /// <summary>
        /// Keys are the containing type's full name, a dot and the method name, matched exactly and
        /// case-sensitively. Parameters play no part, so every overload of a listed method maps to
        /// one value. Physics entries point to NonAlloc variants, while Physics2D entries drop the
        /// All suffix.
        /// </summary>
        private static Dictionary<string, string> methodForSwap = new Dictionary<string, string>()
        {
            {"UnityEngine.Physics.RaycastAll", "RaycastNonAlloc" },
            {"UnityEngine.Physics.CapsuleCastAll", "CapsuleCastNonAlloc" },
            {"UnityEngine.Physics.BoxCastAll", "BoxCastNonAlloc" },
            {"UnityEngine.Physics.SphereCastAll", "SphereCastNonAlloc" },
            {"UnityEngine.Physics.OverlapBox", "OverlapBoxNonAlloc" },
            {"UnityEngine.Physics.OverlapCapsule", "OverlapCapsuleNonAlloc" },
            {"UnityEngine.Physics.OverlapSphere", "OverlapSphereNonAlloc" },
            {"UnityEngine.Physics2D.BoxCastAll", "BoxCast" },
            {"UnityEngine.Physics2D.CapsuleCastAll", "CapsuleCast" },
            {"UnityEngine.Physics2D.CircleCastAll", "CircleCast" },
            {"UnityEngine.Physics2D.GetRayIntersectionAll", "GetRayIntersection" },
            {"UnityEngine.Physics2D.LinecastAll", "Linecast" },
            {"UnityEngine.Physics2D.OverlapAreaAll", "OverlapArea" },
            {"UnityEngine.Physics2D.OverlapBoxAll", "OverlapBox" },
            {"UnityEngine.Physics2D.OverlapCapsuleAll", "OverlapCapsule" },
            {"UnityEngine.Physics2D.OverlapCircleAll", "OverlapCircle" },
            {"UnityEngine.Physics2D.OverlapPointAll", "OverlapPoint" },
            {"UnityEngine.Physics2D.RaycastAll", "Raycast" },
        };

        public static void AppendIfNecessary(IMethodSymbol invocationSymbol, Action<string> appendEventFunc)
        {
            // A null symbol, or a containing type whose full name is null, ends the check with no
            // callback.
            if (invocationSymbol == null)
            {
                return;
            }

            var name = invocationSymbol.Name;
            var namesp = invocationSymbol.ContainingType.FullName();
            if (namesp == null)
            {
                return;
            }
            // For example, RaycastAll declared in UnityEngine.Physics gives
            // UnityEngine.Physics.RaycastAll, which yields RaycastNonAlloc; a name not in the
            // table makes no callback.
            var fullname = namesp + "." + name;
            if (methodForSwap.TryGetValue(fullname, out string swapMethod))
            {
                appendEventFunc(swapMethod);
            }
        }

        public override string ToString()
        {
            return $"Alloc method('{AllocCastSwapName}' at '{Site.GetNormalizedText()}')";
        }

        public override int GetHashCode()
        {
            return AllocCastSwapName.GetHashCode() ^ Site.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var another = obj as AllocCastEvent;
            return another != null
                && AllocCastSwapName.Equals(another.AllocCastSwapName)
                && Site.Equals(another.Site);
        }

        public override IEvent Clone()
        {
            // Keeps the swap name and the site, so the clone equals its source; the frequency is
            // then taken through CopyFrequencyFrom(this).
            var cloned = new AllocCastEvent(
                Site,
                OriginatingNode,
                0,
                AllocCastSwapName
            );
            cloned.CopyFrequencyFrom(this);
            return cloned;
        }
    }
}
