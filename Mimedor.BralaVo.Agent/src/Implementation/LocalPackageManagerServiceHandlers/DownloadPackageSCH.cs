/*
 * Resolves a package repository from its full address through the injected provider, downloads one
 * package version from it, and copies the returned version and file bytes into a new
 * PackageFileDTO for the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class DownloadPackageSCH
{
    private readonly IModuleRepositoryProvider _moduleRepositoryProvider;

    public DownloadPackageSCH(IModuleRepositoryProvider moduleRepositoryProvider)
    {
        _moduleRepositoryProvider = moduleRepositoryProvider;
    }

    public async Task<PackageFileDTO> Handle(string packageRepositoryFullAddress, string packageId, string version, CancellationToken cancellationToken = default)
    {
        // The null-forgiving operator only quiets the compiler; if Resolve returns null, the
        // Download call on the next line throws a NullReferenceException.
        var repo = _moduleRepositoryProvider.Resolve(packageRepositoryFullAddress)!;
        var package = await repo.Download(packageId, version);

        return new PackageFileDTO()
        {
            Version = package.Version,
            File = package.File
        };
    }
}
