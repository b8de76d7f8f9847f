/*
 * Picks the blame-format provider for a VcsType and returns a new instance on each call; any other
 * value throws NotImplementedException.
 */
using System;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class BlameFormatFactory
    {
        public static IBlameFormatProvider GetInstance(VcsType vcs)
        {
            switch (vcs)
            {
                case VcsType.Git:
                    return new GitBlame();
                case VcsType.Svn:
                    return new SvnBlame();
                case VcsType.Mercurial:
                    return new MercurialBlame();
                case VcsType.Perforce:
                    return new PerforceBlame();
                default:
                    // Enum.GetName returns null for a value with no named member, so such a value
                    // prints as empty quotes.
                    throw new NotImplementedException($@"Blame type ""{Enum.GetName(typeof(VcsType), vcs)}"" not supported");
            }
        }
    }
}
