/*
 * Reads the AuthToken header of the current OperationContext, returning the default value when
 * that header is absent.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.CrossCutting;

namespace Mimedor.BralaVo.Agent.Utils
{
    public class TokenAccessUtil
    {
        public static string GetAuthToken()
        {
            var authToken = OperationContext.Headers.GetValueOrDefault("AuthToken");
            return authToken;
        }
    }
}
