namespace Mimedor.Eventing;

public interface ISoftwareFactoryEventDispatcher
{
}
