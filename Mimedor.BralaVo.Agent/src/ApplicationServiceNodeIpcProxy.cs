/*
 * Turns generic IPC calls into calls on the resolved IApplicationService. Invoke reads a dynamic
 * input carrying methodName, methodParameters (each entry a JSON string) and headers. It stores
 * the headers in AsyncAwaitOperationContext before dispatching on the method name to a private
 * helper. Each helper JSON-deserializes its positional parameters and calls the matching service
 * method. The result is returned as a camelCase JSON string of the form {"value": ...}, and any
 * failure is rethrown as a SerializableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Unity;
using Newtonsoft.Json;
using Unity;

#nullable enable

namespace Mimedor.BralaVo.Agent
{
    public class ApplicationServiceNodeIpcProxy : IInvokable
    {
        /// <summary>
        /// Resolved once per proxy instance from the configured Unity container and shared by every
        /// dispatched call.
        /// </summary>
        private readonly IApplicationService _appService;
        /// <summary>
        /// The camelCase resolver also renames the anonymous wrapper's Value property, so callers
        /// receive "value" rather than "Value".
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public ApplicationServiceNodeIpcProxy()
        {
            // The service comes from the container in the constructor, so a failed registration
            // makes construction throw rather than Invoke.
            _appService = UnityConfig.GetConfiguredContainer().Resolve<IApplicationService>();
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
        }

        public async Task<object?> Invoke(object? input, CancellationToken cancellationToken)
        {
            try
            {
                // The input is read through dynamic, so a missing member or wrong type fails at
                // runtime inside the try and surfaces as a SerializableException.
                var methodName = (string)((dynamic)input).methodName;
                // Each parameter stays a raw JSON string here and is only decoded by the helper
                // that knows its target type.
                var methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string)x).ToArray();

                // Headers must be set before the switch so the awaited service call can see them;
                // a duplicate header name makes ToDictionary throw.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<object>)((dynamic)input).headers).ToDictionary(x => (string)((dynamic)x).name, x => (string)((dynamic)x).value));

                // Matching is exact and case-sensitive, so "getApplication" falls through to the
                // default branch.
                switch (methodName)
                {
                    // Methods without a result return default, which serializes as {"value":null}.
                    case "GetApplication": return JsonConvert.SerializeObject(new { Value = await GetApplication(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "LookupApplications": return JsonConvert.SerializeObject(new { Value = await LookupApplications(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "LookupApplication": return JsonConvert.SerializeObject(new { Value = await LookupApplication(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetConfiguration": return JsonConvert.SerializeObject(new { Value = await GetConfiguration(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "UpdateConfiguration": return JsonConvert.SerializeObject(new { Value = await UpdateConfiguration(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "SynchronizeUnderlyingPaths": return JsonConvert.SerializeObject(new { Value = await SynchronizeUnderlyingPaths(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "DeleteApplication": return JsonConvert.SerializeObject(new { Value = await DeleteApplication(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "SetDesignerEnabled": return JsonConvert.SerializeObject(new { Value = await SetDesignerEnabled(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "UpdateModuleSettings": return JsonConvert.SerializeObject(new { Value = await UpdateModuleSettings(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "CopyApplication": return JsonConvert.SerializeObject(new { Value = await CopyApplication(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "PackageAsModule": return JsonConvert.SerializeObject(new { Value = await PackageAsModule(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetModuleSpecification": return JsonConvert.SerializeObject(new { Value = await GetModuleSpecification(methodParameters, cancellationToken) }, _jsonSerializerSettings);

                    default:
                        // This exception is also converted by the catch below, so callers only
                        // ever see SerializableException.
                        throw new Exception($"Unknown method: {methodName}");
                }
            }
            catch (Exception e)
            {
                // The original exception is wrapped so it can cross the IPC boundary in serialized
                // form.
                throw new SerializableException(e);
            }
        }

        /// <summary>
        /// Expects methodParameters[0] to be a JSON string, for example "\"app1\"", which decodes
        /// to app1.
        /// </summary>
        private async Task<object?> GetApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetApplication(Deserialize<string>(methodParameters[0]), cancellationToken);
        }

        private async Task<object?> LookupApplications(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Reads no parameters and passes CancellationToken.None rather than the incoming
            // token.
            return await _appService.LookupApplications(CancellationToken.None);
        }

        private async Task<object?> LookupApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.LookupApplication(Deserialize<string>(methodParameters[0]), cancellationToken);
        }

        private async Task<object?> GetConfiguration(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetConfiguration(Deserialize<string>(methodParameters[0]), cancellationToken);
        }

        private async Task<object?> UpdateConfiguration(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Requires two parameters, settings then rename options; a shorter array throws
            // IndexOutOfRangeException.
            return await _appService.UpdateConfiguration(Deserialize<ApplicationSettingsDTO>(methodParameters[0]), Deserialize<ApplicationRenameOptionsDTO>(methodParameters[1]), cancellationToken);
        }

        private async Task<object?> SynchronizeUnderlyingPaths(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The service call has no result, so the helper returns null after it completes.
            await _appService.SynchronizeUnderlyingPaths(Deserialize<string>(methodParameters[0]), Deserialize<ApplicationRenameOptionsDTO>(methodParameters[1]), cancellationToken);
            return default;
        }

        private async Task<object?> DeleteApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.DeleteApplication(Deserialize<string>(methodParameters[0]), cancellationToken);
            return default;
        }
        
        private async Task<object?> SetDesignerEnabled(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Parameter order is string, string, bool. A null third entry becomes false through
            // Deserialize's default.
            await _appService.SetDesignerEnabled(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<bool>(methodParameters[2]), cancellationToken);
            return default;
        }
        
        private async Task<object?> UpdateModuleSettings(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Takes an identifier string and a module-settings DTO, in that order.
            await _appService.UpdateModuleSettings(Deserialize<string>(methodParameters[0]), Deserialize<ApplicationModuleSettingsDTO>(methodParameters[1]), cancellationToken);
            return default;
        }
        
        private async Task<object?> CopyApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The single parameter is the whole copy request serialized as one JSON object.
            await _appService.CopyApplication(Deserialize<ApplicationCopyDTO>(methodParameters[0]), cancellationToken);
            return default;
        }
        
        private async Task<object?> PackageAsModule(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Like CopyApplication, all options arrive as one serialized DTO.
            await _appService.PackageAsModule(Deserialize<ApplicationPackageAsModuleDTO>(methodParameters[0]), cancellationToken);
            return default;
        }
        
        private async Task<object?> GetModuleSpecification(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Returns whatever object the service produces, which the caller then wraps under
            // "value".
            return await _appService.GetModuleSpecification(Deserialize<string>(methodParameters[0]), cancellationToken);
        }
        
        /// <summary>
        /// A null string gives default(T): null for reference types, false for bool. Otherwise
        /// Json.NET parses it, so "true" gives true and "\"x\"" gives x.
        /// </summary>
        private T? Deserialize<T>(string? serializedString)
        {
            if (serializedString == null)
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
