/*
 * Git details: the .git metadata folder, the OS-dependent git executable name, and VcsType.Git.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class GitInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => ".git";

        public string UtilName => EnvironmentUtils.GetOSDependentExecutableName("git");

        public VcsType Vcs => VcsType.Git;
    }
}
