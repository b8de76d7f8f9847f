using System;

using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations {
	/// <summary>
	/// Int-backed with bits 0 to 21 in use; 1 &lt;&lt; 31 would be negative, so a flag past bit 30
	/// needs a wider type.
	/// </summary>
	[Flags]
	public enum MethodFlags {
		None = 0,
		ArgIndifferent = 1,
		UseReturn = 1 << 1,
		IsFormat = 1 << 2,
		NotLookToSubclass = 1 << 3,
		ControlNotReturned = 1 << 4,
		IsReentrant = 1 << 5,
		IsNotReentrant = 1 << 6,
		IsImmutableState = 1 << 7,
		IsNotImmutableState = 1 << 8,
		ThreadSync = 1 << 9,
		Disposing = 1 << 10,
		// "The method is known to return a new value for each call".
		IsReturnsNewValue = 1 << 11,
		IsExternalModification = 1 << 12,
		IsAssertTrue = 1 << 13,
		IsAssertFalse = 1 << 14,
		IsAssertNull = 1 << 15,
		IsAssertNotNull = 1 << 16,
		IsAssertFail = 1 << 17,
		IsReturnsInternal = 1 << 18,
		IsHaltMethod = 1 << 19,
		IsUnspecifiedValidation = 1 << 20,
		CallerIsXMLParser = 1 << 21,
		// The flag the user annotations name.
		EmptyCollectionException = 1 << 22,
		// The call adds data to the object it is called on (a collection's Add).
		AddsDataToCaller = 1 << 23,
		// The call copies the data the object holds at that moment (ToArray, ToList).
		CreatesInternalDataSnapshot = 1 << 24,
		// The call runs over the collection later, when its result is enumerated (Where, Select).
		DefferedCollectionProcessing = 1 << 25,
		// The call runs over the collection at once (ToList, Count, Any).
		ImmediateCollectionProcessing = 1 << 26,
		// The call works on a section from a start index forward (GetRange, RemoveRange).
		FormForwardSection = 1 << 27,
		// The call works on a section from a start index backward (LastIndexOf with a count).
		FormBackwardSection = 1 << 28,
		// The call is safe on a disposed object (a second Dispose, Close).
		CanBeUsedAfterDispose = 1 << 29,
	}
}
