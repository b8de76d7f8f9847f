using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.CommonTypes
{
	/// <summary>
	/// The Windows memory functions WindowsMemoryInfoProvider calls (kernel32, psapi).
	/// </summary>
	internal static class WindowsNativeMethods
	{
		/// <summary>
		/// Field order and widths must match the native structures. dwLength must be set to the
		/// structure size before GlobalMemoryStatusEx is called.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct MEMORYSTATUSEX
		{
			internal uint dwLength;
			internal uint dwMemoryLoad;
			internal ulong ullTotalPhys;
			internal ulong ullAvailPhys;
			internal ulong ullTotalPageFile;
			internal ulong ullAvailPageFile;
			internal ulong ullTotalVirtual;
			internal ulong ullAvailVirtual;
			internal ulong ullAvailExtendedVirtual;
		}

		/// <summary>
		/// The UIntPtr fields are SIZE_T, so the structure size differs between 32- and 64-bit
		/// processes. The counts are in pages of PageSize bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct PERFORMANCE_INFORMATION
		{
			internal uint cb;
			internal UIntPtr CommitTotal;
			internal UIntPtr CommitLimit;
			internal UIntPtr CommitPeak;
			internal UIntPtr PhysicalTotal;
			internal UIntPtr PhysicalAvailable;
			internal UIntPtr SystemCache;
			internal UIntPtr KernelTotal;
			internal UIntPtr KernelPaged;
			internal UIntPtr KernelNonpaged;
			internal UIntPtr PageSize;
			internal uint HandleCount;
			internal uint ProcessCount;
			internal uint ThreadCount;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct PROCESS_MEMORY_COUNTERS_EX
		{
			/// <summary>
			/// cb and the size argument of GetProcessMemoryInfo must be the size of this structure.
			/// PrivateUsage exists only in the EX form.
			/// </summary>
			internal uint cb;
			internal uint PageFaultCount;
			internal UIntPtr PeakWorkingSetSize;
			internal UIntPtr WorkingSetSize;
			internal UIntPtr QuotaPeakPagedPoolUsage;
			internal UIntPtr QuotaPagedPoolUsage;
			internal UIntPtr QuotaPeakNonPagedPoolUsage;
			internal UIntPtr QuotaNonPagedPoolUsage;
			internal UIntPtr PagefileUsage;
			internal UIntPtr PeakPagefileUsage;
			internal UIntPtr PrivateUsage;
		}

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error report why a call returned false.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetPhysicallyInstalledSystemMemory(out ulong totalMemoryInKilobytes);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

		[DllImport("psapi.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetPerformanceInfo(ref PERFORMANCE_INFORMATION performanceInformation, uint size);

		/// <summary>
		/// This returns a pseudo-handle for the current process that needs no closing.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("psapi.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetProcessMemoryInfo(IntPtr process, ref PROCESS_MEMORY_COUNTERS_EX counters, uint size);
	}
}
