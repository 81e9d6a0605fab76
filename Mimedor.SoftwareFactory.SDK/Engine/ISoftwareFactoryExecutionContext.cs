namespace Mimedor.Engine;

public interface ISoftwareFactoryExecutionContext
{
}
