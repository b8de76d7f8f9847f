/*
 * Small contracts for items that expose a numeric weight or a blocked flag.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
    public interface IWeighted
    {
        uint Weight { get; }
    }

    public interface IBlockable
    {
        bool IsBlocked { get; }
    }
}
