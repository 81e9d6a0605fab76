/*
 * ProcessManager.Stop sends this first, then cancels its reader and closes both pipes.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ExitProcessMessage : IMessage
{
}
