/*
 * Copies caller identity from OperationContext.Headers onto each outgoing request. An AuthToken
 * value becomes an Authorization header of the form "Bearer <token>", X-Organization-Id is passed
 * through unchanged, and absent keys add nothing.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Mimedor.BralaVo.Packaging.HttpClients;
using Mimedor.BralaVo.CrossCutting;

namespace Mimedor.BralaVo.Agent.Services
{
    public class TokenHttpProxyInterceptor : IHttpProxyInterceptor
    {
        public void BeforeRequest(HttpRequestMessage request)
        {
            if(OperationContext.Headers.TryGetValue("AuthToken", out var authToken))
            {
                request.Headers.Add("Authorization", new AuthenticationHeaderValue("Bearer", authToken).ToString());
            }
            if (OperationContext.Headers.TryGetValue("X-Organization-Id", out var organizationId))
            {
                request.Headers.Add("X-Organization-Id", organizationId);
            }
        }
    }
}
