using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class PerforceBlame  : IBlameFormatProvider
    {
	    private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new PerforceInfo());

	    public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

		public string CmdArgs => "annotate -u";

        public string ExecCmd => string.Join(" ", VcsInfo.UtilName, CmdArgs);

        // example of regexp for the author of the line with number 5:
        // <12345: user 5: //depot/project/trunk/src/File.cs#53 - change 119449 (text)
		public string RegularExpression => "(?<=\\d\\:\\s)(?'user'\\S+)";
    }
}
