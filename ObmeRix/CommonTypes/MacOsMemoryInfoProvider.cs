/*
 * Reads memory figures on macOS through native calls: physical RAM and total swap through sysctl,
 * free plus inactive RAM from host VM statistics, and the process's peak resident size from
 * getrusage. Each method returns 0 when its native call reports failure.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.CommonTypes
{
	internal sealed class MacOsMemoryInfoProvider : IMemoryInfoProvider
	{
		public ulong GetPhysicalRAM()
		{
			int[] mib = new int[] { 6, 24 }; // CTL_HW.HW_MEMSIZE
			ulong physicalRAM = 0;
			// len passes in the buffer size, which must match the ulong sysctl writes.
			IntPtr len = new IntPtr(Marshal.SizeOf(typeof(ulong)));
			int result = MacOsNativeMethods.sysctl(mib, (uint)mib.Length, ref physicalRAM, ref len, IntPtr.Zero, IntPtr.Zero);
			if (result == 0)
			{
				return physicalRAM;
			}
			return 0;
		}

		public ulong GetVirtualMemorySize()
		{
			MacOsNativeMethods.xsw_usage swapUsage = new MacOsNativeMethods.xsw_usage();
			IntPtr len = new IntPtr(Marshal.SizeOf(typeof(MacOsNativeMethods.xsw_usage)));
			int result = MacOsNativeMethods.sysctlbyname("vm.swapusage", ref swapUsage, ref len, IntPtr.Zero, IntPtr.Zero);
			if (result == 0)
			{
				return swapUsage.xsu_total;
			}

			return 0;
		}

		public ulong GetAvailableRAM()
		{
			IntPtr host = MacOsNativeMethods.mach_host_self();
			MacOsNativeMethods.vm_statistics64 vmStat = new MacOsNativeMethods.vm_statistics64();
			// count is given in ints rather than bytes, so a 160-byte structure gives 40.
			uint count = (uint)(Marshal.SizeOf(typeof(MacOsNativeMethods.vm_statistics64)) / Marshal.SizeOf(typeof(int)));
			int result = MacOsNativeMethods.host_statistics64(host, 4, ref vmStat, ref count);
			if (result != 0)
			{
				return 0;
			}

			ulong pageSize;
			result = MacOsNativeMethods.host_page_size(host, out pageSize);
			if (result != 0)
			{
				return 0;
			}

			// For example, 1000 free and 500 inactive 4096-byte pages give 6,144,000 bytes.
			ulong freeMemory = vmStat.free_count * pageSize;
			ulong inactiveMemory = vmStat.inactive_count * pageSize;
			ulong availableMemory = freeMemory + inactiveMemory;
			return availableMemory;
		}

		public ulong GetPeakRAMConsumption()
		{
			MacOsNativeMethods.rusage usage;
			int result = MacOsNativeMethods.getrusage(0, out usage);
			if (result != 0)
			{
				return 0;
			}

			return usage.ru_maxrss;
		}
	}
}
