using System;

using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations {
	/// <summary>
	/// Backed by long because the flags run past 32 bits; the highest used is bit 38.
	/// </summary>
	[Flags]
	public enum ArgFlags : long {
		Skip = 1 << 0,
		Format = 1 << 1,
		Params = 1 << 2,
		NotLookToSubclass = 1 << 3,
		RefOrOut = 1 << 4,
		FilePath = 1 << 5,
		Positive = 1 << 6,
		Index = 1 << 7,
		NotNull = 1 << 8,
		Regex = 1 << 9,
		AssertCondition = 1 << 10,
		IgnoreNext = 1 << 11,
		SqlInjectionTarget = 1 << 12,
		ObjectInfector = 1 << 13,
		SQLIValidation = 1 << 14,
		ReturnValueInfector = 1 << 15,
		PathTraversalTarget = 1 << 16,
		PathTraversalValidation = 1 << 17,
		UnspecifiedValidation = 1 << 18,
		XSSInjectionTarget = 1 << 19,
		XSSIValidation = 1 << 20,
		ObjectCreationInfector = 1 << 21,
		InsecureDeserializationTarget = 1 << 22,
		TaintStateDependsOnObject = 1 << 23,
		WeakTLSTarget = 1 << 24,
		XMLSourceToParse = 1 << 25,
		TransferXmlSettingsToReturnValue = 1 << 26,
		CommandInjectionTarget = 1 << 27,
		SSRFTarget = 1 << 28,
		SSRFValidation = 1 << 29,
		MessageForLog = 1 << 30,
		/// <summary>
		/// From bit 31 up the shift needs 1L: int 1 &lt;&lt; 31 is negative and would set every
		/// upper bit once widened to long.
		/// </summary>
		LDAPITarget = 1L << 31,
		LDAPIValidation = 1L << 32,
		ExposesSensitiveData = 1L << 33,
		XPathInjectionTarget = 1L << 34,
		OpenRedirectTarget = 1L << 35,
		OpenRedirectValidation = 1L << 36,
		ConfigurationAttackTarget = 1L << 37,
		ConfigurationAttackValidation = 1L << 38,
		CookieInjectionTarget = 1L << 39,
		// The flags the user annotations name.
		None = 0,
		AnnotationsTransferToReturnValue = 1L << 40,
		CommandInjectionValidation = 1L << 41,
		InsecureDeserializationValidation = 1L << 42,
		LogInjectionTarget = 1L << 43,
		LogInjectionValidation = 1L << 44,
		NoSQLInjectionTarget = 1L << 45,
		NoSQLInjectionValidation = 1L << 46,
		NotNullAfterMethodCall = 1L << 47,
		ReDoSTarget = 1L << 48,
		ReDosValidation = 1L << 49,
		XPathInjectionValidation = 1L << 50,
		ZipSlipTarget = 1L << 51,
		ZipSlipValidation = 1L << 52,
		// The call copies the data the object passed here holds at that moment.
		TargetObjectForSnapshot = 1L << 53,
		// The collection an index or section argument of the call refers to (else the caller).
		TargetCollection = 1L << 54,
		// An index that must be less than the collection's count (RemoveAt).
		ShouldBeLessThanCollectionCount = 1L << 55,
		// An index that may equal the collection's count (Insert).
		ShouldBeLessThanOrEqualCollectionCount = 1L << 56,
		// The number of elements of the section the call works on.
		WorkingSectionSize = 1L << 57,
		// A disposable object passed here is not disposed with the object created.
		PossibleResourceLeak = 1L << 58,
	}
}
