/*
 * An empty reply type that PromptAttachDebuggerMessage names as its response type.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class AcknowledgePromptAttachDebugger : IMessage
{
}
