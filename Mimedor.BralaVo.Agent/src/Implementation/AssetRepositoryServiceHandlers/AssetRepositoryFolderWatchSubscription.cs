/*
 * Subscription watching one repository folder, without subfolders, for last-write changes to
 * "*.imod" files; it keeps the folder path so events can name the repository.
 */
using System.IO;
using Mimedor.BralaVo.Agent.Services.FileWatching;

namespace Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers;

public class AssetRepositoryFolderWatchSubscription : FileWatchSubscription
{
    private const string ImodPattern = "*.imod";

    public string Repository { get; }

    public AssetRepositoryFolderWatchSubscription(string repository)
        : base(repository, new[] { WatchCriteria.Directory(repository, includeSubFolders: false, ImodPattern, NotifyFilters.LastWrite) })
    {
        Repository = repository;
    }
}
