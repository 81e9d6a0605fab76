namespace Mimedor.Plugins;

public interface IModuleTask
{
}
