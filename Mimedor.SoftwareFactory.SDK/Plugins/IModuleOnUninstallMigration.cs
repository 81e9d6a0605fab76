namespace Mimedor.Plugins;

public interface IModuleOnUninstallMigration
{
}
