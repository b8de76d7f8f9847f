/*
 * Reads Linux memory figures through sysconf, sysinfo and getrusage, and returns 0 when a call
 * fails.
 */
namespace BelraVex.ObmeRix.CommonTypes.Systems
{
    internal sealed class LinuxMemoryInfoProvider : IMemoryInfoProvider
    {
        public ulong GetPhysicalRAM()
        {
            // Physical size is pages times page size; for example, 2,097,152 × 4096 gives 8 GiB. A
            // non-positive value for either gives 0.
            long pages = LinuxNativeMethods.sysconf(LinuxNativeMethods._SC_PHYS_PAGES);
            long pageSize = LinuxNativeMethods.sysconf(LinuxNativeMethods._SC_PAGESIZE);

            if (pages <= 0L || pageSize <= 0L)
            {
                return 0UL;
            }

            return (ulong)(pages * pageSize);
        }

        public ulong GetVirtualMemorySize()
        {
            if (LinuxNativeMethods.sysinfo(out var info) != 0)
            {
                return 0UL;
            }

            // The virtual size here is the total swap, scaled by mem_unit into bytes.
            return info.totalswap * info.mem_unit;
        }

        public ulong GetAvailableRAM()
        {
            if (LinuxNativeMethods.sysinfo(out var info) != 0)
            {
                return 0UL;
            }

            return info.freeram * info.mem_unit;
        }

        public ulong GetPeakRAMConsumption()
        {
            if (LinuxNativeMethods.getrusage(LinuxNativeMethods.RUSAGE_SELF, out var usage) != 0)
            {
                return 0UL;
            }

            // ru_maxrss is in kilobytes on Linux, so shifting left by 10 multiplies by 1024; for
            // example, 51,200 becomes 52,428,800 bytes.
            return (ulong)(usage.ru_maxrss.ToInt64() << 10);
        }
    }
}
