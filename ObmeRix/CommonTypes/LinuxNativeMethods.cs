/*
 * P/Invoke declarations into the C library for reading Linux memory figures: sysconf page counts
 * and page size, sysinfo totals, and getrusage statistics for the calling process. The structs use
 * C#'s default sequential layout, so field order and widths must match the native definitions
 * exactly or every later field reads garbage.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.CommonTypes
{
	internal static class LinuxNativeMethods
	{
		/// <summary>
		/// Bare name lets the runtime loader resolve the platform's C library.
		/// </summary>
		private const string LibC = "libc";

		/// <summary>
		/// Linux sysconf selectors; physical RAM in bytes is the page count times the page size,
		/// e.g. 4,000,000 pages times 4096 gives about 16 GB.
		/// </summary>
		internal const int _SC_PHYS_PAGES = 85;
		internal const int _SC_PAGESIZE = 30;

		/// <summary>
		/// Asks getrusage for the calling process itself rather than its children.
		/// </summary>
		internal const int RUSAGE_SELF = 0;

		[DllImport(LibC, EntryPoint = "sysconf", SetLastError = true)]
		internal extern static long sysconf(int name);

		[DllImport(LibC, EntryPoint = "sysinfo", SetLastError = true)]
		internal extern static int sysinfo(out sysinfoData information);

		[DllImport(LibC, EntryPoint = "getrusage", SetLastError = true)]
		internal extern static int getrusage(int who, out rusage usage);

		/// <summary>
		/// Fields declared as IntPtr track the width of C `long`, eight bytes in a 64-bit process;
		/// ru_maxrss is reported by Linux in kilobytes.
		/// </summary>
		internal struct rusage
		{
			internal timeval ru_utime;
			internal timeval ru_stime;
			internal IntPtr ru_maxrss;
			internal IntPtr ru_ixrss;
			internal IntPtr ru_idrss;
			internal IntPtr ru_isrss;
			internal IntPtr ru_minflt;
			internal IntPtr ru_majflt;
			internal IntPtr ru_nswap;
			internal IntPtr ru_inblock;
			internal IntPtr ru_oublock;
			internal IntPtr ru_msgsnd;
			internal IntPtr ru_msgrcv;
			internal IntPtr ru_nsignals;
			internal IntPtr ru_nvcsw;
			internal IntPtr ru_nivcsw;
		}

		/// <summary>
		/// RAM and swap figures are in units of mem_unit bytes, so totalram times mem_unit gives
		/// bytes; the ulong fields assume a 64-bit `long`.
		/// </summary>
		internal struct sysinfoData
		{
			internal IntPtr uptime;
			internal ulong loads1, loads2, loads3;
			internal ulong totalram, freeram;
			internal ulong sharedram;
			internal ulong bufferram;
			internal ulong totalswap, freeswap;
			internal ushort procs;
			internal ushort padding1;
			internal ulong totalhigh;
			internal ulong freehigh;
			internal uint mem_unit;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			internal byte[] padding2;
		}

		internal struct timeval
		{
			internal IntPtr tv_sec;
			internal IntPtr tv_usec;
		}
	}
}
