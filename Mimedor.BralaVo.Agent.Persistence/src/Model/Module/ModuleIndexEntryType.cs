/*
 * Classifies module index entries, and XmlEnum fixes their lowercase, hyphenated XML names.
 * Unknown is first, so it is the default value.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public enum ModuleIndexEntryType
    {
        [XmlEnum("unknown")]
        Unknown,
        [XmlEnum("designer")]
        Designer,
        [XmlEnum("designer-settings")]
        DesignerSettings,
        [XmlEnum("package")]
        Package,
    }
}
