/*
 * Mercurial details: the .hg metadata folder, the OS-dependent hg executable name, and
 * VcsType.Mercurial.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class MercurialInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => ".hg";

        public string UtilName => EnvironmentUtils.GetOSDependentExecutableName("hg");

        public VcsType Vcs => VcsType.Mercurial;
    }
}
