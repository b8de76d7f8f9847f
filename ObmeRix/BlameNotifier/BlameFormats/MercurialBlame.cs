/*
 * Describes hg blame. Its regex reads the user, a numeric revision and a date split by slash, dash
 * or dot, in that order, up to a colon.
 */
using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class MercurialBlame : IBlameFormatProvider
    {
	    private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new MercurialInfo());

	    public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

		public string CmdArgs => "blame -w -u -d -q -n";

        public string ExecCmd => string.Join(" ", VcsInfo.UtilName, CmdArgs);

		public string RegularExpression =>
			"^\\s*(?'user'\\w[\\w\\-.\\s]*)\\s+(?'revision'\\d+)\\s+(?'date'\\d{2,4}[\\/\\-\\.]\\d{2,4}[\\/\\-\\.]\\d{2,4})\\s*:";
    }
}
