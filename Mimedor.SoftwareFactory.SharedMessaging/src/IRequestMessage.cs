namespace Mimedor.SoftwareFactory.SharedMessaging;

/// <summary>
/// A message sent with SendAndWait, which blocks until a message of type TResponse comes back.
/// </summary>
public interface IRequestMessage<TResponse> : IMessage
{
}
