/*
 * Accepts calls as dynamic input with a method name, JSON-text parameters and name/value headers.
 * It stores the headers in AsyncAwaitOperationContext, then picks a handler by name. The handler
 * decodes each parameter by position and calls the service resolved once from the Unity container.
 * The result is wrapped in a DTO and returned as camelCase JSON text. Any exception on the way,
 * including bad input shapes, leaves as a SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Unity;
using Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mimedor.BralaVo.Agent
{
    public class LocalSamplesServiceNodeIpcProxy : IInvokable
    {
        /// <summary>
        /// Resolved once in the constructor, so every call on this instance goes to the same
        /// service object.
        /// </summary>
        private readonly ILocalSamplesService _appService;
        /// <summary>
        /// Used only for outgoing results; incoming parameters are parsed by Deserialize with
        /// JsonConvert defaults.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public LocalSamplesServiceNodeIpcProxy()
        {
            _appService = UnityConfig.GetConfiguredContainer().Resolve<ILocalSamplesService>();
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
        }

        public async Task<object?> Invoke(dynamic input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)input!.methodName;
                // Each element is cast to string and stays JSON text until a handler decodes it by
                // position.
                var methodParameters = ((object[])input!.methodParameters!).Select(x => (string)x).ToArray();
                // Each header needs name and value members; a repeated name makes ToDictionary
                // throw, which the catch below wraps.
                var headers = ((IEnumerable<dynamic>)input.headers!).ToDictionary(x => (string)x.name!, y => (string)y.value!);
                // Headers are stored before the switch, so they are already set when the service
                // method runs.
                AsyncAwaitOperationContext.SetHeaders(headers!);
                switch (methodName)
                {
                    case "SearchSamples":
                        // Every case wraps its result in DTO<object?>, so callers get the same
                        // envelope even when the value is null.
                        return JsonConvert.SerializeObject(new DTO<object?>(await SearchSamples(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "GetSampleDetails":
                        return JsonConvert.SerializeObject(new DTO<object?>(await GetSampleDetails(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "CreateSample":
                        return JsonConvert.SerializeObject(new DTO<object?>(await CreateSample(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "PackageSolutionAsSample":
                        return JsonConvert.SerializeObject(new DTO<object?>(await PackageSolutionAsSample(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "GetSampleSpecifcation":
                        return JsonConvert.SerializeObject(new DTO<object?>(await GetSampleSpecifcation(methodParameters, cancellationToken)), _jsonSerializerSettings);

                    default:
                        // Method names must match exactly, including case; anything else ends here
                        // and is wrapped below.
                        throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception e)
            {
                // Cast failures, missing array positions and service errors all leave as
                // SerializableException.
                throw new SerializableException(e);
            }
        }

        private async Task<object?> SearchSamples(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Needs at least six parameters in this order; with only five, methodParameters[5]
            // throws IndexOutOfRangeException.
            return await _appService.SearchSamples(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<string>(methodParameters[2]), Deserialize<bool>(methodParameters[3]), Deserialize<bool>(methodParameters[4]), Deserialize<PagedSearchCriteriaDTO>(methodParameters[5]), cancellationToken);
        }
        private async Task<object?> GetSampleDetails(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetSampleDetails(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<string>(methodParameters[2]), cancellationToken);
        }
        private async Task<object?> CreateSample(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.CreateSample(Deserialize<CreateSampleDTO>(methodParameters[0]), cancellationToken);
        }
        private async Task<object?> PackageSolutionAsSample(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.PackageSolutionAsSample(Deserialize<PackageSolutionAsSampleDTO>(methodParameters[0]), cancellationToken);
            // Returns null, so the caller receives a DTO that holds null.
            return null;
        }
        private async Task<object?> GetSampleSpecifcation(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetSampleSpecifcation(default(CancellationToken));
        }
        /// <summary>
        /// A null string gives default(T), for example false for bool and null for string.
        /// Otherwise the text is parsed as JSON, so "true" becomes true and "\"abc\"" becomes abc.
        /// </summary>
        private T? Deserialize<T>(string serializedString)
        {
            if (serializedString == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
