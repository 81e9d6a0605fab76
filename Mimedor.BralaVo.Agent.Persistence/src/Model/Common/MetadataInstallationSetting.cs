/*
 * The root settings document for metadata installation. It names the target designer and lists the
 * packages to create under a createPackages wrapper, with each package written as a package item.
 */
using System.Xml.Serialization;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    [XmlRoot("settings")]
    public class MetadataInstallationSetting : PersistableBase<MetadataInstallationSetting>
    {
        [XmlElement("targetDesignerId")]
        public string TargetDesignerId { get; set; }
        [XmlArray("createPackages")]
        [XmlArrayItem("package")]
        public MetadataInstallationPackage[] Package { get; set; }

        public override string ToString() => TargetDesignerId;

        public void Save() => this.SaveIfChanged(null, false);
    }
}
