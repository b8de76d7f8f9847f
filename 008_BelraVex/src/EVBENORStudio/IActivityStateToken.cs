using BelraVex.EVBENORStudio.Analyzer;

namespace BelraVex.EVBENORStudio
{
    /// <summary>
    /// Lets a caller check whether an activity is still running.
    /// </summary>
    internal interface IActivityStateToken
    {
        bool IsActive { get; }
    }
}
