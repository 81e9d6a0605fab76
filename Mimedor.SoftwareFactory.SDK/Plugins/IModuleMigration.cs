namespace Mimedor.Plugins;

/// <summary>
/// Moves an application's data to or from one version of a module.
/// </summary>
public interface IModuleMigration
{
    string ModuleId { get; }
    string ModuleVersion { get; }
    void Up();
    void Down();
}
