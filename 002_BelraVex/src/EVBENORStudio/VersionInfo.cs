/*
 * Version strings held as constants; ShortCurrent is the first two components of Current.
 */
namespace BelraVex.ObmeRix
{
    static class VersionInfo
    {
        public const string Current = "7.20.63382.3731";
        public const string ShortCurrent = "7.20";
    }
}
