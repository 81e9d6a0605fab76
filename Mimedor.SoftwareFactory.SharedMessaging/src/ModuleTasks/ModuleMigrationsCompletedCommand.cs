/*
 * XML-serializable command holding only a task id; the empty constructor serves XmlSerializer.
 */
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ModuleMigrationsCompletedCommand : IMessage
{
    public string TaskId { get; set; }

    public ModuleMigrationsCompletedCommand()
    {
    }
}
