using System.Diagnostics.CodeAnalysis;


namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Values are implicit, so inserting or reordering members renumbers every member after that
    /// point.
    /// </summary>
    public enum UtilizationEventType
    {
        Dereference,
        OutOfBoundsIndex,
        Division,
        ComparedToZero,
        FormatPattern,
        RegexPattern,
        PositiveExpected,
        NonNegativeExpected,
        FilePathExpected,
        PotentialNullThrow,
        ExplisitCast,
        NotNullArgumentExpected,
        AwaitedOnNullOrPotentialNull,
        NegativeSizeArrayCreation,
        ModifyingCollectionDuringIteration,
        EmptyCollectionException,
        IndexGreaterThanCollectionCountException,
        IndexGreaterThanOrEqualCollectionCountException,
        InvalidSectionExceptionArgument,
        // The value is the result of a deferred (lazy) LINQ call; Site is that call.
        LazyLinqCallResult,
        // The lazy LINQ result was run: enumerated, or handed to a call that runs it.
        LazyLinqExecuted,
        // The object is disposed here: its later uses may come after its Dispose.
        PotentiallyDisposed,
        // The object is used while it may already be disposed.
        UsedAfterDispose,
        // A UnityEngine.Object is dereferenced (a member of it is called or read).
        UnityObjectDereference,
        /// <summary>
        /// Members from here to ZipSlipTarget carry TaintAnalysisAnnotation; the members above this
        /// one and the arithmetic events after it carry no attribute.
        /// </summary>
        [TaintAnalysisAnnotation]
        SQLInjectionTarget,
        [TaintAnalysisAnnotation]
        PathTraversalTarget,
        [TaintAnalysisAnnotation]
        XSSInjectionTarget,
        [TaintAnalysisAnnotation]
        InsecureDeserializationTarget,
        [TaintAnalysisAnnotation]
        UsedAsTLSProtocol,
        [TaintAnalysisAnnotation]
        XMLParser,
        [TaintAnalysisAnnotation]
        XMLSourceToParse,
        [TaintAnalysisAnnotation]
        DataParsedViaParserVulnerableToXXE,
        [TaintAnalysisAnnotation]
        DataParsedViaParserVulnerableToXEE,
        [TaintAnalysisAnnotation]
        CommandInjectionTarget,
        [TaintAnalysisAnnotation]
        UsedAsSessionExpirationTime,
        [TaintAnalysisAnnotation]
        SSRFTarget,
        [TaintAnalysisAnnotation]
        UsedForLogMessage,
        [TaintAnalysisAnnotation]
        LDAPInjectionTarget,
        [TaintAnalysisAnnotation]
        SensitiveDataExposed,
        [TaintAnalysisAnnotation]
        XPathInjectionTarget,
        [TaintAnalysisAnnotation]
        OpenRedirectTarget,
        [TaintAnalysisAnnotation]
        ConfigurationAttackTarget,
        [TaintAnalysisAnnotation]
        CookieInjectionTarget,
        [TaintAnalysisAnnotation]
        ParsedByVulnerableRegex,
        [TaintAnalysisAnnotation]
        NoSQLInjectionTarget,
        [TaintAnalysisAnnotation]
        ZipSlipTarget,
        ArithmeticOverflow,
        ArithmeticUnderflow,
    }
}
