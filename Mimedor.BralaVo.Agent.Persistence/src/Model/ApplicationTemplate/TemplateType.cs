/*
 * XML enum for template kinds. Numbering starts at 1, so the default value 0 matches no member.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    public enum TemplateType
    {
        [XmlEnum("application-template")]
        ApplicationTemplate = 1,
        [XmlEnum("module-building")]
        ModuleBuilding,
        [XmlEnum("sample-solution")]
        SampleSolution
    }
}
