/*
 * Routes dynamic IPC messages to a user settings service resolved from the Unity container, which
 * exposes three operations by name. Invoke decodes the parameters and headers and stores the
 * headers in AsyncAwaitOperationContext before dispatch. It returns each service result as
 * camel-cased JSON inside a SerializableResult. Every failure, including an unrecognised method
 * name, is rethrown as a SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Contracts.UserSettingsService;
using Newtonsoft.Json;
using Mimedor.BralaVo.Agent.Unity;
using Unity;

namespace Mimedor.BralaVo.Agent
{
    public class UserSettingsServiceNodeIpcProxy : Mimedor.BralaVo.Agent.NodeIpcProxies.IInvokable
    {
        private readonly IUserSettingsService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public UserSettingsServiceNodeIpcProxy()
        {
            _appService = UnityConfig.GetConfiguredContainer().Resolve<IUserSettingsService>();

            // Only outgoing results use these settings, so a property named Name is written as
            // name. Incoming parameters are decoded with Newtonsoft's default settings instead.
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
            };
        }

        public async Task<object> Invoke(
            dynamic input,
            CancellationToken cancellationToken)
        {
            try
            {
                string methodName = (string)input.methodName;
                string[] methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();

                // The headers are set before the switch so the awaited service call runs with them
                // in place. Duplicate header names make ToDictionary throw.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<dynamic>)input.headers).ToDictionary(x => (string)x.name, x => (string)x.value));

                switch (methodName)
                {
                    case "GetUserSettings":
                        return JsonConvert.SerializeObject(new SerializableResult<object>(await this.GetUserSettings(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "UpdateUserSettings":
                        return JsonConvert.SerializeObject(new SerializableResult<object>(await this.UpdateUserSettings(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "GetCurrentContext":
                        return JsonConvert.SerializeObject(new SerializableResult<object>(await this.GetCurrentContext(methodParameters, cancellationToken)), _jsonSerializerSettings);

                    default:
                        // Unknown names are thrown here and then wrapped by the catch below, so
                        // the caller receives them in the same form as service errors.
                        throw new Exception($"Unknown method: {methodName}");
                };
            }
            catch (Exception e)
            {
                throw new Mimedor.BralaVo.Agent.NodeIpcProxies.SerializableException(e);
            }
        }

        private async Task<object> GetUserSettings(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Both methodParameters and the cancellation token are ignored; the service call takes
            // no arguments.
            return await _appService.GetUserSettings();
        }

        private async Task<object> UpdateUserSettings(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The settings object is decoded from the first parameter. A null parameter reaches
            // the service as a null DTO, while a missing parameter throws
            // IndexOutOfRangeException.
            await _appService.UpdateUserSettings(
                Deserialize<UserSettingsDTO>(methodParameters[0]),
                cancellationToken);
            // The update has no result, so the caller receives a SerializableResult that wraps
            // null.
            return null;
        }

        private async Task<object> GetCurrentContext(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Like GetUserSettings, this ignores the parameters and the token.
            return await _appService.GetCurrentContext();
        }

        private T Deserialize<T>(string serializedString)
        {
            // A null parameter short-circuits to default(T), which is null for reference types
            // such as UserSettingsDTO. Without this check the null would reach JsonConvert, which
            // throws on a null string.
            if (serializedString == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
