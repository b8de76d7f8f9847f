/*
 * Shows the Windows credentials dialog for the server name given at construction and keeps what
 * the user typed. PromptForPassword has CredUIPromptForCredentials fill two 100-character buffers,
 * copies them into User and UnsecurePassword, and returns true only when the call reports
 * NO_ERROR. Until PromptForPassword has run, both properties return null.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace BelraVex.ObmeRix
{
    public class AuthPrompt
    {
        [DllImport("credui", CharSet = CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIPromptForCredentials(
            ref CREDUI_INFO creditUR,
            string targetName,
            System.IntPtr reserved1,
            int iError,
            StringBuilder userName,
            int maxUserName,
            StringBuilder password,
            int maxPassword,
            [MarshalAs(UnmanagedType.Bool)] ref bool pfSave,
            CREDUI_FLAGS flags);

        private string _user;
        private string _unsecurePassword;
        private string serverName;

        public bool PromptForPassword()
        {
            var targetName = new StringBuilder(100);
            var userName = new StringBuilder(100);
            var credUI = new CREDUI_INFO();
            // The API reads cbSize to learn the struct's size; the other fields stay at their
            // defaults, so no parent window, message text, caption or banner is passed.
            credUI.cbSize = Marshal.SizeOf(credUI);
            var save = false;
            // The dialog doesn't store the credentials, shows even when stored ones exist, and
            // asks for generic rather than domain credentials.
            const CREDUI_FLAGS flags =
                CREDUI_FLAGS.DO_NOT_PERSIST |
                CREDUI_FLAGS.ALWAYS_SHOW_UI |
                CREDUI_FLAGS.GENERIC_CREDENTIALS;

            // The buffer named targetName sits in the password position and receives the password;
            // both capacities of 100 match the buffers' initial capacities.
            var result = CredUIPromptForCredentials(ref credUI, serverName, System.IntPtr.Zero, 0, userName, 100, targetName, 100, ref save, flags);

            // Both buffers are copied whatever the result, so a cancelled or failed prompt still
            // overwrites any earlier User and UnsecurePassword.
            _user = userName.ToString();
            _unsecurePassword = targetName.ToString();

            return result == CredUIReturnCodes.NO_ERROR;
        }

        public string User { get { return _user; } }
        public string UnsecurePassword { get { return _unsecurePassword; } }

        public AuthPrompt(string serverName)
        {
            this.serverName = serverName;
        }

#pragma warning disable CS0169

        [System.Flags]
        private enum CREDUI_FLAGS
        {
            INCORRECT_PASSWORD = 0x1,
            DO_NOT_PERSIST = 0x2,
            REQUEST_ADMINISTRATOR = 0x4,
            EXCLUDE_CERTIFICATES = 0x8,
            REQUIRE_CERTIFICATE = 0x10,
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            REQUIRE_SMARTCARD = 0x100,
            PASSWORD_ONLY_OK = 0x200,
            VALIDATE_USERNAME = 0x400,
            COMPLETE_USERNAME = 0x800,
            PERSIST = 0x1000,
            SERVER_CREDENTIAL = 0x4000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000
        }

        public struct CREDUI_INFO
        {
            public int cbSize;
            public System.IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public System.IntPtr hbmBanner;
        }

        public enum CredUIReturnCodes
        {
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004
        };
        #pragma warning restore CS0169
    }
}
