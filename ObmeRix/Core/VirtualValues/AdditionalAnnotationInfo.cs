/*
 * Independent bit options attached to annotations; None (zero) means no extra information.
 */
using System;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	[Flags]
	public enum AdditionalAnnotationInfo
	{
		None = 0,
		TaintUtilization = 1 << 0,
		NullStateDependentOrMerge = 1 << 1,
		NullStateDependentAndMerge = 1 << 2
	}
}
