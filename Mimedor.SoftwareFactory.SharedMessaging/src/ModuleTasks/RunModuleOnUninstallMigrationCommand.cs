/*
 * Counterpart of the install-migration command with the same two ids; only its type tells the two
 * apart.
 */
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class RunModuleOnUninstallMigrationCommand : IMessage
{
    public string TaskId { get; set; }
    public string ModuleId { get; set; }

    public RunModuleOnUninstallMigrationCommand()
    {
    }
}
