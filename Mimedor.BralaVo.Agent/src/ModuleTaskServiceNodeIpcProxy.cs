/*
 * Bridges IPC calls to the module task service. Invoke pulls a method name, an array of
 * JSON-encoded parameter strings and name/value headers from a dynamic input, stores the headers
 * through AsyncAwaitOperationContext.SetHeaders, then dispatches by name. Each handler decodes its
 * parameters by position with Newtonsoft.Json and awaits the service. Only ExecuteModuleTask
 * passes the service's result back; the other two return null. Every result is wrapped in
 * ReturnValueWrapper and serialized with camel-case names, and every failure is rethrown as a
 * NodeIpcProxies.SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.Unity;
using System.Diagnostics.CodeAnalysis;
using Unity;
#nullable disable
namespace Mimedor.BralaVo.Agent
{
    public class ModuleTaskServiceNodeIpcProxy : NodeIpcProxies.IInvokable
    {
        private readonly IModuleTaskService _appService;
        private readonly Newtonsoft.Json.JsonSerializerSettings _jsonSerializerSettings;

        public ModuleTaskServiceNodeIpcProxy()
        {
            // The service is resolved once per proxy instance from the configured Unity container
            // and shared by all calls on it.
            _appService = UnityConfig.GetConfiguredContainer().Resolve<IModuleTaskService>();
            _jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
            {
                 ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
        }

        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)((dynamic)input).methodName;
                // Parameters stay raw JSON text here, so each string argument must arrive
                // JSON-quoted: the text "\"abc\"" deserializes to abc, while an unquoted abc makes
                // JsonConvert throw.
                var methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string) x).ToArray();
                // Headers must be stored before the switch so the awaited service call can see
                // them; a repeated header name makes ToDictionary throw.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)((dynamic)input).headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));
                switch (methodName)
                {
                    case "ExecuteModuleTask":
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new ReturnValueWrapper<object>(await ExecuteModuleTask(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "ExecuteModuleTaskWithFileChanges":
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new ReturnValueWrapper<object>(await ExecuteModuleTaskWithFileChanges(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "CancelModuleTask":
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new ReturnValueWrapper<object>(await CancelModuleTask(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    default:
                        throw new Exception($"Unknown method: {methodName}");
                }
            }
            catch (Exception ex)
            {
                // Unknown names, bad casts, missing parameters and service errors all reach the
                // caller in this serializable form.
                throw new NodeIpcProxies.SerializableException(ex);
            }
        }
        /// <summary>
        /// Positions 0 and 1 are strings and position 2 is a JSON array of strings; the service's
        /// return value is what the caller receives inside the wrapper.
        /// </summary>
        private async Task<object> ExecuteModuleTask(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.ExecuteModuleTask(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<List<string>>(methodParameters[2]), cancellationToken);
        }

        private async Task<object> ExecuteModuleTaskWithFileChanges(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Five positional parameters: three strings, a string list, then a JSON boolean; a
            // null fifth entry becomes false through Deserialize.
            await _appService.ExecuteModuleTaskWithFileChanges(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<string>(methodParameters[2]), Deserialize<List<string>>(methodParameters[3]), Deserialize<bool>(methodParameters[4]), cancellationToken);
            return null;
        }

        private async Task<object> CancelModuleTask(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.CancelModuleTask(Deserialize<string>(methodParameters[0]), cancellationToken);
            return null;
        }
        private T Deserialize<T>(string serializedString)
        {
            // Null input gives default(T): null for string and List<string>, false for bool.
            if (serializedString == null)
            {
                return default(T);
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
