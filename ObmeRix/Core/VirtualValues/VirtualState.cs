/*
 * States of a virtual value; Unknown is the first member, so it is the default.
 */
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public enum VirtualState
    {
        Unknown,
        Set,
        NullCondition,
        Empty,
    }
}
