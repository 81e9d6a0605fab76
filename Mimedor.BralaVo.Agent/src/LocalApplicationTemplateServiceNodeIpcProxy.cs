/*
 * Exposes ILocalApplicationTemplateService to a loosely typed caller. Invoke reads the method
 * name, the JSON-string parameters and the headers from the input, passes the headers to
 * AsyncAwaitOperationContext and dispatches by exact name to one of four private methods. Each
 * private method turns its positional strings into typed arguments through Deserialize and
 * forwards them with the caller's cancellation token. Invoke serializes the awaited result under a
 * camel-cased Output property and rethrows every exception wrapped in SerializableException.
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
    public class LocalApplicationTemplateServiceNodeIpcProxy : IInvokable
    {
        /// <summary>
        /// Resolved once from the configured Unity container, and every dispatched call goes
        /// through this instance.
        /// </summary>
        private readonly ILocalApplicationTemplateService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public LocalApplicationTemplateServiceNodeIpcProxy()
        {
            _appService = global::Unity.UnityContainerExtensions.Resolve<ILocalApplicationTemplateService>(UnityConfig.GetConfiguredContainer());
            _jsonSerializerSettings = new JsonSerializerSettings
                { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        }

        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)((dynamic)input).methodName;
                // Each element must already be a string holding JSON text. A non-string element
                // makes the cast throw, while a null element passes through and later becomes
                // default.
                var methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string)x).ToArray();
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)((dynamic)input).headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));


                // An unknown or null name reaches default, and the catch wraps that exception like
                // every other failure.
                switch (methodName)
                {
                    case "SearchApplicationTemplates":
                        return JsonConvert.SerializeObject(new { Output = await SearchApplicationTemplates(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetApplicationTemplateDetails":
                        return JsonConvert.SerializeObject(new { Output = await GetApplicationTemplateDetails(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "CreateApplicationWithTemplate":
                        return JsonConvert.SerializeObject(new { Output = await CreateApplicationWithTemplate(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "CreateEmptyApplication":
                        return JsonConvert.SerializeObject(new { Output = await CreateEmptyApplication(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    default: throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception e)
            {
                throw new SerializableException(e);
            }
        }

        private async Task<Object> SearchApplicationTemplates(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Takes five positional parameters: two strings, two booleans, then a paging DTO. Each
            // is JSON text, so a string argument arrives quoted: "\"abc\"" becomes abc and "true"
            // becomes true. A null entry at index 2 or 3 becomes false, and an array shorter than
            // five throws IndexOutOfRangeException, which Invoke wraps.
            return await _appService.SearchApplicationTemplates(this.Deserialize<System.String>(methodParameters[0]), this.Deserialize<System.String>(methodParameters[1]), this.Deserialize<System.Boolean>(methodParameters[2]), this.Deserialize<System.Boolean>(methodParameters[3]), this.Deserialize<Mimedor.BralaVo.Agent.Contracts.PagedSearchCriteriaDTO>(methodParameters[4]), cancellationToken);
        }

        private async Task<Object> GetApplicationTemplateDetails(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Takes three positional string parameters, each JSON-encoded, and a null entry is
            // forwarded to the service as null.
            return await _appService.GetApplicationTemplateDetails(this.Deserialize<System.String>(methodParameters[0]), this.Deserialize<System.String>(methodParameters[1]), this.Deserialize<System.String>(methodParameters[2]), cancellationToken);
        }

        private async Task<Object> CreateApplicationWithTemplate(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The whole creation request travels as one JSON object in the first parameter.
            return await _appService.CreateApplicationWithTemplate(this.Deserialize<Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.CreateApplicationWithTemplateDTO>(methodParameters[0]), cancellationToken);
        }

        private async Task<Object> CreateEmptyApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Works the same way as template creation, except the first parameter is parsed as
            // CreateApplicationEmptyDTO.
            return await _appService.CreateEmptyApplication(this.Deserialize<Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.CreateApplicationEmptyDTO>(methodParameters[0]), cancellationToken);
        }

        /// <summary>
        /// Returning default for null keeps an absent argument away from the JSON parser. For value
        /// types such as bool that default is false, so the service cannot tell a null argument
        /// from an explicit false.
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
