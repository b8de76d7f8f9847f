/*
 * Describes git blame: its arguments, the full command built from the tool name, and a regex that
 * captures revision, user and date from each output line.
 */
using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class GitBlame : IBlameFormatProvider
    {
	    private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new GitInfo());

	    public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

		public string CmdArgs => "blame -v -w --date=short";

        public string ExecCmd => string.Join(" ", VcsInfo.UtilName, CmdArgs);

        /// <summary>
        /// An optional leading ^ marks a boundary commit and is skipped before the revision group.
        /// </summary>
        public string RegularExpression =>
            "^\\s*(\\^)?(?'revision'\\w[\\w]*)\\s+(.[^\\(]+)?\\((?'user'\\w[\\w\\-\\@.\\s()\\:]*)\\s+(?'date'\\d{2,4}\\-\\d{2,4}\\-\\d{2,4})";
    }
}
