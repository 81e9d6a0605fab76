/*
 * Searches the module repository resolved from the given address and converts its paged result
 * into the contract DTO. The search criteria carry the running client's ClientVersion.Version
 * alongside the caller's prerelease and incompatibility flags. Page size and number are copied
 * from the caller's paging criteria.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class SearchPackagesSCH
{
    private readonly IModuleRepositoryProvider _moduleRepositoryProvider;

    public SearchPackagesSCH(IModuleRepositoryProvider moduleRepositoryProvider)
    {
        _moduleRepositoryProvider = moduleRepositoryProvider;
    }

    public async Task<PagedResultDTO<PackageSearchResultDTO>> Handle(
        string packageRepositoryFullAddress,
        string searchString,
        bool includePrerelease,
        bool includeIncompatible,
        PagedSearchCriteriaDTO pagingCriteria,
        CancellationToken cancellationToken = default)
    {
        // The same ClientVersion source feeds both the search criteria and the per-item
        // compatibility flag below.
        var result = await _moduleRepositoryProvider
            .Resolve(packageRepositoryFullAddress)
            .SearchModules(
                criteria: new ModuleSearchCriteria(
                    searchString: searchString,
                    clientVersion: ClientVersion.Version,
                    includePrerelease: includePrerelease,
                    includeIncompatible: includeIncompatible
                ),
                pagingCriteria: new PagedSearchCriteria()
                {
                    PageSize = pagingCriteria.PageSize,
                    PageNumber = pagingCriteria.PageNumber
                },
                cancellationToken: cancellationToken);

        // Paging totals are copied from the repository result as returned; only the items are
        // converted. Compatibility is computed here for each item by checking its
        // SupportedClientVersions with ClientVersion.IsCompatible, rather than taken from the
        // repository result.
        return new PagedResultDTO<PackageSearchResultDTO>(
            totalCount: result.TotalCount,
            pageCount: result.PageCount,
            pageSize: result.PageSize,
            page: result.Page,
            data: result.Data.Select(x => PackageSearchResultDTO.Create(
                    id: x.Id,
                    summary: x.Summary,
                    authors: x.Authors,
                    version: x.Version,
                    iconUrl: x.IconUrl,
                    isCompatible: ClientVersion.IsCompatible(x.SupportedClientVersions),
                    supportedClientVersions: x.SupportedClientVersions,
                    minimumLicenseRequired: x.MinimumLicenseRequired))
                .ToList());
    }
}
