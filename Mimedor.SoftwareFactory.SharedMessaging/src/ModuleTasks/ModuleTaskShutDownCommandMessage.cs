/*
 * Empty request-typed XML message whose type alone carries the meaning.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ModuleTaskShutDownCommandMessage : IRequestMessage<IMessage>
{
    public ModuleTaskShutDownCommandMessage()
    {
    }
}
