using System;

using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations {
	/// <summary>
	/// Bit 3 (value 8) is unused; IsGetterNonImmutableState takes bit 4.
	/// </summary>
	[Flags]
	public enum PropertyFlags : long {
		None = 0,
		/// <summary>
		/// Here NotLookToSubclass is 1, unlike ArgFlags and MethodFlags, where the same name is 8.
		/// </summary>
		NotLookToSubclass = 1,
		AllowReassignment = 1 << 1,
		IsNotTrivial = 1 << 2,
		// The getter of the property has a non immutable state, but itself the property has an immutable state.
		IsGetterNonImmutableState = 1 << 4,
		IsCrossThreadDependent = 1 << 5,
		SqlInjectionTarget = 1 << 6,
		TaintedDataSource = 1 << 7,
		ObjectDependentTaintedStatus = 1 << 8,
		PathTraversalTarget = 1 << 9,
		XSSInjectionTarget = 1 << 10,
		PropertyToObjectTaintRelation = 1 << 11,
		InsecureDeserializationTarget = 1 << 12,
		WeakTLSTarget = 1 << 13,
		CommandInjectionTarget = 1 << 14,
		SSRFTarget = 1 << 15,
		MessageForLog = 1 << 16,
		LdapInjectionTaget = 1 << 17,
		UsedAsSessionExpirationTime = 1 << 18,
		ReturnsPossibleSensitiveData = 1 << 19,
		ExposesSensitiveData = 1 << 20,
		XPathInjectionTarget = 1 << 21,
		OpenRedirectTaget = 1 << 22,
		ConfigurationAttackTarget = 1 << 23,
		CookieInjectionTarget = 1 << 24,
		// The flags the user annotations name.
		AnnotationsTransferToCallerAtAssigning = 1 << 25,
		FilePath = 1 << 26,
		LogInjectionTarget = 1 << 27,
		NoSqlInjectionTarget = 1 << 28,
		ReDoSTarget = 1 << 29,
		TransferAnnotationsDependsOnCaller = 1 << 30,
		ZipSlipTarget = 1 << 3,
		// The property may be read on a disposed object.
		CanBeUsedAfterDispose = 1L << 31,
		// The property is true once its object is disposed (IsDisposed).
		TrueIfCallerDisposed = 1L << 32,
	}
}
