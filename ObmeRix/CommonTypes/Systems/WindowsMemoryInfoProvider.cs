/*
 * Reads Windows memory figures through Win32 calls and returns 0 whenever a call fails. Physical
 * memory is the installed amount. Virtual size is the commit limit minus the physical pages.
 * Available memory is the free physical memory. Peak consumption is the current process's peak
 * working set.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.CommonTypes.Systems
{
    internal sealed class WindowsMemoryInfoProvider : IMemoryInfoProvider
    {
        public ulong GetPhysicalRAM()
        {
            // The call reports kilobytes, so the value is multiplied by 1024.
            if (!WindowsNativeMethods.GetPhysicallyInstalledSystemMemory(out ulong kb))
            {
                return 0UL;
            }

            return kb * 1024UL;
        }

        public ulong GetVirtualMemorySize()
        {
            var perf = new WindowsNativeMethods.PERFORMANCE_INFORMATION();

            // The size field must be set before each call, because these APIs read it to check the
            // structure.
            perf.cb = (uint)Marshal.SizeOf(typeof(WindowsNativeMethods.PERFORMANCE_INFORMATION));

            if (!WindowsNativeMethods.GetPerformanceInfo(ref perf, perf.cb))
            {
                return 0UL;
            }

            var status = new WindowsNativeMethods.MEMORYSTATUSEX();

            status.dwLength = (uint)Marshal.SizeOf(typeof(WindowsNativeMethods.MEMORYSTATUSEX));

            if (!WindowsNativeMethods.GlobalMemoryStatusEx(ref status))
            {
                return 0UL;
            }

            ulong pageSize = ((UIntPtr)perf.PageSize).ToUInt64();

            // Guards the division below against a zero page size.
            if (pageSize == 0UL)
            {
                return 0UL;
            }

            // For example, a commit limit of 3,145,728 pages with 8 GiB of RAM at 4096 bytes per
            // page (2,097,152 pages) leaves 1,048,576 pages, which is 4 GiB.
            ulong physicalPages = status.ullTotalPhys / pageSize;
            ulong commitPages = ((UIntPtr)perf.CommitLimit).ToUInt64();

            // Returning 0 here keeps the unsigned subtraction from wrapping around.
            if (commitPages < physicalPages)
            {
                return 0UL;
            }

            return (commitPages - physicalPages) * pageSize;
        }

        public ulong GetAvailableRAM()
        {
            var status = new WindowsNativeMethods.MEMORYSTATUSEX();

            status.dwLength = (uint)Marshal.SizeOf(typeof(WindowsNativeMethods.MEMORYSTATUSEX));

            if (!WindowsNativeMethods.GlobalMemoryStatusEx(ref status))
            {
                return 0UL;
            }

            return status.ullAvailPhys;
        }

        public ulong GetPeakRAMConsumption()
        {
            var counters = new WindowsNativeMethods.PROCESS_MEMORY_COUNTERS_EX();

            counters.cb = (uint)Marshal.SizeOf(typeof(WindowsNativeMethods.PROCESS_MEMORY_COUNTERS_EX));

            // GetCurrentProcess returns a pseudo-handle, which does not need closing.
            IntPtr process = WindowsNativeMethods.GetCurrentProcess();

            bool success = WindowsNativeMethods.GetProcessMemoryInfo(process, ref counters, counters.cb);

            if (!success)
            {
                return 0UL;
            }

            return ((UIntPtr)counters.PeakWorkingSetSize).ToUInt64();
        }
    }
}
