/*
 * For each of three credential-mode command-line arguments (username, serial number and settings),
 * pairs a one-character short name with a long name.
 */
namespace BelraVex.ObmeRix
{
    internal static class CredentialsModeArgumentNames
    {
        internal const char UsernameShortName = 'u';
        internal const string Username = "username";

        internal const char SerialNumberShortName = 'n';
        internal const string SerialNumber = "serialNumber";

        internal const char SettingsShortName = 's';
        internal const string Settings = "settings";
    }
}
