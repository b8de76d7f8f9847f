/*
 * Degrees of whether an object is of a given type, from IsType to NotType, plus Empty.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public enum ObjectTypeInfo
    {
        IsType,
        Possible,
        Unknown,
        Empty,
        PossibleNot,
        NotType
    }
}
