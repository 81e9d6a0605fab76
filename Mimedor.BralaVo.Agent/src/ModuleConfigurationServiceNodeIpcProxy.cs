/*
 * Bridges IPC calls to the module configuration service. Invoke reads a method name, JSON-encoded
 * parameter strings and name/value headers from a dynamic input, stores the headers through
 * AsyncAwaitOperationContext.SetHeaders, then dispatches by name. Each handler deserializes its
 * first parameter into a DTO with Newtonsoft.Json and awaits the service. Both handlers return
 * null, so the caller gets a ReturnValueWrapper around null, serialized with camel-case names. Any
 * failure, including an unknown method name, leaves Invoke as a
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
using Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService;
using System.Diagnostics.CodeAnalysis;
using Unity;
#nullable disable
namespace Mimedor.BralaVo.Agent
{
    public class ModuleConfigurationServiceNodeIpcProxy : NodeIpcProxies.IInvokable
    {
        private readonly IModuleConfigurationService _appService;
        private readonly Newtonsoft.Json.JsonSerializerSettings _jsonSerializerSettings;

        public ModuleConfigurationServiceNodeIpcProxy()
        {
            // The service is resolved from the configured Unity container once, when the proxy is
            // built, and every call on this instance reuses it.
            _appService = UnityConfig.GetConfiguredContainer().Resolve<IModuleConfigurationService>();
            // Camel-case naming applies only to outgoing results; Deserialize calls JsonConvert
            // without these settings.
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
                // Each element is cast to string, so a non-string element throws here; the
                // handlers index this array later, so a missing parameter fails inside the handler
                // instead.
                var methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string) x).ToArray();
                // Headers are stored before dispatch so the service call that follows sees them;
                // ToDictionary throws on a repeated header name, and the catch below wraps that
                // error.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)((dynamic)input).headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));
                switch (methodName)
                {
                    case "ToggleModuleItemEnabled":
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new ReturnValueWrapper<object>(await ToggleModuleItemEnabled(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "ConfigureModuleItem":
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new ReturnValueWrapper<object>(await ConfigureModuleItem(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    default:
                        throw new Exception($"Unknown method: {methodName}");
                }
            }
            catch (Exception ex)
            {
                // Every exception, the unknown-method one included, is rethrown in a form the IPC
                // caller can serialize.
                throw new NodeIpcProxies.SerializableException(ex);
            }
        }
        private async Task<object> ToggleModuleItemEnabled(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.ToggleModuleItemEnabled(Deserialize<ModuleItemToggleEnabledDTO>(methodParameters[0]), cancellationToken);
            return null;
        }

        private async Task<object> ConfigureModuleItem(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.ConfigureModuleItem(Deserialize<ModuleItemConfigurationDTO>(methodParameters[0]), cancellationToken);
            return null;
        }
        private T Deserialize<T>(string serializedString)
        {
            // A null parameter string gives default(T), which is null for the DTO types used here,
            // and that null is passed on to the service.
            if (serializedString == null)
            {
                return default(T);
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
