/*
 * Combinable bits that annotate a method's return value. None means nothing is specified, and each
 * other member takes one bit, from IsVoid at 1 up to FilePath at 512.
 */
using System;

using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations {
	[Flags]
	public enum ReturnFlags {
		// Not specified
		None = 0,
		IsVoid = 1,
		NotLookToSubclass = 1 << 1,
		NotNull = 1 << 2,
		CanReturnDefaultNullValue = 1 << 3,
		ObjectDependentTaintedStatus = 1 << 4,
		TaintedDataSource = 1 << 5,
		ArgsDependentTaintStatus = 1 << 6,
		MayContainSensitiveData = 1 << 7,
		// The flags the user annotations name.
		AnnotationsTransferDependsOnCaller = 1 << 8,
		FilePath = 1 << 9,
	}
}
