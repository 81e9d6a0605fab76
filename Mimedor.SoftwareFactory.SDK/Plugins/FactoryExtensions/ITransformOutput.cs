namespace Mimedor.Plugins.FactoryExtensions;

public interface ITransformOutput
{
}
