/*
 * Contract for objects that expose, through a read-only flag, whether they are blocked.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
    public interface IBlockable
    {
        bool IsBlocked { get; }
    }
}
