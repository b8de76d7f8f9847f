/*
 * Contract for reading machine and process memory figures as unsigned 64-bit counts.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
	internal interface IMemoryInfoProvider
	{
		ulong GetPhysicalRAM();
		ulong GetVirtualMemorySize();
		ulong GetAvailableRAM();
		ulong GetPeakRAMConsumption();
	}
}
