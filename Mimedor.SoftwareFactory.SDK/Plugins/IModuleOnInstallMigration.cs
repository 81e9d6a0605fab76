namespace Mimedor.Plugins;

public interface IModuleOnInstallMigration
{
}
