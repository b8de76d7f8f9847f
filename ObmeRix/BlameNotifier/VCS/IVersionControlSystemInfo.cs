/*
 * Tool name, metadata folder and VcsType that describe one version control system.
 */
namespace BelraVex.BlameNotifier.VCS
{
    public interface IVersionControlSystemInfo
    {
        string UtilName { get; }
        string MetadataDirName { get; }
        VcsType Vcs { get; }
    }
}
