/*
 * Forwards calls that arrive over IPC to a common lookup service resolved from the Unity
 * container. Invoke reads the method name, the string parameters and the name/value headers from a
 * dynamic input object, and stores the headers in AsyncAwaitOperationContext before it dispatches.
 * LookupProjectTypes is the only method it accepts, and its result comes back as camelCase JSON of
 * the form {"result": ...}. Any error, including an unrecognized name, is rethrown as a
 * SerializableException.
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
    public class CommonLookupServiceNodeIpcProxy : IInvokable
    {
        private readonly ICommonLookupService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        public CommonLookupServiceNodeIpcProxy()
        {
            // The service is resolved once for each proxy instance.
            _appService = global::Unity.UnityContainerExtensions.Resolve<ICommonLookupService>(Mimedor.BralaVo.Agent.Unity.UnityConfig.GetConfiguredContainer());
        }

        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                string methodName = (string)((dynamic)input).methodName;
                string[] methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string)x).ToArray();
                // A duplicate header name makes ToDictionary throw, and the catch below wraps that
                // exception.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)((dynamic)input).headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));
                
                switch (methodName)
                {
                    case "LookupProjectTypes":
                        return JsonConvert.SerializeObject(new { result = await LookupProjectTypes(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                }

                // Execution reaches this line only when no case matched the name.
                throw new Exception("Unknown method: " + methodName );
            }
            catch (Exception ex)
            {
                throw new SerializableException(ex);
            }
        }

        private async Task<object> LookupProjectTypes(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The method reads none of its parameters.
            var result = await _appService.LookupProjectTypes(CancellationToken.None);
            return result;
        }

        private T Deserialize<T>(string serializedString)
        {
            // A null input yields default(T) without calling JsonConvert.
            if (serializedString == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(serializedString);
        }

    }
}
