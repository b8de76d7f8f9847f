/*
 * Attributes describing a method's return value. Names shared with the other annotation enums,
 * such as FilePath, are separate values here.
 */
using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public enum ReturnsAttribute
    {
        AlwaysTaint,
        NotApplyToChildClass,
        TransferAnnotationsFromCaller,
        NotNull,
        FilePath,
        SensitiveData
    }
}
