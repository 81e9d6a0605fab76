/*
 * ProcessManager sends this in reply to ServerConnectedMessage and has a handler that logs it.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ClientConnectedMessage : IMessage
{
}
