namespace BelraVex.ObmeRix
{
    #region Standard product version

    internal static class VersionInfo
    {
        public const string Current = "7.20.63382.3731";
        public const string ShortCurrent = "7.20";
    }

    #endregion
}
