using BelraVex.EVBENORStudio.Analyzer.Rules.Base;

namespace BelraVex.EVBENORStudio.Core.VirtualValues
{
    public enum VirtualState
    {
        /// <summary>
        /// Unknown is first, so default(VirtualState) is Unknown.
        /// </summary>
        Unknown,
        Set,
        NullCondition,
        Empty,
    }
}
