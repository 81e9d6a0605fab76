/*
 * Finds, for each requested application, which dependencies of the given modules can be
 * uninstalled there, and gathers the answers into one search-result row per module id. Each
 * application id is looked up in the solution context and passed with the module ids to the
 * installation manager. The returned modules are grouped by id into a dictionary, and each group
 * is ordered by version from newest to oldest. That dictionary supplies both the module's
 * top-level row and, looked up again by id, the list of per-application rows under it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class GetDependenciesSafeToUninstallSCH
{
    /// <summary>
    /// Turns each application id into the application object that the installation manager needs.
    /// </summary>
    private readonly ISolutionContext _solutionContext;
    /// <summary>
    /// Answers, for one application at a time, which dependencies of the requested modules can be
    /// removed.
    /// </summary>
    private readonly IModuleInstallationManager _moduleInstallationManager;

    public GetDependenciesSafeToUninstallSCH(ISolutionContext solutionContext, IModuleInstallationManager moduleInstallationManager)
    {
        _solutionContext = solutionContext;
        _moduleInstallationManager = moduleInstallationManager;
    }

    /// <summary>
    /// For each application, asks which of moduleIds' dependencies can be removed. It then merges
    /// the answers into one entry per module id, each listing every application it applies to.
    /// </summary>
    public async Task<List<InstalledModuleSearchResultDTO>> Handle(List<string> applicationIds, List<string> moduleIds, CancellationToken cancellationToken = default)
    {
        // Pairs are flattened as (applicationId, module) so the owning application is kept after
        // grouping by module id.
        var safeToUninstall = applicationIds.Select(applicationId =>
        {
            // These lookups are deferred until ToDictionary enumerates the chain, so each
            // application is queried exactly once, during that call.
            var application = _solutionContext.GetApplication(applicationId);
            // An application that returns no modules adds no pairs, so only modules reported by at
            // least one application get a row. Versions are sorted as parsed versions, not as
            // strings, so 10.0.0 ranks above 9.0.0. For example, if app A reports M 1.0.0 and app
            // B reports M 2.0.0, the group for M is ordered (B, 2.0.0) then (A, 1.0.0). The
            // summary row then shows 2.0.0, and the per-application list shows B before A.
            var modules = _moduleInstallationManager.GetDependenciesSafeToUninstall(application, moduleIds);
            // The application id is kept in a named tuple element so the flattening step can pair
            // it with each returned module.
            return (applicationId, modules);
        }).SelectMany(x => x.modules.Select(m => (x.applicationId, m)))
            .GroupBy(x => x.m.Id)
            .ToDictionary(x => x.Key, x => x
                .OrderByDescending(m => NuGetVersion.Parse(m.m.Version)));

        // The summary row for each module uses its highest version across applications. Rows are
        // sorted by module id.
        var result = safeToUninstall
            .Select(x => x.Value
                .First().m)
            .OrderBy(x => x.Id)
            .Select(x => InstalledModuleSearchResultDTO.Create(
                id: x.Id,
                summary: x.Summary,
                description: x.Description,
                authors: x.Authors,
                iconUrl: x.IconUrl,
                version: x.Version,
                isCompatible: ClientVersion.IsCompatible(x.SupportedClientVersions),
                supportedClientVersions: x.SupportedClientVersions,
                localPackageNotFound: x.LocalPackageNotFound,
                minimumLicenseRequired: null,
                installedInApplications: safeToUninstall[x.Id]
                    .Select(m => ApplicationInstalledModuleDTO.Create(
                        id: m.m.Id,
                        applicationId: m.applicationId,
                        summary: m.m.Summary,
                        description: m.m.Description,
                        authors: m.m.Authors,
                        iconUrl: m.m.IconUrl,
                        version: m.m.Version,
                        isCompatible: ClientVersion.IsCompatible(m.m.SupportedClientVersions),
                        supportedClientVersions: m.m.SupportedClientVersions,
                        localPackageNotFound: m.m.LocalPackageNotFound,
                        installationSettings: InstalledModuleInstallationSettingsDTO.Create(
                            enableFactoryExtensions: m.m.InstallationSettings.EnableFactoryExtensions,
                            installApplicationSettings: m.m.InstallationSettings.InstallApplicationSettings,
                            installDesignerMetadata: m.m.InstallationSettings.InstallDesignerMetadata,
                            installDesigners: m.m.InstallationSettings.InstallDesigners,
                            installTemplateOutputs: m.m.InstallationSettings.InstallTemplateOutputs
                        )
                    )).ToList()
            ))
            .ToList();

        // The list is empty when applicationIds is empty or no application reports any removable
        // dependency.
        return result;
    }
}
