/*
 * Stores per-module configuration overrides as individual files in a Mimedor.Modules.Config folder
 * under an application's directory, and finds them again by module id.
 */
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using System;
using System.IO;
using System.Linq;
using DirectoryInfo = System.IO.DirectoryInfo;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.PersistenceManagers;

public class PackageOverridePersistenceManager : BasePersistenceManager, IPackageOverridePersistenceManager
{
    private readonly ISolutionContext _context;

    public PackageOverridePersistenceManager(ISolutionContext context)
        : base(context.MetadataPath)
    {
        _context = context;
    }

    /// <summary>
    /// The file name comes only from settings.ModuleId and applicationId only selects the
    /// directory, so each module has at most one override file per application.
    /// </summary>
    public void SavePackageOverrides(string applicationId, ModuleConfigurationOverrides settings)
    {
        // Example: module "A.B" is saved as Mimedor.Modules.Config/A.B.module.config beside the
        // application file, overwriting earlier overrides.
        var overridesPath = Path.Combine(_context.GetApplicationDirectory(applicationId), "Mimedor.Modules.Config", $"{settings.ModuleId}.module.config");
        SaveIfChanged(overridesPath, settings);
    }

    /// <summary>
    /// Deserializes every *.module.config file directly inside that folder and matches on the
    /// ModuleId stored in each file, ignoring case, not on the file name. No match returns null,
    /// and two files with the same id make SingleOrDefault throw.
    /// </summary>
    public ModuleConfigurationOverrides GetPackageOverrides(string applicationId, string packageId)
    {
        return XmlSerializationHelper.LoadFromDirectory<ModuleConfigurationOverrides>(Path.Combine(_context.GetApplicationDirectory(applicationId), "Mimedor.Modules.Config"), "*.module.config", SearchOption.TopDirectoryOnly)
            .SingleOrDefault(x => x.ModuleId.Equals(packageId, StringComparison.InvariantCultureIgnoreCase));
    }
}
