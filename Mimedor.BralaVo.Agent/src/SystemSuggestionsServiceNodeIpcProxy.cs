/*
 * Exposes the system suggestions service to a Node IPC caller. Invoke reads a method name, string
 * parameters and headers from a dynamic input object, stores the headers in
 * AsyncAwaitOperationContext, then dispatches by name to a private adapter. Each adapter turns its
 * JSON-string parameters into typed arguments and awaits the service resolved from the Unity
 * container. The result is wrapped in OperationResult and serialized with camel-case property
 * names, and any exception, including an unknown method name, is rethrown as
 * SerializableException.
 */
using Mimedor.BralaVo.Agent.Contracts.SystemSuggestionsService;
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
    public class SystemSuggestionsServiceNodeIpcProxy : IInvokable
    {
        private readonly ISystemSuggestionsService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public SystemSuggestionsServiceNodeIpcProxy()
        {
            // The service is resolved once per proxy instance, so every call on this proxy uses
            // the same service object.
            _appService = UnityConfig.GetConfiguredContainer().Resolve<ISystemSuggestionsService>();
            _jsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        }

        public async Task<object> Invoke(dynamic input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)input.methodName;
                var methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();
                // Headers are set before dispatch so the service call runs with them; a duplicate
                // header name makes ToDictionary throw, which ends up as a SerializableException.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<dynamic>)input.headers).ToDictionary(x => (string)x.name, x => (string)x.value));
                switch (methodName)
                {
                    case "GetSuggestions":
                        return JsonConvert.SerializeObject(new OperationResult<object>(await GetSuggestions(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "ApplySuggestions":
                        return JsonConvert.SerializeObject(new OperationResult<object>(await ApplySuggestions(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    default:
                        throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception ex)
            {
                throw new SerializableException(ex);
            }
        }

        private async Task<object> GetSuggestions(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetSuggestions(cancellationToken: default);
        }

        private async Task<object> ApplySuggestions(string[] methodParameters, CancellationToken cancellationToken)
        {
            // An empty parameter array makes methodParameters[0] throw IndexOutOfRangeException,
            // which Invoke wraps.
            await _appService.ApplySuggestions(
                types: Deserialize<List<SystemSuggestionType>>(methodParameters[0]),
                cancellationToken: cancellationToken);
            // Returning null still yields a serialized OperationResult, so the caller gets a
            // result object with no value.
            return default;
        }

        private T Deserialize<T>(string serializedString)
        {
            // A null parameter gives default(T), null for the list, instead of a parse error;
            // deserialization uses default Json.NET settings, not the camel-case ones.
            if (serializedString == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
