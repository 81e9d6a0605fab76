/*
 * Handles a call that arrives as a dynamic object with a method name, a list of string parameters
 * and a list of name/value headers, and forwards it to an asset repository service taken from the
 * Unity container. Invoke stores the headers in AsyncAwaitOperationContext, picks a handler by
 * method name, awaits it and returns the result as a camelCase JSON string of the form {"result":
 * ...}. Handlers turn their JSON string parameters into typed arguments with Deserialize. Any
 * failure, including an unknown method name, leaves Invoke as a SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.AssetRepositoryService;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Newtonsoft.Json;

namespace Mimedor.BralaVo.Agent
{
    public class AssetRepositoryServiceNodeIpcProxy : IInvokable
    {
        private readonly IAssetRepositoryService _appService;
        /// <summary>
        /// Makes the PascalCase properties of returned objects appear in camelCase in the JSON that
        /// callers receive.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        public AssetRepositoryServiceNodeIpcProxy()
        {
            // The service is resolved once, when the proxy is built, from the configured
            // container.
            _appService = global::Unity.UnityContainerExtensions.Resolve<IAssetRepositoryService>(Mimedor.BralaVo.Agent.Unity.UnityConfig.GetConfiguredContainer());
        }

        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                // Members are read through dynamic, so a missing member or a wrong type fails only
                // at run time, and the catch below wraps that failure.
                string methodName = (string)((dynamic)input).methodName;
                // Each parameter must be a string or null, because the cast throws on any other
                // type.
                string[] methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string)x).ToArray();
                // Headers are stored before dispatch so that the awaited service call can see
                // them; a repeated header name makes ToDictionary throw.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)((dynamic)input).headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));
                
                switch (methodName)
                {
                    case "GetRepositories":
                        // A null result still serializes as {"result":null}.
                        return JsonConvert.SerializeObject(new { result = await GetRepositories(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "UpdateRepositories":
                        return JsonConvert.SerializeObject(new { result = await UpdateRepositories(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "WatchRepositories":
                        return JsonConvert.SerializeObject(new { result = await WatchRepositories(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                }

                throw new Exception("Unknown method: " + methodName );
            }
            catch (Exception ex)
            {
                throw new SerializableException(ex);
            }
        }

        private async Task<object> GetRepositories(string[] methodParameters, CancellationToken cancellationToken)
        {
            var result = await _appService.GetRepositories(CancellationToken.None);
            return result;
        }

        private async Task<object> UpdateRepositories(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The first parameter must hold a JSON array of DTOs. A null string gives a null list,
            // and an empty parameter array throws, which Invoke then wraps.
            var result = await _appService.UpdateRepositories(Deserialize<List<AssetRepositoryDTO>>(methodParameters[0]), cancellationToken);
            return result;
        }

        private async Task<object> WatchRepositories(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.WatchRepositories(CancellationToken.None);
            // No value comes back from the service, so callers receive {"result":null}.
            return null;
        }

        private T Deserialize<T>(string serializedString)
        {
            // A null string returns default(T) and is never passed to JsonConvert.
            if (serializedString == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(serializedString);
        }

    }
}
