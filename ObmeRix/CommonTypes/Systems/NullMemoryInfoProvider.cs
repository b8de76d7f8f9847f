/*
 * Memory provider for unrecognized systems; every figure is 0, which MemoryInfo treats as a failed
 * reading.
 */
namespace BelraVex.ObmeRix.CommonTypes.Systems
{
    internal sealed class NullMemoryInfoProvider : IMemoryInfoProvider
    {
        public ulong GetPhysicalRAM() =>
            0UL;

        public ulong GetVirtualMemorySize() =>
            0UL;

        public ulong GetAvailableRAM() =>
            0UL;

        public ulong GetPeakRAMConsumption() =>
            0UL;
    }
}
