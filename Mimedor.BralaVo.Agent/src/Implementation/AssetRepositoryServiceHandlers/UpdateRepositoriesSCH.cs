/*
 * Replaces the stored repository list with the caller's list, then reads the list back and returns
 * it in transfer form. The response comes from a fresh read rather than an echo of the input. It
 * therefore reflects whatever the service kept, including FullAddress, which is not copied from
 * the incoming objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.AssetRepositoryService;
using Mimedor.BralaVo.Packaging.Services;

namespace Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers;

/// <summary>
/// Handler for <see cref="AssetRepositoryService.UpdateRepositories"/>
/// </summary>
public class UpdateRepositoriesSCH
{
    private readonly Mimedor.BralaVo.Packaging.Services.IAssetRepositoryService _assetRepositoryService;
    /// <summary>
    /// Initializes a new instance of <see cref="UpdateRepositoriesSCH>"/>
    /// </summary>
    public UpdateRepositoriesSCH(Mimedor.BralaVo.Packaging.Services.IAssetRepositoryService assetRepositoryService)
    {
        _assetRepositoryService = assetRepositoryService;
    }

    /// <summary>
    /// Handler for <see cref="AssetRepositoryService.UpdateRepositories"/>
    /// </summary>
    public async Task<List<AssetRepositoryDTO>> Handle(List<AssetRepositoryDTO> repositories, CancellationToken cancellationToken = default)
    {
        // Order is each entry's zero-based position in the incoming list. For [A, B, C], A gets 0,
        // B gets 1 and C gets 2, so the caller sets the order purely by list position.
        _assetRepositoryService.UpdateRepositories(repositories.Select((x, index) => new Mimedor.BralaVo.Agent.Persistence.Model.AssetRepositoryEntry
        {
            Name = x.Name,
            Address = x.Address,
            IsBuiltIn = x.IsBuiltIn,
            Context = x.Context,
            Order = index,
        }).ToList());

        return _assetRepositoryService.GetRepositories().Select(x => AssetRepositoryDTO.Create(x.Name, x.Address, x.FullAddress, x.IsBuiltIn, x.Context)).ToList();
    }
}
