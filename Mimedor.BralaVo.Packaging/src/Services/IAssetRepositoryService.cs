/*
 * Reads the current asset repository list and replaces it from persisted entries.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Packaging.Services
{
    public interface IAssetRepositoryService
    {
        IList<IAssetRepository> GetRepositories();
        void UpdateRepositories(IList<AssetRepositoryEntry> repositories);
    }
}
