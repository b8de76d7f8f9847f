/*
 * Kinds of contract a virtual value can carry; Undefined is the first member, so it is the
 * default.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public enum ContractType
    {
        Undefined,
        Expression,
        OwnerNotNull,
        Invocation,
        Explicit,
        Throw,
        Nonexplicit,
        ConstantIsNull
    }
}
