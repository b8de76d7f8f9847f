using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// The dispose state of the objects a call is made on: a disposing call (Dispose) marks its
    /// object as possibly disposed from there on; a later call on it, or a read of its
    /// property, marks its use after dispose.
    /// </summary>
    public partial class VirtualValuesProcessor
    {
        private void ProcessDisposeState(ExpressionSyntax access, VirtualValuesContainer container)
        {
            var caller = access.GetCaller();
            if (caller == null || !TypeUtils.IsClassForDisposeStateCheck(Model.GetTypeSymbol(caller)))
                return;

            var value = VirtualValuesUtils.GetOrCreateReferenceVirtualValue(Model, container, caller, CancellationToken);
            if (access is InvocationExpressionSyntax invocation)
            {
                var annotation = Model.GetMethodAnnotation(invocation, true);
                if (annotation != null && annotation.Disposing)
                {
                    value.RemoveAnnotations(OriginType.NotDisposed);
                    value.RemoveAnnotations(UtilizationEventType.UsedAfterDispose);
                    value.RemoveAnnotations(UtilizationEventType.PotentiallyDisposed);
                    value.AppendUtilizationEvent(invocation, UtilizationEventType.PotentiallyDisposed, invocation, value.Clone());
                    return;
                }
                if (annotation != null && annotation.CanBeUsedAfterDispose)
                    return;
            }
            else if (Model.GetSymbol(access) is Microsoft.CodeAnalysis.IPropertySymbol property
                     && Model.GetPropertyAnnotation(property) is { } propertyAnnotation
                     && (propertyAnnotation.CanBeUsedAfterDispose || propertyAnnotation.TrueIfCallerDisposed))
            {
                return;
            }

            if (value.ContainsAnnotation(UtilizationEventType.PotentiallyDisposed)
                && !value.ContainsAnnotation(UtilizationEventType.UsedAfterDispose))
                value.AppendUtilizationEvent(access, UtilizationEventType.UsedAfterDispose, access, value.Clone());
        }
    }
}
