/*
 * Declares reading and replacing the single stored asset repositories record.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Persistence.Api;

public interface IAssetRepositoriesPersistenceManager
{
    AssetRepositoriesPersistable Get();
    void Set(AssetRepositoriesPersistable data);
}
