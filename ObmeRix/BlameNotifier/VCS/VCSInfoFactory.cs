/*
 * Internal factory that maps a VcsType to a new IVersionControlSystemInfo for Git, Svn, Mercurial
 * or Perforce. Any other value throws NotImplementedException, and an undefined value prints as
 * empty quotes because Enum.GetName gives null for it.
 */
using System;

namespace BelraVex.BlameNotifier.VCS
{
    class VcsInfoFactory
    {
        public static IVersionControlSystemInfo GetInstance(VcsType vcs)
        {
            switch (vcs)
            {
                case VcsType.Git:
                    return new GitInfo();
                case VcsType.Svn:
                    return new SvnInfo();
                case VcsType.Mercurial:
                    return new MercurialInfo();
                case VcsType.Perforce:
                    return new PerforceInfo();
                default:
                    throw new NotImplementedException($@"Vcs type ""{Enum.GetName(typeof(VcsType), vcs)}"" not supported");
            }
        }
    }
}
