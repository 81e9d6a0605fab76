using System;
using System.Net;

namespace Mimedor.BralaVo.Packaging.HttpClients
{
    /// <summary>
    /// Exception thrown by the client proxy when a remote exception occurs on the server.
    /// </summary>
    public class WebApiClientServiceProxyRemoteException : Exception
    {
        /// <summary>
        /// The HTTP status and reason phrase are kept beside the message so callers can branch on
        /// the status instead of parsing text.
        /// </summary>
        public WebApiClientServiceProxyRemoteException(HttpStatusCode httpStatusCode, string reasonPhrase, string message)
            : base(message)
        {
            HttpStatusCode = httpStatusCode;
            ReasonPhrase = reasonPhrase;
        }
    
        public string ReasonPhrase { get; }

        public HttpStatusCode HttpStatusCode { get; }
    }
}
