/*
 * Records a call that switches async Unity code to the main thread or a background thread. Unlike
 * the other events here, it implements IEvent directly and keeps no frequency. The static
 * AppendIfNecessary inspects a called method and reports the target kind to a callback, which
 * builds the event.
 */
using System;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class SwitchingThreadInAsyncUnityCodeEvent : IEvent
    {
        public enum SwitchingTargetKind { MainThread, BackgroundThread }

        public SwitchingTargetKind TargetKind { get; private set; }

        public SyntaxNode OriginatingNode { get; set; }

        public SyntaxNode Site { get; private set; }

        public SwitchingThreadInAsyncUnityCodeEvent(SyntaxNode site, SwitchingTargetKind kind)
        {
            TargetKind = kind;
            // Both start as the site; OriginatingNode has a public setter and may later point
            // elsewhere, which is why Clone copies it explicitly.
            Site = OriginatingNode = site;
        }

        public static void AppendIfNecessary(IMethodSymbol symbol, Action<SwitchingTargetKind> appendFunc)
        {
            if (symbol == null)
            {
                return;
            }

            const string namespaze = "UnityEngine";
            const string className = "Awaitable";
            const string backgroundThreadMethodName = "BackgroundThreadAsync";
            const string mainThreadMethodName = "MainThreadAsync";

            // ContainingNamespace.Name is only the innermost namespace segment and
            // ContainingSymbol is the directly enclosing symbol. So UnityEngine's
            // Awaitable.BackgroundThreadAsync reports BackgroundThread, and any other method on
            // that class adds nothing.
            if (symbol.ContainingNamespace.Name == namespaze && symbol.ContainingSymbol.Name == className)
            {
                if (symbol.Name == backgroundThreadMethodName)
                {
                    appendFunc(SwitchingTargetKind.BackgroundThread);
                }
                else if (symbol.Name == mainThreadMethodName)
                {
                    appendFunc(SwitchingTargetKind.MainThread);
                }
            }
        }

        public override string ToString()
        {
            string kindStr = TargetKind == SwitchingTargetKind.MainThread
                ? "main thread"
                : "background thread";

            return $"Thread switching to {kindStr} at '{Site.GetNormalizedText()}' inside Unity code.";
        }

        public override int GetHashCode()
        {
            return Site.GetHashCode();
        }

        /// <summary>
        /// Compares only Site, so events at one site are equal whatever their TargetKind.
        /// </summary>
        public override bool Equals(object obj)
        {
            var another = obj as SwitchingThreadInAsyncUnityCodeEvent;
            return another != null &&
                Site.Equals(another.Site);
        }

        public IEvent Clone()
        {
            return new SwitchingThreadInAsyncUnityCodeEvent(Site, TargetKind)
            {
                OriginatingNode = this.OriginatingNode
            };
        }
    }
}
