/*
 * Receives a dynamic request from a Node IPC bridge, made of a method name, positional parameters
 * that each hold a JSON string, and a list of name/value headers, and forwards it to the resolved
 * IModelerManagementService. Invoke first passes the headers to
 * AsyncAwaitOperationContext.SetHeaders, then matches the method name to a private wrapper. Each
 * wrapper deserializes its parameters by position into the types the service expects and awaits
 * the service. The result is wrapped in InvocationResult and serialized to camelCase JSON, and
 * every failure is rethrown as SerializableException.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.Unity;
using Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mimedor.BralaVo.Agent
{
    public class ModelerManagementServiceNodeIpcProxy : IInvokable
    {
        /// <summary>
        /// Resolved once from the container when the proxy is constructed, so every call on this
        /// instance goes to the same service object.
        /// </summary>
        private readonly IModelerManagementService _appService = UnityConfig.GetConfiguredContainer().Resolve<IModelerManagementService>();

        /// <summary>
        /// Applies only to outgoing results, so a property Name is written as name; incoming
        /// parameters go through Deserialize with Json.NET defaults, which match property names
        /// without regard to case.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings =
            new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        public async Task<object> Invoke(dynamic input, CancellationToken cancellationToken)
        {
            try
            {
                // A missing or non-string methodName fails at run time through the dynamic binder
                // and reaches the catch below like any other error.
                var methodName = (string)input.methodName;
                // Every element must already be a string or null; any other element type makes the
                // cast throw. Null elements stay null, and Deserialize later turns them into null
                // arguments.
                var methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();

                // Runs before the method switch, so a bad header list stops the request before any
                // service call; two headers with the same name make ToDictionary throw
                // ArgumentException.
                AsyncAwaitOperationContext.SetHeaders(
                    ((IEnumerable<dynamic>)input.headers).ToDictionary(
                        x => (string)x.name,
                        x => (string)x.value));

                object result;

                // Names are matched exactly and with case, so loadModelV2 falls through to the
                // default branch.
                switch (methodName)
                {
                    case "LoadModelV2":
                        result = await LoadModelV2(methodParameters, cancellationToken);
                        // Every branch wraps its value the same way, including the null that the
                        // wrappers for operations with no return value give back.
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "LoadPackage":
                        result = await LoadPackage(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "LoadSettings":
                        result = await LoadSettings(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "SaveModel":
                        result = await SaveModel(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "ExportModel":
                        result = await ExportModel(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "LookupPackages":
                        result = await LookupPackages(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "LoadConfig":
                        result = await LoadConfig(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "CreateModel":
                        result = await CreateModel(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "RenamePackage":
                        result = await RenamePackage(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "CreatePackage":
                        result = await CreatePackage(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "GetDefaultPackageDependencies":
                        result = await GetDefaultPackageDependencies(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    case "GetMetadataOutputFileCorrelations":
                        result = await GetMetadataOutputFileCorrelations(methodParameters, cancellationToken);
                        return JsonConvert.SerializeObject(new InvocationResult<object>(result), _jsonSerializerSettings);
                    // An unknown name is thrown inside the try, so the caller also receives it as
                    // a SerializableException.
                    default: throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception ex)
            {
                // Catches everything, including OperationCanceledException from a cancelled token,
                // so cancellation also reaches the caller as a SerializableException.
                throw new SerializableException(ex);
            }
        }

        /// <summary>
        /// Parameters are read by position, so a call with fewer than two entries throws
        /// IndexOutOfRangeException. For example, the entry "\"main\"" (JSON quotes included)
        /// becomes the C# string main.
        /// </summary>
        private async Task<object> LoadModelV2(string[] methodParameters, CancellationToken cancellationToken)
        {
            var result = await _appService.LoadModelV2(
                Deserialize<string>(methodParameters[0]),
                Deserialize<string>(methodParameters[1]),
                cancellationToken);
            return result;
        }

        private async Task<object> LoadPackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The first entry is a JSON object that is mapped onto PackageIdentifierModelDTO; the
            // second is a JSON string.
            var result = await _appService.LoadPackage(
                Deserialize<PackageIdentifierModelDTO>(methodParameters[0]),
                Deserialize<string>(methodParameters[1]),
                cancellationToken);
            return result;
        }

        private async Task<object> LoadSettings(string[] methodParameters, CancellationToken cancellationToken)
        {
            var result = await _appService.LoadSettings(
                Deserialize<string>(methodParameters[0]),
                Deserialize<string>(methodParameters[1]),
                cancellationToken);
            return result;
        }

        private async Task<object> SaveModel(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Needs three entries, and the third is a JSON array; "[]" gives an empty list, while
            // the JSON literal null or a null entry passes a null list to the service.
            var result = await _appService.SaveModel(
                Deserialize<string>(methodParameters[0]),
                Deserialize<string>(methodParameters[1]),
                Deserialize<List<PackageModelDTO>>(methodParameters[2]),
                cancellationToken);
            return result;
        }

        private async Task<object> ExportModel(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Takes the same package list as SaveModel, but in the second position, with no second
            // string before it.
            var result = await _appService.ExportModel(
                Deserialize<string>(methodParameters[0]),
                Deserialize<List<PackageModelDTO>>(methodParameters[1]),
                cancellationToken);
            return result;
        }

        private async Task<object> LookupPackages(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Only the first entry is read; any further entries are ignored.
            var result = await _appService.LookupPackages(
                Deserialize<string>(methodParameters[0]),
                cancellationToken);
            return result;
        }

        private async Task<object> LoadConfig(string[] methodParameters, CancellationToken cancellationToken)
        {
            var result = await _appService.LoadConfig(
                Deserialize<string>(methodParameters[0]),
                Deserialize<string>(methodParameters[1]),
                cancellationToken);
            return result;
        }

        private async Task<object> CreateModel(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The service call has no result to return, so the wrapper returns null once the call
            // has completed, and Invoke then serializes that null inside InvocationResult.
            await _appService.CreateModel(
                Deserialize<string>(methodParameters[0]),
                cancellationToken);
            return default;
        }

        private async Task<object> RenamePackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.RenamePackage(
                Deserialize<string>(methodParameters[0]),
                Deserialize<string>(methodParameters[1]),
                cancellationToken);
            return default;
        }

        private async Task<object> CreatePackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            // The second entry is a JSON object mapped onto PackageCreateDTO; as with the other
            // void operations, the caller gets a null result.
            await _appService.CreatePackage(
                Deserialize<string>(methodParameters[0]),
                Deserialize<PackageCreateDTO>(methodParameters[1]),
                cancellationToken);
            return default;
        }

        private async Task<object> GetDefaultPackageDependencies(string[] methodParameters, CancellationToken cancellationToken)
        {
            var result = await _appService.GetDefaultPackageDependencies(
                Deserialize<string>(methodParameters[0]),
                Deserialize<string>(methodParameters[1]),
                cancellationToken);
            return result;
        }

        private async Task<object> GetMetadataOutputFileCorrelations(string[] methodParameters, CancellationToken cancellationToken)
        {
            // Only the first entry is read and passed on.
            var result = await _appService.GetMetadataOutputFileCorrelations(
                Deserialize<string>(methodParameters[0]),
                cancellationToken);
            return result;
        }

        /// <summary>
        /// Shared by every wrapper to turn a JSON parameter into a typed argument. The class
        /// constraint lets a null entry return null without calling Json.NET; any other string is
        /// parsed with default settings, so malformed JSON throws and is wrapped by Invoke.
        /// </summary>
        private T? Deserialize<T>(string serializedString) where T : class
        {
            if (serializedString == null) return null;
            return JsonConvert.DeserializeObject<T>(serializedString);
        }
    }
}
