/*
 * Records one migration by its version string, stored as an XML attribute.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class ModuleMigrationPersistable
{
    [XmlAttribute("version")]
    public string Version { get; set; }
}
