/*
 * Subversion details: the .svn metadata folder, the OS-dependent svn executable name, and
 * VcsType.Svn.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class SvnInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => ".svn";

        public string UtilName => EnvironmentUtils.GetOSDependentExecutableName("svn");

        public VcsType Vcs => VcsType.Svn;
    }
}
