/*
 * Perforce details: string.Empty as the metadata folder name, the OS-dependent p4 executable name,
 * and VcsType.Perforce.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class PerforceInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => string.Empty;

        public string UtilName => EnvironmentUtils.GetOSDependentExecutableName("p4");

        public VcsType Vcs => VcsType.Perforce;
    }
}
