/*
 * Answers two requests against the module persistence manager: fetching an installed module, and
 * fetching a package from within an installed module. Both use the application named by the
 * request's ApplicationId, or the solution context's current application when that is null.
 */
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.Publishing.Handlers;
using JetBrains.Annotations;

namespace Mimedor.BralaVo.Agent.Services.Services
{
    [UsedImplicitly]
    public class InstalledModuleManager : IRequestResponseHandler<GetInstalledModuleRequest, IInstalledModule>,
        IRequestResponseHandler<GetPackageModelFromReferenceRequest, PackageModelPersistable>
    {
        private readonly IModulePersistenceManager _modulePersistenceManager;
        private readonly ISolutionContext _solutionContext;

        public InstalledModuleManager(
            IModulePersistenceManager modulePersistenceManager,
            ISolutionContext solutionContext)
        {
            _modulePersistenceManager = modulePersistenceManager;
            _solutionContext = solutionContext;
        }

        /// <summary>
        /// Marked async but never awaits, so the lookup runs synchronously and its result comes
        /// back as a completed task.
        /// </summary>
        public async Task<IInstalledModule> Handle(GetInstalledModuleRequest request)
        {
            return _modulePersistenceManager.GetInstalledModule(
                application: request.ApplicationId is not null ? _solutionContext.GetApplication(request.ApplicationId) : _solutionContext.Application,
                moduleId: request.ModuleId);
        }

        public async Task<PackageModelPersistable> Handle(GetPackageModelFromReferenceRequest request)
        {
            var installedModule = _modulePersistenceManager.GetInstalledModule(
                application: request.ApplicationId is not null ? _solutionContext.GetApplication(request.ApplicationId) : _solutionContext.Application,
                moduleId: request.Module);
            
            // When no installed module is found, the null-conditional operator returns null
            // instead of asking for a package.
            return installedModule?.GetPackage(request.PackageId);
        }
    }
}
