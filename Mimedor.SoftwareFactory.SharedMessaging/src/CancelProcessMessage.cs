/*
 * An empty message whose only meaning is its class name, which ProcessManager.Send writes as the
 * wrapper type.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class CancelProcessMessage : IMessage
{
}
