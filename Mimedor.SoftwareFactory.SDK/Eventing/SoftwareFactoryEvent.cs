namespace Mimedor.Eventing;

public class SoftwareFactoryEvent
{
}
