namespace Mimedor.Eventing;

public interface IApplicationEventDispatcher
{
}
