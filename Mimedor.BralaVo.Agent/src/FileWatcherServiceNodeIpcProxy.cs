/*
 * Exposes a file-watcher service to an IPC caller by method name. Invoke reads the method name,
 * JSON-encoded parameters and headers from a dynamic input, and stores the headers. It then
 * dispatches to a wrapper that decodes the first parameter into its DTO and awaits the matching
 * service call. None of the three wrappers passes data back, so the caller receives a
 * ValueObjectDTO<object> holding null, serialized with camelCase names. Every failure, including
 * an unknown method name, is rethrown as a NodeIpcProxies.SerializableException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using IFileWatcherService = Mimedor.BralaVo.Agent.IFileWatcherService;
using SubscribePackageDTO = Mimedor.BralaVo.Agent.Contracts.FileWatcherService.SubscribePackageDTO;
using UnsubscribeDTO = Mimedor.BralaVo.Agent.Contracts.FileWatcherService.UnsubscribeDTO;
using SubscribeToMetadataFileCorrelationsDTO = Mimedor.BralaVo.Agent.Contracts.FileWatcherService.SubscribeToMetadataFileCorrelationsDTO;

using Newtonsoft.Json;
using Unity;

namespace Mimedor.BralaVo.Agent
{
    public class FileWatcherServiceNodeIpcProxy : NodeIpcProxies.IInvokable
    {
        private readonly IFileWatcherService _appService;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public FileWatcherServiceNodeIpcProxy()
        {
            // Resolved once per proxy instance, so every call on this proxy uses the same service
            // object.
            _appService = Unity.UnityConfig.GetConfiguredContainer().Resolve<IFileWatcherService>();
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
                // Each wrapper reads only the first parameter, so any extra ones are ignored; an
                // empty array makes the indexer throw.
                var methodParameters = ((object[])input.methodParameters).Select(x => (string)x).ToArray();
                // Stored before dispatch, ahead of any service call; a duplicate or null header
                // name makes ToDictionary throw, and the catch wraps that.
                AsyncAwaitOperationContext.SetHeaders(((IEnumerable<dynamic>)input.headers).ToDictionary(x => (string)x.name, x => (string)x.value));

                switch (methodName)
                {
                    case "SubscribePackage":
                        return JsonConvert.SerializeObject(new ValueObjectDTO<object>(await SubscribePackage(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "Unsubscribe":
                        return JsonConvert.SerializeObject(new ValueObjectDTO<object>(await Unsubscribe(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    case "SubscribeToMetadataFileCorrelations":
                        return JsonConvert.SerializeObject(new ValueObjectDTO<object>(await SubscribeToMetadataFileCorrelations(methodParameters, cancellationToken)), _jsonSerializerSettings);
                    default:
                        // Unmatched names, including ones that differ only in case, reach the
                        // caller through the catch.
                        throw new Exception("Unknown method: " + methodName);
                }
            }
            catch (Exception e)
            {
                throw new NodeIpcProxies.SerializableException(e);
            }
        }

        private async Task<object> SubscribePackage(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.SubscribePackage(Deserialize<SubscribePackageDTO>(methodParameters[0]), cancellationToken);
            // Nothing from the service call is passed back; awaiting it first lets a failed call
            // surface in Invoke's catch.
            return null;
        }
        private async Task<object> Unsubscribe(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.Unsubscribe(Deserialize<UnsubscribeDTO>(methodParameters[0]), cancellationToken);
            return null;
        }
        private async Task<object> SubscribeToMetadataFileCorrelations(string[] methodParameters, CancellationToken cancellationToken)
        {
            await _appService.SubscribeToMetadataFileCorrelations(Deserialize<SubscribeToMetadataFileCorrelationsDTO>(methodParameters[0]), cancellationToken);
            return null;
        }

        /// <summary>
        /// A null parameter yields default(T) without parsing; any other text is parsed as JSON
        /// into T, and malformed text throws.
        /// </summary>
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
