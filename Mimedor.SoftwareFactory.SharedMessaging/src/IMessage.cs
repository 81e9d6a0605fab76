namespace Mimedor.SoftwareFactory.SharedMessaging;

/// <summary>
/// Marks a type that crosses the pipes between the agent and a host. Both ends map the IMessage
/// types of this assembly by their short name, so every message lives here.
/// </summary>
public interface IMessage
{
}
