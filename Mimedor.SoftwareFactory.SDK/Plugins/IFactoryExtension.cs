namespace Mimedor.Plugins;

public interface IFactoryExtension
{
}
