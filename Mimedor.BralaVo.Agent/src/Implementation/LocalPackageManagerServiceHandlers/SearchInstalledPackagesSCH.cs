/*
 * Handle searches each application's installed modules and merges the hits by module Id into one
 * result per Id. Each hit is tagged with its application Id and grouped by module Id. Each group
 * is sorted by NuGet version, highest first. Each group becomes one result: the top-level fields
 * come from the highest-version hit, and every hit in the group is listed as an
 * installed-in-application entry. For example, module A at 1.2.0 in app X and at 2.0.0 in app Y
 * gives one result at 2.0.0, listing Y and then X. NuGetVersion.Parse throws on any version string
 * it cannot parse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

/// <summary>
/// Searches installed modules across several applications and returns one result per module Id.
/// </summary>
public class SearchInstalledPackagesSCH
{
    /// <summary>
    /// SearchModules on this manager finds the matching installed modules in one application.
    /// </summary>
    private readonly IModulePersistenceManager _modulePersistenceManager;
    private readonly ISolutionService _solutionService;

    public SearchInstalledPackagesSCH(
        IModulePersistenceManager modulePersistenceManager,
        ISolutionService solutionService)
    {
        _modulePersistenceManager = modulePersistenceManager;
        _solutionService = solutionService;
    }

    /// <summary>
    /// The token is not used. An empty applicationIds list gives an empty result.
    /// </summary>
    public async Task<List<InstalledModuleSearchResultDTO>> Handle(
        List<string> applicationIds,
        string searchString,
        CancellationToken cancellationToken = default)
    {
        // Need to first gather the search done across all apps to get the collective version
        var packages = applicationIds
            .SelectMany(applicationId =>
                _modulePersistenceManager.SearchModules(applicationId, searchString)
                    .Select(m => (ApplicationId: applicationId, Module: m)))
            .GroupBy(x => x.Module.Id)
            .ToDictionary(x => x.Key, x => x
                .OrderByDescending(m => NuGetVersion.Parse(m.Module.Version)));

        // Results are ordered by module Id with the default string comparer.
        return packages
            .OrderBy(x => x.Key)
            .Select(x =>
            {
                // Gets the latest version individually
                var module = x.Value.First();

                // x.Value and packages[x.Key] are the same sorted sequence, and the sort is
                // deferred, so it runs again each time the sequence is enumerated. Hits with equal
                // versions keep their search order, because OrderByDescending is a stable sort.
                // isCompatible is worked out separately for the top-level hit and for each
                // application's entry, each from its own SupportedClientVersions.
                // minimumLicenseRequired is always passed as null here.
                return InstalledModuleSearchResultDTO.Create(
                    id: module.Module.Id,
                    summary: module.Module.Summary,
                    description: module.Module.Description,
                    authors: module.Module.Authors,
                    iconUrl: module.Module.IconUrl,
                    version: module.Module.Version,
                    isCompatible: ClientVersion.IsCompatible(module.Module.SupportedClientVersions),
                    supportedClientVersions: module.Module.SupportedClientVersions,
                    localPackageNotFound: module.Module.LocalPackageNotFound,
                    minimumLicenseRequired: null,
                    installedInApplications: packages[x.Key]
                        .Select(m => ApplicationInstalledModuleDTO.Create(
                            applicationId: m.ApplicationId,
                            id: m.Module.Id,
                            summary: m.Module.Summary,
                            description: m.Module.Description,
                            authors: m.Module.Authors,
                            iconUrl: m.Module.IconUrl,
                            version: m.Module.Version,
                            isCompatible: ClientVersion.IsCompatible(m.Module.SupportedClientVersions),
                            supportedClientVersions: m.Module.SupportedClientVersions,
                            localPackageNotFound: m.Module.LocalPackageNotFound,
                            installationSettings: InstalledModuleInstallationSettingsDTO.Create(
                                m.Module.InstallationSettings.EnableFactoryExtensions,
                                m.Module.InstallationSettings.InstallApplicationSettings,
                                m.Module.InstallationSettings.InstallDesignerMetadata,
                                m.Module.InstallationSettings.InstallDesigners,
                                m.Module.InstallationSettings.InstallTemplateOutputs)))
                        .ToList());
            })
            .ToList();
    }
}
