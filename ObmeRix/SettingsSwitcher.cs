namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Stands in for the user's settings while a rules configuration of the solution says to
    /// ignore them: the analysis then runs with the default settings (keeping the licence and the
    /// version), and RestoreSettings gives the user's settings back.
    /// </summary>
    public class SettingsSwitcher
    {
        private readonly ApplicationSettings _originalSettings;

        public SettingsSwitcher(ApplicationSettings originalSettings)
        {
            _originalSettings = originalSettings;
        }

        public ApplicationSettings GetModifiedSettings()
        {
            return new ApplicationSettings
            {
                UserName = _originalSettings.UserName,
                SerialNumber = _originalSettings.SerialNumber,
                Version = _originalSettings.Version
            };
        }

        public ApplicationSettings RestoreSettings()
        {
            return _originalSettings;
        }
    }
}
