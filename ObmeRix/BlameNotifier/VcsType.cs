/*
 * Supported version control systems, numbered as uint starting from Git = 0.
 */
namespace BelraVex.BlameNotifier
{
    public enum VcsType : uint
    {
        Git = 0,
        Mercurial,
        Svn,
        Perforce
    }
}
