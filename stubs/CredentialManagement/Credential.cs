// Stands in for CredentialManagement.Credential (a wrapper of the Windows credential store, not served):
// a credential kept under its target name, here in a file of the user's application data folder,
// the password protected for the current user (ProtectedData).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CredentialManagement
{
    public class Credential : IDisposable
    {
        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public Credential() { }

        public Credential(string username, string password, string target)
        {
            Username = username;
            Password = password;
            Target = target;
        }

        private string FilePath
        {
            get
            {
                var name = Convert.ToBase64String(Encoding.UTF8.GetBytes(Target ?? string.Empty)).Replace('/', '_');
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManagement", name);
            }
        }

        public bool Save()
        {
            if (string.IsNullOrEmpty(Target))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(Password ?? string.Empty), null, DataProtectionScope.CurrentUser);
            File.WriteAllLines(FilePath, new[] { Username ?? string.Empty, Convert.ToBase64String(secret) });
            return true;
        }

        public bool Load()
        {
            if (string.IsNullOrEmpty(Target) || !File.Exists(FilePath))
                return false;
            var lines = File.ReadAllLines(FilePath);
            if (lines.Length < 2)
                return false;
            Username = lines[0];
            Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(lines[1]), null, DataProtectionScope.CurrentUser));
            return true;
        }

        public bool Exists() => !string.IsNullOrEmpty(Target) && File.Exists(FilePath);

        public bool Delete()
        {
            if (!Exists())
                return false;
            File.Delete(FilePath);
            return true;
        }

        public void Dispose() { }
    }
}
