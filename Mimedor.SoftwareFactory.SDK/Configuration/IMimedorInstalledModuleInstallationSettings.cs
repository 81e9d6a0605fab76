namespace Mimedor.Configuration;

/// <summary>
/// Which parts of a module were installed.
/// </summary>
public interface IMimedorInstalledModuleInstallationSettings
{
    bool EnableFactoryExtensions { get; }
    bool InstallDesigners { get; }
    bool InstallTemplateOutputs { get; }
    bool InstallDesignerMetadata { get; }
    bool InstallApplicationSettings { get; }
}
