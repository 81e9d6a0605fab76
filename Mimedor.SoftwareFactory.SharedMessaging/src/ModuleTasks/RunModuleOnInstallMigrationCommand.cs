/*
 * XML-serializable command with only task and module ids; unlike the ranged migration command, it
 * has no versions.
 */
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class RunModuleOnInstallMigrationCommand : IMessage
{
    public string TaskId { get; set; }
    public string ModuleId { get; set; }

    public RunModuleOnInstallMigrationCommand()
    {
    }
}
