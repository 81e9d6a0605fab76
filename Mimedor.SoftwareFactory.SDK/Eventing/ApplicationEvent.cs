namespace Mimedor.Eventing;

public class ApplicationEvent
{
}
