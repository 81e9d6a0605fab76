/*
 * Turns a repository address into a sample repository. "*" yields an aggregate built from the
 * repositories of every configured address. An absolute URI yields a file-system or HTTP
 * repository depending on whether it is a file URI. Any string that is not a valid absolute URI is
 * treated as a path relative to the folder of the solution file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Api;
using Unity;

namespace Mimedor.BralaVo.Packaging.Services.Samples
{
    public class SampleRepositoryProvider : ISampleRepositoryProvider
    {
        private readonly IUnityContainer _container;
        private readonly ISolutionContext _solutionContext;
        private readonly IAssetRepositoryService _assetRepositoryService;

        public SampleRepositoryProvider(IUnityContainer container, ISolutionContext solutionContext, IAssetRepositoryService assetRepositoryService)
        {
            _container = container;
            _solutionContext = solutionContext;
            _assetRepositoryService = assetRepositoryService;
        }

        public ISampleRepository Resolve(string address)
        {
            if (address == "*")
            {
                return new AggregateSampleRepository(ResolveAll());
            }
            try
            {
                var uri = new Uri(address);
                return uri.IsFile ? GetFileSystem(Path.IsPathRooted(address) ? address : uri.LocalPath) : GetHttp(address);
            }
            catch (Exception)
            {
                // new Uri throws on relative strings, so "samples" next to C:\work\app.sln
                // resolves to C:\work\samples.
                return GetFileSystem(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_solutionContext.AbsoluteFilePath), address)));
            }
        }

        public IEnumerable<ISampleRepository> ResolveAll()
        {
            // This is lazy: each enumeration resolves every address again.
            return _assetRepositoryService.GetRepositories()
                .Select(x => Resolve(x.Address));
        }

        private ISampleRepository GetFileSystem(string path)
        {
            return new FileSystemSampleRepository(path);
        }

        private ISampleRepository GetHttp(string address)
        {
            return new HttpSampleRepository();
        }
    }
}
