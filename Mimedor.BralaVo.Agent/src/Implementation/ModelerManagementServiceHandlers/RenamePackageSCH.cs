/*
 * Renames a package in place by loading the package file at the given path, setting its Name, and
 * saving it back.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers;

public class RenamePackageSCH
{
    public RenamePackageSCH()
    {
    }

    public async Task Handle(
        string packagePath,
        string newName,
        CancellationToken cancellationToken = default)
    {
        var packageModel = PackageModelPersistable.Load(packagePath, true);
        packageModel.Name = newName;
        packageModel.Save();
    }
}
