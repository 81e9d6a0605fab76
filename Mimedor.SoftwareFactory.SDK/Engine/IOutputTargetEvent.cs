namespace Mimedor.Engine;

/// <summary>
/// An event emitted by an output target, passed on outwards through the containers that reference
/// the sender's container until a handler stops it.
/// </summary>
public interface IOutputTargetEvent<TEventData>
{
    IOutputTarget Sender { get; }
    TEventData Data { get; }
    void StopPropagation();
}
