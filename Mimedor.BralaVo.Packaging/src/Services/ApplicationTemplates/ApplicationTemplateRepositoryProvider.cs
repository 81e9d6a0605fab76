/*
 * Maps repository address strings to repository objects. "*" yields an aggregate over every
 * configured address. Absolute file URIs and rooted paths become file-system repositories, and
 * other absolute URIs become HTTP repositories. Strings that Uri cannot parse are treated as paths
 * relative to the solution file's directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.HttpClients;
using Unity;
using Path = System.IO.Path;

namespace Mimedor.BralaVo.Packaging.Services.ApplicationTemplates
{
    public class ApplicationTemplateRepositoryProvider : IApplicationTemplateRepositoryProvider
    {
        private readonly Unity.IUnityContainer _container;
        private readonly ISolutionContext _solutionContext;
        private readonly IAssetRepositoryService _assetRepositoryService;

        public ApplicationTemplateRepositoryProvider(Unity.IUnityContainer container, ISolutionContext solutionContext, IAssetRepositoryService assetRepositoryService)
        {
            _container = container;
            _solutionContext = solutionContext;
            _assetRepositoryService = assetRepositoryService;
        }
        
        public IApplicationTemplateRepository Resolve(string address)
        {
            if (address == "*")
            {
                return new AggregateApplicationTemplateRepository(ResolveAll());
            }
            
            try
            {
                // A relative string such as "templates" makes the Uri constructor throw, which
                // routes it to the catch block below.
                var uri = new Uri(address);
                return uri.IsFile ? GetFileSystem(Path.IsPathRooted(address) ? address : uri.LocalPath) : GetHttp(address);
            }
            catch (Exception)
            {
                // Example: with the solution at C:\work\app.sln, the address "..\templates"
                // resolves to C:\templates, and GetFullPath removes the "..".
                return GetFileSystem(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_solutionContext.AbsoluteFilePath), address)));
            }
        }

        public IEnumerable<IApplicationTemplateRepository> ResolveAll()
        {
            // Deferred: each enumeration resolves every address again and creates new repository
            // instances.
            return _assetRepositoryService.GetRepositories()
                .Select(x => Resolve(x.Address));
        }

        private IApplicationTemplateRepository GetFileSystem(string path)
        {
            return new FileSystemApplicationTemplateRepository(path);
        }

        private IApplicationTemplateRepository GetHttp(string address)
        {
            // Services are taken from the container on each call rather than at construction.
            var httpClient = _container.Resolve<IHttpClientService>();
            var moduleServerHelper = _container.Resolve<IModuleServerHelper>();
            var proxy = new ApplicationTemplatesServiceHttpClientProxy(address, httpClient, moduleServerHelper);

            return new HttpApplicationTemplateRepository(address, proxy);
        }
    }
}
