namespace Mimedor.Plugins;

public interface ITypeActivator
{
}
