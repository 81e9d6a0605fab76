/*
 * Routes calls that arrive as dynamic IPC messages to a user access service resolved from the
 * Unity container. Invoke reads the method name, the string-encoded parameters and the headers,
 * and passes the headers to AsyncAwaitOperationContext before dispatching. A private wrapper then
 * JSON-decodes the arguments and awaits the service. The result goes back as a camel-cased JSON
 * SerializableResult, and any exception is rethrown as a SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.Persistence;
using Newtonsoft.Json;
using Mimedor.BralaVo.Agent.Unity;
using Unity;

namespace Mimedor.BralaVo.Agent
{
    public class UserAccessServiceNodeIpcProxy : Mimedor.BralaVo.Agent.NodeIpcProxies.IInvokable
    {
        private readonly IUserAccessService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public UserAccessServiceNodeIpcProxy()
        {
            // The service is resolved once per proxy instance, so every call through this proxy
            // shares that same service object.
            _appService = UnityConfig.GetConfiguredContainer().Resolve<IUserAccessService>();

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
                // Each parameter arrives as its own JSON string. These casts throw if
                // methodParameters is not an object array or holds a non-string element, and the
                // catch below wraps that error like any other.
                string[] methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();

                // ToDictionary throws when two headers share a name, so duplicate headers fail the
                // call before any dispatch.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<dynamic>)input.headers).ToDictionary(x => (string)x.name, x => (string)x.value));

                switch (methodName)
                {
                    case "CheckUserPrivilegesForApplication":
                        return JsonConvert.SerializeObject(new SerializableResult<object>(await this.CheckUserPrivilegesForApplication(methodParameters, cancellationToken)), _jsonSerializerSettings);

                    default:
                        throw new Exception($"Unknown method: {methodName}");
                };
            }
            catch (Exception e)
            {
                throw new Mimedor.BralaVo.Agent.NodeIpcProxies.SerializableException(e);
            }
        }

        private async Task<object> CheckUserPrivilegesForApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The first parameter is JSON text, so a string argument arrives quoted: "\"abc\""
            // decodes to abc. An empty parameter array throws IndexOutOfRangeException here.
            return await _appService.CheckUserPrivilegesForApplication(
                Deserialize<string>(methodParameters[0]),
                cancellationToken);
        }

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
