/*
 * An XML-bound record of four string type identifiers, for package, folder, role and template
 * output. Each one is read from and written to its own child element.
 */
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public class DesignerOutputConfiguration
{
    [XmlElement("packageTypeId")]
    public string PackageTypeId { get; set; }
    [XmlElement("folderTypeId")]
    public string FolderTypeId { get; set; }
    [XmlElement("roleTypeId")]
    public string RoleTypeId { get; set; }
    [XmlElement("templateOutputTypeId")]
    public string TemplateOutputTypeId { get; set; }
}
