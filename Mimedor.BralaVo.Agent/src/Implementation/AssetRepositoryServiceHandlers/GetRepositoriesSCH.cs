/*
 * Reads the configured asset repositories from the packaging-layer repository service and turns
 * each one into a transfer object with its name, address, full address, built-in flag and context.
 * The list comes back in the order the service yields it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.AssetRepositoryService;
using Mimedor.BralaVo.Packaging.Services;

namespace Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers;

/// <summary>
/// Handler for <see cref="AssetRepositoryService.GetRepositories"/>
/// </summary>
public class GetRepositoriesSCH
{
    private readonly Mimedor.BralaVo.Packaging.Services.IAssetRepositoryService _assetRepositoryService;
    /// <summary>
    /// Initializes a new instance of <see cref="GetRepositoriesSCH>"/>
    /// </summary>
    public GetRepositoriesSCH(Mimedor.BralaVo.Packaging.Services.IAssetRepositoryService assetRepositoryService)
    {
        _assetRepositoryService = assetRepositoryService;
    }

    /// <summary>
    /// Handler for <see cref="AssetRepositoryService.GetRepositories"/>
    /// </summary>
    public async Task<List<AssetRepositoryDTO>> Handle(CancellationToken cancellationToken = default)
    {
        // ToList makes the result a finished list rather than a deferred query over the service's
        // output. When no repositories are configured, the result is an empty list.
        return _assetRepositoryService.GetRepositories().Select(x => AssetRepositoryDTO.Create(x.Name, x.Address, x.FullAddress, x.IsBuiltIn, x.Context)).ToList();
    }
}
