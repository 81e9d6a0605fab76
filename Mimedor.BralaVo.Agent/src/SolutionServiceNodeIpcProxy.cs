/*
 * Routes named calls that arrive over an IPC bridge to an ISolutionService, then returns each
 * result as a JSON string. Invoke reads the method name, the JSON-encoded parameter strings and
 * the request headers from a dynamic input object. It stores the headers in
 * AsyncAwaitOperationContext before it selects a private wrapper by name. Each wrapper
 * deserializes the first parameter and awaits the service, which is resolved once from the Unity
 * container. Any failure on that path is rethrown as a SerializableException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Unity;
using System.Linq;
using Unity;

#nullable enable
namespace Mimedor.BralaVo.Agent
{
    public class SolutionServiceNodeIpcProxy : Mimedor.BralaVo.Agent.NodeIpcProxies.IInvokable
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every call made on this instance.
        /// </summary>
        private readonly ISolutionService _appService;
        /// <summary>
        /// Applied only when serializing results; incoming parameters go through Json.NET's default
        /// settings in Deserialize.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public SolutionServiceNodeIpcProxy()
        {
            // Resolving here means a missing container registration fails when the proxy is
            // constructed, not on its first call.
            _appService = UnityConfig.GetConfiguredContainer().Resolve<ISolutionService>();
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
        }
        /// <summary>
        /// input must expose methodName, methodParameters (an array of strings, each holding a JSON
        /// document) and headers (items with name and value); the returned object is always a JSON
        /// string.
        /// </summary>
        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                var methodName = (string)((dynamic)input).methodName;
                // Each element is cast to string, so parameters must already be JSON-encoded text;
                // a non-string element fails the cast and is handled by the catch below.
                var methodParameters = ((object[])((dynamic)input).methodParameters).Select(x => (string)x).ToArray();
                // Two headers with the same name make ToDictionary throw, which also surfaces as a
                // SerializableException.
                var headers = ((IEnumerable<dynamic>)((dynamic)input).headers).ToDictionary(x => (string)x.name, x => (string)x.value);
                // Set before the switch so the service call made by the chosen wrapper already
                // sees these headers.
                AsyncAwaitOperationContext.SetHeaders(headers);
                switch (methodName)
                {
                    case "CreateSolution":
                        // Results are wrapped as {"r": value}; wrappers for operations with no
                        // result return null, giving {"r":null}.
                        return JsonConvert.SerializeObject(new { r = await this.CreateSolution(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "UpdateSolution":
                        return JsonConvert.SerializeObject(new { r = await this.UpdateSolution(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetSolution":
                        return JsonConvert.SerializeObject(new { r = await this.GetSolution(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetHomeScreenSolutionDetails":
                        return JsonConvert.SerializeObject(new { r = await this.GetHomeScreenSolutionDetails(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "MigrationSolution":
                        return JsonConvert.SerializeObject(new { r = await this.MigrationSolution(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "AddExistingApplication":
                        return JsonConvert.SerializeObject(new { r = await this.AddExistingApplication(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "RemoveApplication":
                        return JsonConvert.SerializeObject(new { r = await this.RemoveApplication(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "GetApplications":
                        return JsonConvert.SerializeObject(new { r = await this.GetApplications(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case "UpdateSolutionFolders":
                        return JsonConvert.SerializeObject(new { r = await this.UpdateSolutionFolders(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    default: 
                        throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception ex)
            {
                // Unknown method names, malformed input and service errors all leave Invoke as
                // this one exception type.
                throw new Mimedor.BralaVo.Agent.NodeIpcProxies.SerializableException(ex);
            }
        }
        /// <summary>
        /// Like every wrapper below, this reads only methodParameters[0]; an empty array throws
        /// IndexOutOfRangeException, which Invoke's catch wraps.
        /// </summary>
        private async Task<object?> CreateSolution(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.CreateSolution(Deserialize<Mimedor.BralaVo.Agent.Contracts.SolutionService.SolutionCreateDTO>(methodParameters[0]), cancellationToken);
            return null;
        }
        private async Task<object?> UpdateSolution(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.UpdateSolution(Deserialize<Mimedor.BralaVo.Agent.Contracts.SolutionService.SolutionUpdateDTO>(methodParameters[0]), cancellationToken);
            return null;
        }
        private async Task<object?> GetSolution(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The identifier arrives JSON-encoded, so a parameter holding the text "abc" including
            // its quotes becomes abc here.
            return await _appService.GetSolution(Deserialize<string>(methodParameters[0]), cancellationToken);
        }
        private async Task<object?> GetHomeScreenSolutionDetails(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetHomeScreenSolutionDetails(Deserialize<string>(methodParameters[0]), cancellationToken);
        }
        private async Task<object?> MigrationSolution(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.MigrationSolution(Deserialize<string?>(methodParameters[0]), cancellationToken);
            return null;
        }
        private async Task<object?> AddExistingApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.AddExistingApplication(Deserialize<string>(methodParameters[0]), cancellationToken);
        }
        private async Task<object?> RemoveApplication(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.RemoveApplication(Deserialize<string>(methodParameters[0]), cancellationToken);
            return null;
        }
        private async Task<object?> GetApplications(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetApplications(Deserialize<string>(methodParameters[0]), cancellationToken);
        }
        private async Task<object?> UpdateSolutionFolders(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.UpdateSolutionFolders(Deserialize<Mimedor.BralaVo.Agent.Contracts.ApplicationService.SolutionFoldersDTO>(methodParameters[0]), cancellationToken);
            return null;
        }
        /// <summary>
        /// A null string returns default(T) without parsing; otherwise Json.NET parses the text, so
        /// the literal text null also yields null for reference types.
        /// </summary>
        private T? Deserialize<T>(string serializedString)
        {
            if (serializedString is null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
#nullable restore
