/*
 * Lets a caller poll whether an activity is still active.
 */
using BelraVex.ObmeRix.Analyzer;

namespace BelraVex.ObmeRix
{
    internal interface IActivityStateToken
    {
        bool IsActive { get; }
    }
}
