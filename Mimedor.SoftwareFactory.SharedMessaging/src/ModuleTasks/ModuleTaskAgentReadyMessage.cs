/*
 * Typed as IRequestMessage<IMessage> but with no fields, so its type alone carries the meaning.
 */
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ModuleTaskAgentReadyMessage : IRequestMessage<IMessage>
{
    public ModuleTaskAgentReadyMessage()
    {
    }
}
