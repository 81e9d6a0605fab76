/*
 * Describes one asset repository source and decides whether it is a local folder or a remote URL.
 * Instances can only be built through GetBuiltIn, which returns a fixed global entry with
 * IsBuiltIn set, or through Create. Create maps a persisted entry and resolves a relative local
 * path against an optional root directory.
 */
using System;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Packaging.Services;

public class AssetRepository : IAssetRepository
{
    private AssetRepository()
    {

    }

    public string Address { get; private set; }
    public string FullAddress { get; private set; }
    public string Name { get; private set; }
    public RepositoryContext Context { get; private set; }
    public bool IsBuiltIn { get; private set; }
    public bool IsFileBased { get; private set; }

    public static IAssetRepository GetBuiltIn()
    {
        return new AssetRepository
        {
            Address = "https://assets.example/",
            FullAddress = "https://assets.example/",
            Name = "https://assets.example/",
            IsBuiltIn = true,
            IsFileBased = false,
            Context = RepositoryContext.Global
        };
    }

    public static IAssetRepository Create(AssetRepositoryEntry assetRepositoryEntry, RepositoryContext context,
        string rootDirectory = null)
    {

        // An address counts as file based when it is not an absolute URI or when it is a file URI.
        // The null-conditional is only reached after TryCreate has succeeded.
        var isFile =  !Uri.TryCreate(assetRepositoryEntry.Address, UriKind.Absolute, out var uri) ||
           ((uri?.IsFile ?? false));
        return new AssetRepository
        {
            Address = assetRepositoryEntry.Address,
            FullAddress = isFile && !string.IsNullOrWhiteSpace(rootDirectory) &&
                !Path.IsPathRooted(assetRepositoryEntry.Address)
                ? Path.GetFullPath(Path.Combine(rootDirectory, assetRepositoryEntry.Address))
                : assetRepositoryEntry.Address,
            Name = assetRepositoryEntry.Name,
            IsBuiltIn = assetRepositoryEntry.IsBuiltIn,
            IsFileBased = isFile,
            Context = context
        };

    }

    public override string ToString()
    {
        return $"Name = '{Name}', Address = '{Address}', IsBuiltIn = '{IsBuiltIn}'";
    }
}
