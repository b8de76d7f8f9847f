/*
 * Describes a blame command line and the regex that parses each line it prints.
 */
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public interface IBlameFormatProvider
    {
        IVersionControlSystemInfo VcsInfo { get; }
        string CmdArgs { get; }
        string ExecCmd { get; }
        string RegularExpression { get; }
    }
}
