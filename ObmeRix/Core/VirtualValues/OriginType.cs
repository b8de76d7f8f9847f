/*
 * Lists the kinds of origin that IVirtualValue.AppendOrigin takes with a syntax node when a value
 * records where it came from.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Values are implicit and count up from Undefined at zero, so Local is 1 and Parameter is 2.
    /// </summary>
    public enum OriginType
    {
        /// <summary>
        /// Undefined is first, so default(OriginType) is Undefined.
        /// </summary>
        Undefined,
        Local,
        Parameter,
        Field,
        Property,
        Invocation,
        WeakReferenceTarget,
        HasToBeUsed,
        DefaultNullValue,
        AsCast,
        TaintedObject,
        BoolToReferenceRelation,
        SensitiveData,
        BoolToVariableRelation,
        ReferenceToVariableRelation,
        IntegersRelation,
        AssignedValToConditionRelation,
        RelationOfRefsAnnotation,
        Value,
        ConcatenationWithoutSeparator,
        VulnerableRegexPattern,
        UnityObjectDestroyAnnotation,
        TaintedDataSource,
        SensitiveDataSource,
        FilePath,
        HasBeenReset,
        CollectionReferenceTransfered,
        /// <summary>
        /// NotDisposed is last, with value 27; adding members after it keeps every existing number.
        /// </summary>
        NotDisposed
    }
}
