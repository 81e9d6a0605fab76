/*
 * An XML record of one package reference: the referenced package id, an include value, an external
 * flag and a relative path, each read from its own child element.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class MetadataInstallationPackageReference
    {
        [XmlElement("packageId")]
        public string PackageId { get; set; }
        [XmlElement("include")]
        public string Include { get; set; }
        [XmlElement("isExternal")]
        public bool IsExternal { get; set; }
        [XmlElement("relativePath")]
        public string RelativePath { get; set; }
    }
}
