/*
 * Finds the installed modules that depend on any of the given module ids across several
 * applications, and reports each such module once. For each application, Handle asks the
 * installation manager for the dependants and tags each one with its application id. It then
 * groups the results by module id and orders each group by parsed version. Each group becomes one
 * search result built from both the newest install and the whole group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Newtonsoft.Json.Linq;

#nullable enable
namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers
{
    /// <summary>
    /// Stateless apart from its two injected services, so a single instance can serve repeated
    /// calls.
    /// </summary>
    public class GetPackagesThatDependOnSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly IModuleInstallationManager _moduleInstallationManager;

        public GetPackagesThatDependOnSCH(
            ISolutionContext solutionContext,
            IModuleInstallationManager moduleInstallationManager)
        {
            _solutionContext = solutionContext;
            _moduleInstallationManager = moduleInstallationManager;
        }

        /// <summary>
        /// No application ids, or no dependants found, yields an empty list. Example: module X is
        /// installed in application A at 1.2.0 and in application B at 2.0.0. The result is one
        /// entry for X at 2.0.0, and its installedInApplications lists B before A, because it
        /// follows the group's newest-first order.
        /// </summary>
        public async Task<List<InstalledModuleSearchResultDTO>> Handle(List<string> applicationIds, List<string> moduleIds, CancellationToken cancellationToken = default)
        {
            // Each module is paired with its application id before flattening, so the origin of
            // each install survives the grouping. Versions are compared with NuGetVersion.Parse
            // rather than as strings, so 1.10.0 sorts above 1.9.0.
            var dependingModules = applicationIds
                .Select(applicationId =>
                {
                    var application = _solutionContext.GetApplication(applicationId);
                    var modules = _moduleInstallationManager.GetModulesThatDependOn(application, moduleIds);
                    return (applicationId, modules);
                })
                .SelectMany(x => x.modules.Select(m => (x.applicationId, m)))
                .GroupBy(x => x.m.Id)
                .ToDictionary(x => x.Key, x => x.OrderByDescending(m => NuGetVersion.Parse(m.m.Version)));
            // The newest install in each group supplies the top-level entry, while
            // installedInApplications lists every install in the group, each with its own application
            // id and version. The final list is ordered by module id.
            return dependingModules
                  .Select(x => x.Value.First().m)
                  .ToList()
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
                      installedInApplications: dependingModules[x.Id]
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
                                              installTemplateOutputs: m.m.InstallationSettings.InstallTemplateOutputs)))
                      .ToList()))
                      .OrderBy(x => x.Id).ToList();
        }
    }
}
