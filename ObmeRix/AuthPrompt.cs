using System.Runtime.InteropServices;
using System.Text;


namespace BelraVex.ObmeRix
{

    //http://www.pinvoke.net/default.aspx/credui/CREDUI_INFO.html
    //http://www.pinvoke.net/default.aspx/credui.CredUIPromptForCredentials
    //http://msdn.microsoft.com/en-us/library/windows/desktop/hh446521%28v=vs.85%29.aspx
    public class AuthPrompt
    {
        public struct CREDUI_INFO
        {
            public int cbSize;
            public System.IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public System.IntPtr hbmBanner;
        }

        //  http://msdn.microsoft.com/en-us/library/aa374647(VS.85).aspx
        [DllImport("credui", CharSet = CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO creditUR,
                                                                           string targetName,
                                                                           System.IntPtr reserved1,
                                                                           int iError,
                                                                           System.Text.StringBuilder userName,
                                                                           int maxUserName,
                                                                           System.Text.StringBuilder password,
                                                                           int maxPassword,
                                                                           [MarshalAs(UnmanagedType.Bool)] ref bool pfSave,
                                                                           CREDUI_FLAGS flags);

        /// <summary>
        /// Holds whatever the buffer had after the last prompt, even when that prompt failed or was
        /// cancelled.
        /// </summary>
        string _user;
        public string User
        {
            get { return _user; }
        }
        string _unsecurePassword;
        public string UnsecurePassword
        {
            get { return _unsecurePassword; }
        }

        string serverName;

        public AuthPrompt(string serverName)
        {
            this.serverName = serverName;
        }

        //Wincred.h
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
        }
        
        // http://stackoverflow.com/questions/12642530/strings-and-memory-management-in-net-why-is-securestring-more-secure
        //	The only way to be truly secure against a technical knowledgeable attacker is to avoid storing the secret in managed memory, 
        //  in which case you would probably use SecureString - by avoiding a string, 
        //  you avoid the possibility to have your secret paged, be part of a core-dump, 
        //  etc... it's not 100% certain because you can't lock every page, 
        //  but you can lock the most common attack vectors like a core dump for example 
        //  (SQLServer uses this to avoid your secrets being included in a crash dump).
        //	SecureString in turn will allocate an unmanaged buffer that is encrypted to make it harder to extract your secret, 
        //  but it relies on a secret stored in your process to encrypt that string, 
        //  which a true attacker could get to as well, defeating the purpose entirely 
        //  (except this means they need admin to get it from another process, because of userland protection - 
        //  if someone has admin, they already own the machine at which point you 've lost that game anyway, 
        //  this does however protect you against XSS leaking your password). 
        //  The more secure option if you're using this on a server is to have SecureString back against SQLServers 
        //  new secure storage, or DPAPI with LocalMachine store.

        public bool PromptForPassword()
        {
            StringBuilder passw;
            StringBuilder uname;

            passw = new StringBuilder(100);
            uname = new StringBuilder(100);
            CREDUI_INFO credui;

            credui = new CREDUI_INFO();
            // The API checks cbSize against the struct layout, so it is computed from the
            // marshaled size, not by hand.
            credui.cbSize = Marshal.SizeOf(credui);
            bool save = false;

            // Always shows the dialog, never stores the entry, and treats the target as a generic
            // credential and not a domain login.
            CREDUI_FLAGS credFlags = CREDUI_FLAGS.DO_NOT_PERSIST | CREDUI_FLAGS.ALWAYS_SHOW_UI | CREDUI_FLAGS.GENERIC_CREDENTIALS;

            // The 100-character limits are passed to the API as the buffer sizes; the builders
            // are created with the same capacity.
            CredUIReturnCodes result = CredUIPromptForCredentials(ref credui,
                                                                  serverName,   // Target serverName
                                                                  System.IntPtr.Zero,     // Reserved
                                                                  0,            // iError
                                                                  uname,
                                                                  100,          // Max username
                                                                  passw,
                                                                  100,          // max pasw
                                                                  ref save,
                                                                  credFlags);
            _user = uname.ToString();
            _unsecurePassword = passw.ToString();


            // Only NO_ERROR counts as success; cancel and all other codes return false.
            return result == CredUIReturnCodes.NO_ERROR;
        }

    }
}
