using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Services.Api;

/// <summary>
/// Describes one module moving between versions. A null FromVersion means a fresh install and a
/// null ToVersion means an uninstall.
/// </summary>
public readonly record struct ModuleVersionChange(
    string Id,
    string FromVersion,
    string ToVersion,
    ModuleInstallationSettings InstallationSettings,
    Persistence.Model.Module.ModuleConfigurationPersistable Configuration,
    Persistence.Model.Module.ModuleConfigurationPersistable PreviousVersionConfiguration)
{
    /// <summary>
    /// A fresh install, or any install into a new application, runs the on-install migration unless
    /// the module config has a migrations key without one.
    /// </summary>
    public bool MustRunOnInstallMigration(bool isForNewApplication = false)
    {
        if (!isForNewApplication && FromVersion != null) // Not a new install
        {
            return false;
        }
        return Configuration?.Migrations == null || Configuration.Migrations.HasOnInstallMigration; // If no migrations key in modules.config then we run it
    }

    /// <summary>
    /// Runs only for a real upgrade, for example 1.2.0 to 1.3.0. Reinstalling the same version or
    /// downgrading returns false, and both versions must parse as semantic versions.
    /// </summary>
    public bool MustRunUpgradeMigrations()
    {
        if (FromVersion == null || // New install
            ToVersion == null ||   // Uninstall of a module
            SemanticVersion.Parse(ToVersion) <= SemanticVersion.Parse(FromVersion)) // Downgrade of a module
        {
            return false;
        }

        return Configuration?.Migrations == null || Configuration.Migrations.HasMigrationBetween(FromVersion, ToVersion); // If no migrations key in modules.config then we run it
    }

    /// <summary>
    /// Mirror of the upgrade check, for example 1.3.0 to 1.2.0. The same version or a higher target
    /// returns false.
    /// </summary>
    public bool MustRunDowngradeMigrations()
    {
        if (FromVersion == null || ToVersion == null || SemanticVersion.Parse(ToVersion) >= SemanticVersion.Parse(FromVersion))
        {
            return false;
        }

        // The same range check as upgrades, passed as from then to, so the higher version comes
        // first here.
        return Configuration?.Migrations == null || Configuration.Migrations.HasMigrationBetween(FromVersion, ToVersion);
    }

    /// <summary>
    /// Only an uninstall, with a null ToVersion, can need the on-uninstall migration.
    /// </summary>
    public bool MustRunOnUninstallMigration()
    {
        if (ToVersion != null)
        {
            return false;
        }
        return Configuration?.Migrations == null || Configuration.Migrations.HasOnUninstallMigration; // If no migrations key in modules.config then we run it
    }

}
