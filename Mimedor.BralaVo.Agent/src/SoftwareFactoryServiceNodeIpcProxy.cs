/*
 * Bridges string-based IPC calls to an ISoftwareFactoryService resolved from the Unity container.
 * Invoke reads three things from a dynamic input: a method name, an array of JSON-encoded
 * parameter strings and a list of name/value headers. It passes the headers to
 * AsyncAwaitOperationContext and then dispatches by name to a private helper. Each helper decodes
 * its parameters by position through Deserialize and awaits the matching service call. Results are
 * wrapped in NodeIpcResult and returned as camelCase JSON text, and any failure is rethrown as a
 * SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Unity;
using Mimedor.Utils;

#nullable enable

namespace Mimedor.BralaVo.Agent
{
    public class SoftwareFactoryServiceNodeIpcProxy : IInvokable
    {
        readonly ISoftwareFactoryService _appService;
        readonly JsonSerializerSettings _jsonSerializerSettings;

        public SoftwareFactoryServiceNodeIpcProxy()
        {
            // Resolved once in the constructor, so every call on this proxy object goes to the
            // service instance obtained here.
            _appService = Mimedor.BralaVo.Agent.Unity.UnityConfig.GetConfiguredContainer().Resolve<ISoftwareFactoryService>();
            // Used only when serializing responses; Deserialize below parses parameters with
            // JsonConvert defaults.
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
        }

        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                dynamic dynamicInput = input;
                string methodName = (string)dynamicInput.methodName;
                // Every element must already be a string holding JSON. A non-string element makes
                // the cast throw, which reaches the caller as a SerializableException.
                string[] methodParameters = ((object[])dynamicInput.methodParameters).Select(x => (string)x).ToArray();
                // ToDictionary throws on a repeated header name, so duplicate headers fail the
                // whole call before any service method runs.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)dynamicInput.headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));

                switch (methodName)
                {
                    case "Run":
                        return JsonConvert.SerializeObject(new NodeIpcResult<object>(await Run(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "Cancel":
                        return JsonConvert.SerializeObject(new NodeIpcResult<object>(await Cancel(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "Restart":
                        return JsonConvert.SerializeObject(new NodeIpcResult<object>(await Restart(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "Shutdown":
                        return JsonConvert.SerializeObject(new NodeIpcResult<object>(await Shutdown(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "CheckEnvironment":
                        return JsonConvert.SerializeObject(new NodeIpcResult<object>(await CheckEnvironment(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    default:
                        // Goes through the catch below like every other failure, so an unknown
                        // name also reaches the caller as a SerializableException.
                        throw new Exception($"Unknown method: {methodName}");
                }
            }
            catch (Exception e)
            {
                throw new SerializableException(e);
            }
        }

        async Task<object> Run(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Positions 0 to 3 decode as strings and position 4 as a bool. Fewer than five entries
            // throws IndexOutOfRangeException.
            await _appService.Run(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<string>(methodParameters[2]), Deserialize<string>(methodParameters[3]), Deserialize<bool>(methodParameters[4]), cancellationToken);
            // Operations without a result report success as a NodeIpcResult whose payload is null.
            return null!;
        }

        async Task<object> Cancel(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.Cancel(Deserialize<string>(methodParameters[0]), cancellationToken);
            return null!;
        }

        async Task<object> Restart(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.Restart(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<bool>(methodParameters[2]), cancellationToken);
            return null!;
        }

        async Task<object> Shutdown(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.Shutdown(Deserialize<string>(methodParameters[0]), cancellationToken);
            return null!;
        }

        async Task<object> CheckEnvironment(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.CheckEnvironment(Deserialize<string>(methodParameters[0]), cancellationToken);
        }

        private T? Deserialize<T>(string? serializedString)
        {
            // A null entry yields default(T), so a null flag becomes false. Otherwise the text is
            // parsed as JSON, so a string argument must arrive quoted: "\"abc\"" yields abc.
            return serializedString switch
            {
                null => default,
                _ => JsonConvert.DeserializeObject<T?>(serializedString)
            };
        }
    }
}
