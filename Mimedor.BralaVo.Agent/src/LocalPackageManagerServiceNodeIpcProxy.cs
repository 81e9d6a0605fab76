/*
 * Routes a request arriving through a dynamic IPC payload to one package-manager service call and
 * returns the result as a JSON string. Invoke reads the method name, the positional arguments and
 * the headers from the payload, then stores the headers in AsyncAwaitOperationContext before any
 * service call runs. A switch picks a private method of the same name, which deserializes each
 * positional string argument from JSON in a fixed order and awaits the service. The result is
 * wrapped in an object with a single Content property and serialized with camelCase names. Any
 * failure, including an unknown method name, is rethrown as a SerializableException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.CrossCutting;
using System.Threading;
using System;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Unity;
using Newtonsoft.Json;

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Exposes the service through IInvokable by name-based dispatch, so every public operation
    /// must appear both as a private method below and as a case in the switch in Invoke.
    /// </summary>
    public class LocalPackageManagerServiceNodeIpcProxy : IInvokable
    {
        /// <summary>
        /// Resolved once per proxy instance and reused by every call, so all requests through one
        /// proxy share the same service object.
        /// </summary>
        private readonly ILocalPackageManagerService _appService;
        /// <summary>
        /// Applied only when the response is serialized; Deserialize does not pass these settings
        /// when it reads incoming arguments.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        /// <summary>
        /// Resolution runs here, outside the try block in Invoke, so a container failure escapes
        /// from the constructor and is not wrapped in a SerializableException.
        /// </summary>
        public LocalPackageManagerServiceNodeIpcProxy()
        {
            _appService = Unity.UnityConfig.GetConfiguredContainer().Resolve<ILocalPackageManagerService>();
            _jsonSerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
        }

        /// <summary>
        /// Expects input to expose methodName, methodParameters as an object array of strings, and
        /// headers as a sequence of items with name and value; the returned object is always a JSON
        /// string.
        /// </summary>
        public async Task<object> Invoke(object input, CancellationToken cancellationToken)
        {
            try
            {
                dynamic parameters = input;
                string methodName = (string)parameters.methodName;
                // Each element is itself a JSON document, such as "\"abc\"" for a string or "true"
                // for a bool. A null element stays null and later becomes the default value, while
                // a non-string element throws an InvalidCastException.
                string[] methodParameters = ((object[])parameters.methodParameters).Select(x => (string)x).ToArray();
                // Headers are stored before dispatch so the service call can read them from the
                // operation context. ToDictionary throws on a duplicate header name, so two
                // headers both named "x" fail the whole request before any service call.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<dynamic>)parameters.headers).ToDictionary(x => (string)x.name, x => (string)x.value));
                // Each case label comes from nameof, so methodName must match a private method
                // name exactly, including its case.
                switch (methodName)
                {
                    case nameof(SearchInstalledPackages):
                        // If the service returns an object with a PackageId property, the response
                        // becomes {"content":{"packageId":...}}.
                        return JsonConvert.SerializeObject(new { Content = await SearchInstalledPackages(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(GetInstalledPackageDetails):
                        return JsonConvert.SerializeObject(new { Content = await GetInstalledPackageDetails(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(InstallPackage):
                        return JsonConvert.SerializeObject(new { Content = await InstallPackage(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(UninstallPackage):
                        return JsonConvert.SerializeObject(new { Content = await UninstallPackage(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(UpdatePackage):
                        return JsonConvert.SerializeObject(new { Content = await UpdatePackage(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(UpdatePackages):
                        return JsonConvert.SerializeObject(new { Content = await UpdatePackages(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(ExtractPackage):
                        return JsonConvert.SerializeObject(new { Content = await ExtractPackage(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(SearchPackages):
                        return JsonConvert.SerializeObject(new { Content = await SearchPackages(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(DownloadPackage):
                        return JsonConvert.SerializeObject(new { Content = await DownloadPackage(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(RestoreAll):
                        return JsonConvert.SerializeObject(new { Content = await RestoreAll(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(InstallAll):
                        // InstallAll yields null, so its response is {"content":null}.
                        return JsonConvert.SerializeObject(new { Content = await InstallAll(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(GetPackagesThatDependOn):
                        return JsonConvert.SerializeObject(new { Content = await GetPackagesThatDependOn(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(GetVersions):
                        return JsonConvert.SerializeObject(new { Content = await GetVersions(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(GetVersionDetails):
                        return JsonConvert.SerializeObject(new { Content = await GetVersionDetails(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(GetVersionDetailsForMultiple):
                        return JsonConvert.SerializeObject(new { Content = await GetVersionDetailsForMultiple(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(GetDependenciesSafeToUninstall):
                        return JsonConvert.SerializeObject(new { Content = await GetDependenciesSafeToUninstall(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    case nameof(GetApplicationsUsingModules):
                        return JsonConvert.SerializeObject(new { Content = await GetApplicationsUsingModules(methodParameters, cancellationToken) }, _jsonSerializerSettings);
                    default:
                        // This exception is caught just below and wrapped like any other failure.
                        throw new Exception($"Unknown method: {methodName}");
                }
            }
            catch (Exception ex)
            {
                // Wraps argument errors, missing payload members, service exceptions and
                // cancellation alike, so the caller receives a single exception type.
                throw new SerializableException(ex);
            }
        }

        #region Proxied methods
        /// <summary>
        /// Index 0 holds a JSON array of strings and index 1 a JSON string; an array with fewer
        /// elements throws IndexOutOfRangeException, which Invoke wraps.
        /// </summary>
        private async Task<object> SearchInstalledPackages(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.SearchInstalledPackages(Deserialize<List<string>>(methodParameters[0]), Deserialize<string>(methodParameters[1]), cancellationToken);
        }

        private async Task<object> GetInstalledPackageDetails(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetInstalledPackageDetails(Deserialize<List<string>>(methodParameters[0]), Deserialize<string>(methodParameters[1]), cancellationToken);
        }

        /// <summary>
        /// Index 0 is a JSON string and index 1 a JSON object bound to PackageInstallDTO.
        /// </summary>
        private async Task<object> InstallPackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.InstallPackage(Deserialize<string>(methodParameters[0]), Deserialize<PackageInstallDTO>(methodParameters[1]), cancellationToken);
        }

        private async Task<object> UninstallPackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.UninstallPackage(Deserialize<string>(methodParameters[0]), Deserialize<ModuleUninstallDTO>(methodParameters[1]), cancellationToken);
        }

        private async Task<object> UpdatePackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.UpdatePackage(Deserialize<string>(methodParameters[0]), Deserialize<PackageUpdateDTO>(methodParameters[1]), cancellationToken);
        }

        private async Task<object> ExtractPackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.ExtractPackage(Deserialize<string>(methodParameters[0]), cancellationToken);
        }

        /// <summary>
        /// Takes five positional arguments in this order: two strings, two bools and a paging
        /// criteria object. A null string at index 2 or 3 arrives as false through Deserialize.
        /// </summary>
        private async Task<object> SearchPackages(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.SearchPackages(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<bool>(methodParameters[2]), Deserialize<bool>(methodParameters[3]), Deserialize<PagedSearchCriteriaDTO>(methodParameters[4]), cancellationToken);
        }

        /// <summary>
        /// All three positional arguments are JSON strings, passed on in their array order.
        /// </summary>
        private async Task<object> DownloadPackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.DownloadPackage(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<string>(methodParameters[2]), cancellationToken);
        }

        private async Task<object> RestoreAll(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.RestoreAll(Deserialize<string>(methodParameters[0]), cancellationToken);
        }

        /// <summary>
        /// The service call is awaited only for completion and gives no value back, so null is
        /// returned to keep the common Task&lt;object&gt; shape used by the switch.
        /// </summary>
        private async Task<object> InstallAll(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.InstallAll(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<List<ModuleDto>>(methodParameters[2]), cancellationToken);
            return null;
        }

        /// <summary>
        /// Both positional arguments are JSON arrays of strings; a null element becomes a null
        /// list, not an empty one.
        /// </summary>
        private async Task<object> GetPackagesThatDependOn(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetPackagesThatDependOn(Deserialize<List<string>>(methodParameters[0]), Deserialize<List<string>>(methodParameters[1]), cancellationToken);
        }

        /// <summary>
        /// Index 0 and 1 are JSON strings, and index 2 and 3 are bools that default to false when
        /// null.
        /// </summary>
        private async Task<object> GetVersions(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetVersions(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<bool>(methodParameters[2]), Deserialize<bool>(methodParameters[3]), cancellationToken);
        }

        private async Task<object> GetVersionDetails(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetVersionDetails(Deserialize<string>(methodParameters[0]), Deserialize<string>(methodParameters[1]), Deserialize<string>(methodParameters[2]), cancellationToken);
        }

        /// <summary>
        /// Index 1 is a JSON array of objects bound to ModuleIdentifierDTO.
        /// </summary>
        private async Task<object> GetVersionDetailsForMultiple(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetVersionDetailsForMultiple(Deserialize<string>(methodParameters[0]), Deserialize<List<ModuleIdentifierDTO>>(methodParameters[1]), cancellationToken);
        }

        private async Task<object> GetDependenciesSafeToUninstall(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetDependenciesSafeToUninstall(Deserialize<List<string>>(methodParameters[0]), Deserialize<List<string>>(methodParameters[1]), cancellationToken);
        }

        /// <summary>
        /// Takes only one positional argument; any extra elements in the array are ignored.
        /// </summary>
        private async Task<object> GetApplicationsUsingModules(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.GetApplicationsUsingModules(Deserialize<List<ModuleIdentifierDTO>>(methodParameters[0]), cancellationToken);
        }
        
        /// <summary>
        /// Dispatched from the UpdatePackages case even though it sits last in this region. Index 1
        /// is a bool and index 2 a JSON array of per-application update entries.
        /// </summary>
        private async Task<object> UpdatePackages(string[] methodParameters, CancellationToken cancellationToken)
        {
            return await _appService.UpdatePackages(Deserialize<string>(methodParameters[0]), Deserialize<bool>(methodParameters[1]), Deserialize<List<UpdatePackagesApplicationDto>>(methodParameters[2]), cancellationToken);
        }

        #endregion

        /// <summary>
        /// Turns one positional argument into the parameter type the service expects. A null
        /// argument returns default(T), so a missing bool becomes false and a missing list or DTO
        /// becomes null, with no JSON parsing. Any non-null text must be valid JSON for T, or the
        /// JSON library throws and Invoke wraps the error.
        /// </summary>
        private T Deserialize<T>(string serializedString)
        {
            if (serializedString == null)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(serializedString);
        }

    }
}
