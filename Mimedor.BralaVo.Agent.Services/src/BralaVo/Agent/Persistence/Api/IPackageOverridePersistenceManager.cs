using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Persistence.Api
{
    /// <summary>
    /// Manager for handling package overrides.
    /// </summary>
    public interface IPackageOverridePersistenceManager
    {
        /// <summary>
        /// Saves the package overrides to disk.
        /// </summary>
        void SavePackageOverrides(string applicationId, ModuleConfigurationOverrides settings);

        /// <summary>
        /// Retrieves the package overrides for a given package.
        /// </summary>
        ModuleConfigurationOverrides GetPackageOverrides(string applicationId, string packageId);
    }
}
