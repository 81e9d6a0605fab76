namespace Mimedor.Plugins;

/// <summary>
/// Runs when its module is installed in an application.
/// </summary>
public interface IModuleOnInstallMigration
{
    string ModuleId { get; }
    void OnInstall();
}
