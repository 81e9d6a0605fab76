/*
 * XML-serializable command naming a task, a module and a version range; versions travel as
 * strings, so no format is enforced here.
 */
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class RunModuleMigrationsCommand : IMessage
{
    public string TaskId { get; set; }
    public string ModuleId { get; set; }
    public string FromVersion { get; set; }
    public string ToVersion { get; set; }

    public RunModuleMigrationsCommand()
    {
    }
}
