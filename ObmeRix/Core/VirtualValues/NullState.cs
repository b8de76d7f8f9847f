/*
 * Null states of a value; Unknown is the first member, so it is the default.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public enum NullState
    {
        Unknown,
        NotNull,
        Null,
        PotentialNull
    }
}
