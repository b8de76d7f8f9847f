/*
 * Three exclusive modes; not flags, so values don't combine.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public enum TransmissionMode
	{
		RegularTransmission,
		ExtendedTransmission,
		WithoutTransmission
	}
}
