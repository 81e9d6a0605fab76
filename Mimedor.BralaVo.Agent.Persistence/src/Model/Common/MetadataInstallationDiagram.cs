/*
 * An XML holder for a diagram's target package id.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class MetadataInstallationDiagram
    {
        [XmlElement("targetPackageId")]
        public string TargetPackageId { get; set; }
    }
}
