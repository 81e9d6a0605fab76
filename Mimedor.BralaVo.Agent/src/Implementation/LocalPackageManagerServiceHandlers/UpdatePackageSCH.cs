/*
 * Updates one package and its dependencies in a single application through the installation
 * manager, passing the application's currently installed modules, the requested version, the
 * installation settings and the repository. A static semaphore serializes calls to this handler,
 * and the file watcher stays disabled until the finally block. Each version change reported is
 * mapped to a DTO.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class UpdatePackageSCH
{
    private readonly IModuleInstallationManager _moduleInstallationManager;
    private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);
    private readonly IEventPublishingFileWatcher _fileWatcher;
    private readonly ISolutionContext _solutionContext;

    public UpdatePackageSCH(IModuleInstallationManager moduleInstallationManager, IEventPublishingFileWatcher fileWatcher, ISolutionContext solutionContext)
    {
        _moduleInstallationManager = moduleInstallationManager;
        _fileWatcher = fileWatcher;
        _solutionContext = solutionContext;
    }

    public async Task<List<ModuleVersionChangedDTO>> Handle(string applicationId, PackageUpdateDTO packageFile, CancellationToken cancellationToken = default)
    {
        // Waits without the cancellation token, so a caller cannot cancel while queued behind
        // another update.
        await SemaphoreSlim.WaitAsync();
        _fileWatcher.Disable();
        try
        {
            // The boolean argument is the inverse of SkipDownloadIfCached: true when the request
            // does not allow reusing a cached download.
            var results = await _moduleInstallationManager.UpdateModuleAndDependencies(applicationId, packageFile.PackageId, packageFile.Version, new ModuleInstallationSettings(packageFile.InstallationSettings.EnableFactoryExtensions, packageFile.InstallationSettings.InstallDesigners, packageFile.InstallationSettings.InstallTemplateOutputs, packageFile.InstallationSettings.InstallDesignerMetadata, packageFile.InstallationSettings.InstallApplicationSettings), !packageFile.SkipDownloadIfCached, _solutionContext.GetInstalledModules(applicationId), packageFile.Repository);
            return results.Select(x => ModuleVersionChangedDTO.Create(x.Id, x.FromVersion, x.ToVersion)).ToList();
        }
        finally
        {
            _fileWatcher.Enable();
            SemaphoreSlim.Release();
        }
    }
}
