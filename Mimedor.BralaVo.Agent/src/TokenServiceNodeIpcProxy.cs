/*
 * Lets a Node IPC caller set a token on the token service. Invoke reads the method name,
 * parameters and headers from the dynamic input, stores the headers in AsyncAwaitOperationContext
 * and routes "Set" to an adapter that deserializes the token and awaits the service. The empty
 * result is wrapped in OperationResult and serialized with camel-case names; any failure,
 * including an unknown method name, is rethrown as SerializableException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Unity;
using Unity;

namespace Mimedor.BralaVo.Agent
{
    public class TokenServiceNodeIpcProxy : IInvokable
    {
        private readonly ITokenService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public TokenServiceNodeIpcProxy()
        {
            _appService = UnityConfig.GetConfiguredContainer().Resolve<ITokenService>();
            _jsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        }

        public async Task<object> Invoke(dynamic input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)input.methodName;
                // Each parameter must be a string or null; any other element type makes the cast
                // throw.
                var methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<dynamic>)input.headers).ToDictionary(x => (string)x.name, x => (string)x.value));
                switch (methodName)
                {
                    case "Set":
                        return JsonConvert.SerializeObject(new OperationResult<object>(await Set(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    default:
                        throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception ex)
            {
                throw new SerializableException(ex);
            }
        }

        private async Task<object> Set(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The token arrives as JSON, so the parameter "abc" with its quotes yields abc, while
            // unquoted abc fails to parse; an empty parameter array makes index 0 throw, and
            // Invoke wraps that.
            await _appService.Set(
                token: Deserialize<string>(methodParameters[0]),
                cancellationToken: cancellationToken);
            // Set has no result, so null is returned and Invoke still wraps it in an
            // OperationResult.
            return default;
        }

        private T Deserialize<T>(string serializedString)
        {
            // A null parameter passes a null token to the service rather than failing to parse.
            if (serializedString == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
