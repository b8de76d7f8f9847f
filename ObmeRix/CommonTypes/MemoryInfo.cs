/*
 * Picks one memory provider for the current OS when the class is first used. Each getter wraps a
 * provider call so that any exception becomes 0, which also serves as the failure value.
 * GetTotalRAM combines two of these readings.
 */
using System;

using BelraVex.ObmeRix.CommonTypes.Systems;

namespace BelraVex.ObmeRix.CommonTypes
{
    public static class MemoryInfo
    {
        /// <summary>
        /// Because 0 doubles as the failure value, a real reading of zero cannot be told apart from
        /// a failure.
        /// </summary>
        private const ulong FailureValue = 0UL;

        private static readonly IMemoryInfoProvider Provider;

        /// <summary>
        /// An unrecognized OS gets the null provider, so every reading there is 0.
        /// </summary>
        static MemoryInfo()
        {
            if (EnvironmentUtils.IsWindows)
            {
                Provider = new WindowsMemoryInfoProvider();
            }
            else if (EnvironmentUtils.IsLinux)
            {
                Provider = new LinuxMemoryInfoProvider();
            }
            else if (EnvironmentUtils.IsOSX)
            {
                Provider = new MacOsMemoryInfoProvider();
            }
            else
            {
                Provider = new NullMemoryInfoProvider();
            }
        }

        /// <summary>
        /// Sum of physical memory and virtual size in bytes, or zero if physical memory failed. For
        /// example, 8 GiB + 2 GiB = 10 GiB.
        /// </summary>
        public static ulong GetTotalRAM()
        {
            var physical = GetPhysicalRAM();
            var @virtual = GetVirtualMemorySize();

            // Only a failed physical reading fails the total; a failed virtual reading adds 0,
            // leaving the physical amount.
            return SafeAdd(physical, @virtual);
        }

        public static ulong GetPhysicalRAM()
        {
            return Safe(Provider.GetPhysicalRAM);
        }

        public static ulong GetVirtualMemorySize()
        {
            return Safe(Provider.GetVirtualMemorySize);
        }

        public static ulong GetAvailableRAM()
        {
            return Safe(Provider.GetAvailableRAM);
        }

        public static ulong GetPeakRAMConsumption()
        {
            return Safe(Provider.GetPeakRAMConsumption);
        }


        /// <summary>
        /// Catches any exception thrown by the getter and returns the failure value in its place.
        /// </summary>
        private static ulong Safe(Func<ulong> getter)
        {
            try
            {
                return getter();
            }
            catch
            {
                return FailureValue;
            }
        }

        private static ulong SafeAdd(ulong left, ulong right)
        {
            if (IsFailure(left))
            {
                return FailureValue;
            }

            return left + right;
        }

        private static bool IsFailure(ulong value)
        {
            return value == FailureValue;
        }
    }
}
