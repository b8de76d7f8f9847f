/*
 * Describes svn blame. Its regex takes an optional r before the revision number, then the user,
 * then a date split by slash, dash or dot.
 */
using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class SvnBlame : IBlameFormatProvider
    {
	    private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new SvnInfo());

	    public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

		public string CmdArgs => "blame -v -x -w";

        public string ExecCmd => string.Join(" ", VcsInfo.UtilName, CmdArgs);

        public string RegularExpression => "^\\s*(?'revision'r?\\d+)\\s+(?'user'\\w[\\w\\-.\\s]*)\\s(?'date'\\d{2,4}[\\/\\-\\.]\\d{2,4}[\\/\\-\\.]\\d{2,4})";
    }
}
