/*
 * Receives a loosely typed request with a method name, JSON-encoded string parameters and headers,
 * and routes it to the matching IIdeIntegrationService call. The service comes from the Unity
 * container. Invoke unpacks the request and hands the headers to AsyncAwaitOperationContext before
 * dispatching. Each private method then deserializes its own arguments by position. The awaited
 * result is returned as JSON under an Output property, and any failure leaves Invoke wrapped in a
 * SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CancellationToken = System.Threading.CancellationToken;

namespace Mimedor.BralaVo.Agent
{
    public class IdeIntegrationServiceNodeIpcProxy : IInvokable
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every call made on this instance.
        /// </summary>
        private readonly IIdeIntegrationService _appService;
        /// <summary>
        /// Camel-case naming covers both the envelope and the result, so responses read as
        /// {"output": ...} with camel-cased fields inside.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public IdeIntegrationServiceNodeIpcProxy()
        {
            _appService = global::Unity.UnityContainerExtensions.Resolve<IIdeIntegrationService>(UnityConfig.GetConfiguredContainer());
            _jsonSerializerSettings = new JsonSerializerSettings
                { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        }

        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)((dynamic)input).methodName;
                var methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string)x).ToArray();
                // Headers arrive as objects with name and value members. A repeated name makes
                // ToDictionary throw, and the catch below wraps that like any other error.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)((dynamic)input).headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));


                // Names are matched exactly and case-sensitively, and a null or unrecognized name
                // falls through to default.
                switch (methodName)
                {
                    case "TryOpenInVisualStudio":
                        return JsonConvert.SerializeObject(new { Output = await TryOpenInVisualStudio(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetRiderPath":
                        return JsonConvert.SerializeObject(new { Output = await GetRiderPath(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetVisualStudioInstances":
                        return JsonConvert.SerializeObject(new { Output = await GetVisualStudioInstances(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    default: throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception e)
            {
                throw new SerializableException(e);
            }
        }

        private async Task<Object> TryOpenInVisualStudio(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Only the first parameter is read. If the array is empty, the index throws and Invoke
            // wraps the exception.
            return await _appService.TryOpenInVisualStudio(this.Deserialize<Mimedor.BralaVo.Agent.Contracts.IdeIntegrationService.TryOpenInVisualStudioDto>(methodParameters[0]), cancellationToken);
        }

        private async Task<Object> GetRiderPath(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetRiderPath(cancellationToken: default);
        }

        private async Task<Object> GetVisualStudioInstances(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetVisualStudioInstances(cancellationToken: default);
        }

        /// <summary>
        /// A null string returns default(T) without calling the parser, so a missing reference-type
        /// argument arrives at the service as null.
        /// </summary>
        private T Deserialize<T>(string serializedString)
        {
            if (serializedString == null)
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
