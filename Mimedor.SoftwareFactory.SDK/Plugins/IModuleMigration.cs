namespace Mimedor.Plugins;

public interface IModuleMigration
{
}
