/*
 * Implements the module repository interface by forwarding each call to an IModulesService and
 * mapping its results onto the API types that callers use. Search, paging, filtering and storage
 * all happen on the service side. This class only turns criteria into query objects and turns the
 * returned data back into API types. When the service returns null for a download, details or a
 * version list, the miss is logged at debug level with the repository address and null is passed
 * on.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.ModulesSearch;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

public class HttpModuleRepository : IModuleRepository
{
    private readonly IModulesService _modulesService;

    /// <summary>
    /// Address identifies this repository in log messages; no request here is built from it.
    /// </summary>
    public HttpModuleRepository(string address, IModulesService modulesService)
    {
        Address = address;
        _modulesService = modulesService;
    }

    public string Address { get; }

    /// <summary>
    /// Paging numbers come back from the service unchanged, unlike the local repository, which
    /// works them out itself.
    /// </summary>
    public async Task<PagedResult<ModuleSearchResult>> SearchModules(ModuleSearchCriteria criteria, PagedSearchCriteria pagingCriteria, CancellationToken cancellationToken = default)
    {
        // Prerelease, compatibility and client version filters are sent with the query, so the
        // service decides which modules match.
        var results = await _modulesService.ModulesSearchAsync(ModulesSearchQuery.Create(
            ModulesPagingCriteriaDto.Create(pagingCriteria.PageNumber, pagingCriteria.PageSize),
            ModulesFilterCriteriaDto.Create(criteria.SearchString, criteria.ClientVersion, criteria.IncludePrerelease, criteria.IncludeIncompatible)), cancellationToken);

        return new PagedResult<ModuleSearchResult>
        {
            TotalCount = results.TotalCount,
            PageCount = results.PageCount,
            PageSize = results.PageSize,
            Page = results.Page,
            Data = results.Data.Select(x => new ModuleSearchResult
            {
                Authors = x.Authors,
                Id = x.Id,
                IconUrl = x.IconUrl,
                Summary = x.Summary,
                Version = x.Version,
                SupportedClientVersions = x.SupportedClientVersions,
                MinimumLicenseRequired = x.MinimumLicenseRequired,
            }).ToList()
        };
    }

    /// <summary>
    /// The returned version is the requested string, not one read from the downloaded file;
    /// onProgress is handed to the service unchanged.
    /// </summary>
    public async Task<ModuleFile> Download(string moduleId, string version, Action<ProgressAmount> onProgress = null, CancellationToken cancellationToken = default)
    {
        var result = await _modulesService.DownloadAsync(moduleId, version, onProgress, cancellationToken);
        if (result is null)
        {
            Log.Debug($"Module {moduleId} {version} not found at \"{Address}\"");
            return null;
        }

        return new ModuleFile
        {
            File = result,
            Version = version
        };
    }

    public async Task<ModuleVersionDetails> GetModuleVersionDetails(string moduleId, string version, CancellationToken cancellationToken = default)
    {
        var result = await _modulesService.GetModuleVersionDetailsAsync(moduleId, version, cancellationToken);
        if (result is null)
        {
            Log.Debug($"Module {moduleId} not found at \"{Address}\"");
            return null;
        }

        // Dependencies are mapped field by field into API dependency objects; every other field is
        // copied as returned.
        return new ModuleVersionDetails(
            identifier: result.Identifier,
            version: result.Version,
            description: result.Description,
            iconUrl: result.IconUrl,
            publishedDate: result.PublishedDate,
            authors: result.Authors,
            projectUrl: result.ProjectUrl,
            tags: result.Tags,
            releaseNotes: result.ReleaseNotes,
            supportedClientVersions: result.SupportedClientVersions,
            dependencies: result.Dependencies.Select(x => new Api.ModuleDependency(x.ModuleIdentifier, x.VersionSpec)).ToList(),
            minimumLicenseRequired: result.MinimumLicenseRequired
        );
    }

    /// <summary>
    /// The service filters by prerelease, compatibility and client version, but each version's
    /// compatibility flag is worked out again locally from its supported client versions, and the
    /// service's order is kept.
    /// </summary>
    public async Task<System.Collections.Generic.IList<ModuleVersion>> GetModuleVersions(string moduleId, bool includePreRelease, bool includeIncompatible, string clientVersion, CancellationToken cancellationToken)
    {
        var result = await _modulesService.GetModuleVersionsAsync(moduleId, includePreRelease, includeIncompatible, clientVersion, cancellationToken);
        if (result is null)
        {
            Log.Debug($"Module {moduleId} not found at \"{Address}\"");
            return null;
        }

        return result.Select(x => new ModuleVersion(
            version: x.Version,
            isCompatible: Mimedor.BralaVo.Common.ClientVersion.IsCompatible(x.SupportedClientVersions),
            minimumLicenseRequired: x.MinimumLicenseRequired)).ToList();
    }

    /// <summary>
    /// Passes null as the first argument of the command and forwards the flags and the stream
    /// unchanged; the stream is not read here.
    /// </summary>
    public async Task Upload(bool force, Guid? organizationId, bool unlisted, Stream stream, CancellationToken cancellationToken)
    {
        await _modulesService.UploadModuleAsync(UploadModuleCommand.Create(null, force, organizationId, unlisted, stream), cancellationToken);
    }
}
