/*
 * Keeps the list of asset repositories in one XML file under the metadata root, creating and
 * saving an empty list on first read so later reads load it from disk.
 */
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence;

public class AssetRepositoriesPersistenceManager : BasePersistenceManager, IAssetRepositoriesPersistenceManager
{
    private readonly string _filePath;

    public AssetRepositoriesPersistenceManager(ISolutionContext context) : base(context.MetadataPath)
    {
        _filePath = Path.Combine(RootPath, "AssetRepositories.xml");
    }

    public AssetRepositoriesPersistable Get()
    {
        // On a first read, the new empty record is written through Set before it is returned, so
        // the record already carries the path it was saved to.
        if (!FileSystem.Exists(_filePath))
        {
            var data = new AssetRepositoriesPersistable
            {
                AbsolutePath = _filePath,
                Entries = new AssetRepositoryEntry[0]
            };
            Set(data);
            return data;
        }
        return XmlSerializationHelper.LoadFromFile<AssetRepositoriesPersistable>(_filePath);
    }

    public void Set(AssetRepositoriesPersistable data)
    {
        SaveIfChanged(_filePath, data);
    }
}
