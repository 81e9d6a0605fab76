namespace Mimedor.Plugins;

/// <summary>
/// Runs when its module is uninstalled from an application.
/// </summary>
public interface IModuleOnUninstallMigration
{
    string ModuleId { get; }
    void OnUninstall();
}
