/*
 * Lets a caller adjust each outgoing request before it is sent.
 */
using System.Net.Http;

namespace Mimedor.BralaVo.Packaging.HttpClients
{
    public interface IHttpProxyInterceptor
    {
        void BeforeRequest(HttpRequestMessage request);
    }
}
