/*
 * Boolean form of IVirtualValue, exposing its bool Value and a CopyAsDefault that returns a
 * BooleanVirtualValue.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public interface IBooleanVirtualValue : IVirtualValue
    {
        bool Value { get; }

        BooleanVirtualValue CopyAsDefault();
    }
}
