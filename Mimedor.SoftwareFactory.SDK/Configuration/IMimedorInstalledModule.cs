namespace Mimedor.Configuration;

/// <summary>
/// A module installed in an application, at the version it was installed.
/// </summary>
public interface IMimedorInstalledModule
{
    string ModuleId { get; }
    string Version { get; }
    /// <summary>
    /// True when the module was installed without factory extensions, designers or template
    /// outputs, so it brings metadata only.
    /// </summary>
    bool InstalledMetadataOnly { get; }
    IMimedorInstalledModuleInstallationSettings InstallationSettings { get; }
}
