/*
 * Exposes a documentation service to an IPC caller by method name. Invoke reads a method name,
 * JSON-encoded parameters and headers from a dynamic request, and stores the headers. It then
 * dispatches to a private wrapper that decodes the parameters and awaits the service resolved in
 * the constructor. The result is wrapped in ValueObjectDTO<object> and returned as a camelCase
 * JSON string, and any exception is rethrown as a NodeIpcProxies.SerializableException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using IDocumentationService = Mimedor.BralaVo.Agent.IDocumentationService;
using DocumentationTopicDTO = Mimedor.BralaVo.Agent.Contracts.DocumentationService.DocumentationTopicDto;

using Newtonsoft.Json;
using Unity;

namespace Mimedor.BralaVo.Agent
{
    public class DocumentationServiceNodeIpcProxy : NodeIpcProxies.IInvokable
    {
        private readonly IDocumentationService _appService;
        /// <summary>
        /// Built once per proxy; camelCase writes a property such as TopicName as topicName.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public DocumentationServiceNodeIpcProxy()
        {
            _appService = Unity.UnityConfig.GetConfiguredContainer().Resolve<IDocumentationService>();
            _jsonSerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
        }

        public async Task<object> Invoke(dynamic input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)input.methodName;
                // Each element must be a string holding JSON text, or the cast throws and the
                // catch below wraps it.
                var methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();
                // Headers are stored before the switch, so this happens ahead of any service call;
                // a repeated or null header name makes ToDictionary throw.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<dynamic>)input.headers).ToDictionary(x => (string)x.name, x => (string)x.value));

                switch (methodName)
                {
                    case "GetApplicationTopics":
                        return JsonConvert.SerializeObject(new ValueObjectDTO<object>(await GetApplicationTopics(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "SearchAllTopics":
                        return JsonConvert.SerializeObject(new ValueObjectDTO<object>(await SearchAllTopics(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    default:
                        // Names match exactly, so a name in different casing also ends here.
                        throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception e)
            {
                throw new NodeIpcProxies.SerializableException(e);
            }
        }

        private async Task<object> GetApplicationTopics(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Needs at least two parameters; fewer makes the indexer throw, and extra ones are
            // ignored.
            return await _appService.GetApplicationTopics(Deserialize<string>(methodParameters[0]),Deserialize<string>(methodParameters[1]), cancellationToken);
        }
        private async Task<object> SearchAllTopics(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.SearchAllTopics(Deserialize<string>(methodParameters[0]), cancellationToken);
        }

        private T Deserialize<T>(string serializedString)
        {
            // A null parameter becomes default(T) without parsing; other text must be JSON, so
            // "en" has to arrive quoted to decode to en.
            if (serializedString == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
