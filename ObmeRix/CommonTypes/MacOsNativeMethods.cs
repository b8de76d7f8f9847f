/*
 * P/Invoke declarations for reading macOS memory figures: sysctl for installed RAM, sysctlbyname
 * for swap usage, Mach host calls for virtual memory page statistics and page size, and getrusage
 * for the current process. Mach calls go to libSystem by full path and report status through their
 * return value, while the C-library calls set errno. Struct layouts are sequential and must match
 * the native definitions field for field.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.CommonTypes
{
	internal static class MacOsNativeMethods
	{
		private const string LibC = "libc";
		/// <summary>
		/// Full path is given because the Mach host functions are exported from this library.
		/// </summary>
		private const string LibSystem = "/usr/lib/libSystem.dylib";

		/// <summary>
		/// Together these form the two-element MIB passed to sysctl; oldValue then receives the
		/// installed memory in bytes, and oldLength must hold 8 on input.
		/// </summary>
		internal const int CTL_HW = 6;
		internal const int HW_MEMSIZE = 24;

		/// <summary>
		/// Flavor passed to host_statistics64; count must hold the struct size in 32-bit words.
		/// </summary>
		internal const int HOST_VM_INFO64 = 4;

		internal const int RUSAGE_SELF = 0;

		/// <summary>
		/// Return code of the Mach calls on success; they don't set errno.
		/// </summary>
		internal const int KERN_SUCCESS = 0;

		[DllImport(LibC, EntryPoint = "sysctl", SetLastError = true)]
		internal extern static int sysctl(int[] name, uint nameLength, ref ulong oldValue,
			ref IntPtr oldLength, IntPtr newValue, IntPtr newLength);

		/// <summary>
		/// Typed so the kernel fills an xsw_usage, as for the "vm.swapusage" property; the name is
		/// marshalled as an ANSI C string and oldLength must hold the struct size.
		/// </summary>
		[DllImport(LibC, EntryPoint = "sysctlbyname", SetLastError = true)]
		internal extern static int sysctlbyname(
			[MarshalAs(UnmanagedType.LPStr)] string property, ref xsw_usage swapUsage,
			ref IntPtr oldLength, IntPtr newValue, IntPtr newLength);

		/// <summary>
		/// Returns the host port that host_statistics64 and host_page_size take as their first
		/// argument.
		/// </summary>
		[DllImport(LibSystem, EntryPoint = "mach_host_self")]
		internal extern static IntPtr mach_host_self();

		/// <summary>
		/// count is in and out: on input it is the capacity in 32-bit words, which for
		/// vm_statistics64 as declared is 152 bytes, so 38.
		/// </summary>
		[DllImport(LibSystem, EntryPoint = "host_statistics64")]
		internal extern static int host_statistics64(IntPtr host, int flavor,
			ref vm_statistics64 statistics, ref uint count);

		/// <summary>
		/// Page counts in vm_statistics64, such as free_count, multiply by this size to give bytes.
		/// </summary>
		[DllImport(LibSystem, EntryPoint = "host_page_size")]
		internal extern static int host_page_size(IntPtr host, out ulong pageSize);

		[DllImport(LibC, EntryPoint = "getrusage", SetLastError = true)]
		internal extern static int getrusage(int who, out rusage usage);

		/// <summary>
		/// C `long` is 64-bit on macOS, hence ulong fields; macOS reports ru_maxrss in bytes, not
		/// kilobytes as on Linux.
		/// </summary>
		internal struct rusage
		{
			internal timeval ru_utime;
			internal timeval ru_stime;
			internal ulong ru_maxrss;
			internal ulong ru_ixrss;
			internal ulong ru_idrss;
			internal ulong ru_isrss;
			internal ulong ru_minflt;
			internal ulong ru_majflt;
			internal ulong ru_nswap;
			internal ulong ru_inblock;
			internal ulong ru_oublock;
			internal ulong ru_msgsnd;
			internal ulong ru_msgrcv;
			internal ulong ru_nsignals;
			internal ulong ru_nvcsw;
			internal ulong ru_nivcsw;
		}

		internal struct timeval
		{
			internal IntPtr tv_sec;
			internal IntPtr tv_usec;
		}

		/// <summary>
		/// Field order and the mix of 32- and 64-bit counters must mirror the kernel struct, since
		/// host_statistics64 writes it in place.
		/// </summary>
		internal struct vm_statistics64
		{
			internal uint free_count;
			internal uint active_count;
			internal uint inactive_count;
			internal uint wire_count;
			internal ulong zero_fill_count;
			internal ulong reactivations;
			internal ulong pageins;
			internal ulong pageouts;
			internal ulong faults;
			internal ulong cow_faults;
			internal ulong lookups;
			internal ulong hits;
			internal ulong purges;
			internal uint purgeable_count;
			internal uint speculative_count;
			internal ulong decompressions;
			internal ulong compressions;
			internal ulong swapins;
			internal ulong swapouts;
			internal uint compressor_page_count;
			internal uint throttled_count;
			internal uint external_page_count;
			internal uint internal_page_count;
			internal ulong total_uncompressed_pages_in_compressor;
		}

		/// <summary>
		/// Swap totals are in bytes; xsu_pagesize gives the page size the kernel used.
		/// </summary>
		internal struct xsw_usage
		{
			internal ulong xsu_total;
			internal ulong xsu_avail;
			internal ulong xsu_used;
			internal uint xsu_pagesize;
			internal byte xsu_encrypted;
		}
	}
}
