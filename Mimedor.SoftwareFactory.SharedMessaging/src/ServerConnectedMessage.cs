/*
 * ProcessManager.Run sends this empty message once both pipes are ready.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ServerConnectedMessage : IMessage
{
}
