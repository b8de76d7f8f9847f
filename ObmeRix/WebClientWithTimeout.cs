/*
 * WebClient subclass that applies one timeout, fixed in the constructor, to every request it
 * creates by overriding GetWebRequest.
 */
using System;
using System.Net;

namespace BelraVex.ObmeRix {
    internal class WebClientWithTimeout : WebClient {

        private readonly int _timeout;

        protected override WebRequest GetWebRequest(Uri uri) {
            WebRequest webRequest = base.GetWebRequest(uri);
            // WebRequest.Timeout is measured in milliseconds.
            webRequest.Timeout = _timeout;
            return webRequest;
        }

        public WebClientWithTimeout(int timeout) {
            _timeout = timeout;
        }
    }

}
