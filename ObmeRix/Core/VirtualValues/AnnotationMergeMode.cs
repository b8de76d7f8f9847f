/*
 * Bit flags for annotation merging; None is zero, others single bits.
 */
using System;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	[Flags]
	public enum AnnotationMergeMode
	{
		None = 0,
		Default = 1 << 0,
		AlwaysUnion = 1 << 1,
		AlwaysIntersect = 1 << 2,
		MergeWithUnknown = 1 << 3,
	}
}
