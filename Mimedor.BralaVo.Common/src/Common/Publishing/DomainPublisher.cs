namespace Mimedor.BralaVo.Common.Publishing;

/// <summary>
/// Process-wide access to the dispatcher that the container set up; null until Set is called.
/// </summary>
public static class DomainPublisher
{
    public static IDomainEventDispatcher Instance { get; private set; }

    public static void Set(IDomainEventDispatcher dispatcher)
    {
        Instance = dispatcher;
    }
}
