using System;
using System.Net;
using CredentialManagement;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The state of one request through an authenticating proxy (the update check,
    /// ProcessingEngine.LoadSiteFile): the proxy found for the address, the credentials for it from
    /// the credential store or from the user, and whether the request is done.
    /// </summary>
    internal sealed class ProxyWithAuthenticationData : IDisposable
    {
        private const string TargetPrefix = "EVBENOR-Studio proxy ";

        public bool RequestProcessed { get; set; }
        public bool CredentialsFromStoreObtained { get; set; }
        public bool NeedToSaveCredentials { get; set; }
        public Uri ProxyUri { get; set; }
        public Credential CredentialInStore { get; private set; } = new Credential();

        /// <summary>
        /// Called after a 407 reply: finds the proxy of the address; takes the credentials stored
        /// for it the first time, else asks the user (askUser, then the credentials prompt), to be
        /// saved once the request succeeds. Returns whether to try again; when not, the request
        /// is done.
        /// </summary>
        public bool HandleProxy(Uri address, Func<bool> askUser)
        {
            Uri proxy = WebRequest.GetSystemWebProxy().GetProxy(address);
            if (proxy == null || proxy == address)
            {
                RequestProcessed = true;
                return false;
            }

            ProxyUri = proxy;
            CredentialInStore = new Credential { Target = TargetPrefix + proxy.Host };
            if (!CredentialsFromStoreObtained && CredentialInStore.Load())
            {
                CredentialsFromStoreObtained = true;
                return true;
            }

            var prompt = new AuthPrompt(proxy.Host);
            if (askUser() && prompt.PromptForPassword())
            {
                CredentialInStore.Username = prompt.User;
                CredentialInStore.Password = prompt.UnsecurePassword;
                NeedToSaveCredentials = true;
                return true;
            }

            RequestProcessed = true;
            return false;
        }

        /// <summary>Stored credentials the proxy refused: deleted, and the store is asked no more.</summary>
        public void DeleteAndResetState()
        {
            CredentialInStore.Delete();
            CredentialInStore = new Credential();
            NeedToSaveCredentials = false;
        }

        public void Dispose()
        {
            CredentialInStore.Dispose();
        }
    }
}
