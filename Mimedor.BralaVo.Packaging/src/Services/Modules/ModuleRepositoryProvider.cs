/*
 * Turns a repository address into an IModuleRepository. The special address "*" yields one
 * aggregate over every configured repository, and file paths and file URIs yield a file-system
 * repository. Other absolute URIs yield an HTTP repository. ResolveAll feeds each address from the
 * asset repository service back through Resolve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.HttpClients;
using Unity;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public class ModuleRepositoryProvider : IModuleRepositoryProvider
    {
        private readonly IUnityContainer _container;
        private readonly ISolutionContext _solutionContext;
        private readonly IAssetRepositoryService _assetRepositoryService;

        public ModuleRepositoryProvider(
            IUnityContainer container,
            ISolutionContext solutionContext,
            IAssetRepositoryService assetRepositoryService)
        {
            _container = container;
            _solutionContext = solutionContext;
            _assetRepositoryService = assetRepositoryService;
        }

        public IModuleRepository Resolve(string fullAddress)
        {
            if (fullAddress == "*")
            {
                return new AggregateModuleRepository(ResolveAll());
            }

            try
            {
                var uri = new Uri(fullAddress);
                return uri.IsFile
                    ? GetFileSystem(Path.IsPathRooted(fullAddress) ? fullAddress : uri.LocalPath)
                    : GetHttp(fullAddress);
            }
            catch (Exception)
            {
                return GetFileSystem(fullAddress);
            }
        }

        public IEnumerable<IModuleRepository> ResolveAll()
        {
            // Select is lazy, so Resolve runs for each address only when the sequence is
            // enumerated, and again on every enumeration.
            return _assetRepositoryService
                .GetRepositories()
                .Select(x => Resolve(x.FullAddress));
        }

        private IModuleRepository GetFileSystem(string fullAddress)
        {
            try
            {
                // Relative addresses are rejected; the catch below wraps this exception in one
                // that names the address.
                if (!Path.IsPathRooted(fullAddress))
                {
                    throw new Exception($"A repository full address cannot be relative: [{fullAddress}]");
                }

                return new FileSystemModuleRepository(fullAddress, fullAddress);
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to get File-base Module Repository [{fullAddress}]", ex);
            }
        }

        private IModuleRepository GetHttp(string address)
        {
            // Services are taken from the container on every call, so each HTTP repository gets
            // its own client proxy.
            return new HttpModuleRepository(address, new ModulesServiceHttpClientProxy(address, _container.Resolve<IHttpClientService>(), _container.Resolve<IModuleServerHelper>()));
        }
    }
}
