/*
 * Connects dynamic IPC calls to an ISearchMetadataService resolved from the Unity container.
 * Invoke reads a method name, string parameters and name/value header pairs from the dynamic
 * input, and stores the headers through AsyncAwaitOperationContext. It then dispatches by name to
 * a private wrapper, which deserializes its JSON-string parameters and awaits the service. Invoke
 * wraps the result in ArgumentHolder and returns it as a camel-cased JSON string, and any failure
 * is rethrown as SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Unity;

namespace Mimedor.BralaVo.Agent
{
    public class SearchMetadataServiceNodeIpcProxy : IInvokable
    {
        private readonly ISearchMetadataService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public SearchMetadataServiceNodeIpcProxy()
        {
            // The service is resolved once, here, and every call made through this proxy instance
            // reuses it.
            _appService = Unity.UnityConfig.GetConfiguredContainer().Resolve<ISearchMetadataService>();
            // Serialized property names become camel case, so a property named SearchText is
            // written as searchText.
            _jsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        }

        public async Task<object> Invoke(dynamic input, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)input.methodName;
                // Every parameter must be a string holding JSON text that is decoded later by
                // Deserialize; a non-string element fails this cast and ends up in the catch
                // below.
                var methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();
                
                // Set custom headers
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)input.headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));
                
                // Case labels come from nameof, so an incoming name must match a private method's
                // name exactly, including letter case.
                switch (methodName)
                {
                  case nameof(LoadCurrentSolutionMetadata):
                        // The awaited result is wrapped in ArgumentHolder and serialized, so
                        // callers receive a JSON string rather than the object itself.
                        return JsonConvert.SerializeObject(new ArgumentHolder<object>(await LoadCurrentSolutionMetadata(methodParameters, cancellationToken)), _jsonSerializerSettings);
                  case nameof(ClearCache):
                        return JsonConvert.SerializeObject(new ArgumentHolder<object>(await ClearCache(methodParameters, cancellationToken)), _jsonSerializerSettings);
                  case nameof(SearchMetadata):
                        return JsonConvert.SerializeObject(new ArgumentHolder<object>(await SearchMetadata(methodParameters, cancellationToken)), _jsonSerializerSettings);
                  case nameof(FindUsagesOfType):
                        return JsonConvert.SerializeObject(new ArgumentHolder<object>(await FindUsagesOfType(methodParameters, cancellationToken)), _jsonSerializerSettings);
                default:
                    throw new Exception($"Unknown method: {methodName}");
                }
            }
            catch (Exception ex)
            {
                // Both service failures and the unknown-method exception arrive here and are
                // rethrown wrapped.
                throw new SerializableException(ex);
            }
        }
        private async Task<object> SearchMetadata(
            string[] methodParameters,
            System.Threading.CancellationToken cancellationToken)
        {
            // Position 0 is searchText; an empty parameter array throws before the service is
            // called.
            var result = await _appService.SearchMetadata(
                searchText: Deserialize<string>(methodParameters[0]),
                cancellationToken: cancellationToken);


            return result;
        }
        private async Task<object> LoadCurrentSolutionMetadata(
            string[] methodParameters,
            System.Threading.CancellationToken cancellationToken)
        {
            // The incoming parameters are not read by this method.
            var result = await _appService.LoadCurrentSolutionMetadata(default(System.Threading.CancellationToken));


            return result;
        }
        private async Task<object> ClearCache(
            string[] methodParameters,
            System.Threading.CancellationToken cancellationToken)
        {
            await _appService.ClearCache(default(System.Threading.CancellationToken));

            // The service call returns no value, so null is what gets wrapped and serialized.
            return null;
        }
        private async Task<object> FindUsagesOfType(
            string[] methodParameters,
            System.Threading.CancellationToken cancellationToken)
        {
            // Position 0 is typeId and position 1 is filterText; fewer than two parameters
            // throws before the service is called.
            var result = await _appService.FindUsagesOfType(
                typeId: Deserialize<string>(methodParameters[0]),
                filterText: Deserialize<string>(methodParameters[1]),
                cancellationToken: cancellationToken);


            return result;
        }
        private T Deserialize<T>(string serializedString)
        {
            // A null parameter yields default(T), such as null for string, without calling
            // Json.NET; otherwise the JSON text "\"abc\"" deserializes to abc.
            if (serializedString == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
