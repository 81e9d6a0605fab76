/*
 * XML-serializable event pairing a task id with exception text, which is carried as a plain
 * string.
 */
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ModuleMigrationFailedEventMessage : IMessage
{
    public string TaskId { get; set; }
    public string ExceptionAsString { get; set; }

    public ModuleMigrationFailedEventMessage()
    {
    }
}
