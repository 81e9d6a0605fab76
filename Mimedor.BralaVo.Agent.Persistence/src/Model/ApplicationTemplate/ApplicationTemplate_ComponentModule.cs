using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    /// <summary>
    /// A module a component installs and what of it is installed. The install flags default to
    /// true, so a module listed without them is installed whole. A missing isIncludedByDefault or
    /// isRequired reads as null, which callers take as true.
    /// </summary>
    public class ApplicationTemplate_ComponentModule
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("enableFactoryExtensions")]
        public bool EnableFactoryExtensions { get; set; } = true;

        [XmlAttribute("installDesigners")]
        public bool InstallDesigners { get; set; } = true;

        [XmlAttribute("installTemplateOutputs")]
        public bool InstallTemplateOutputs { get; set; } = true;

        [XmlAttribute("installDesignerMetadata")]
        public bool InstallDesignerMetadata { get; set; } = true;

        [XmlAttribute("installApplicationSettings")]
        public bool InstallApplicationSettings { get; set; } = true;

        [XmlElement("isIncludedByDefault")]
        public bool? IsIncludedByDefault { get; set; }

        public bool ShouldSerializeIsIncludedByDefault() => IsIncludedByDefault.HasValue;

        [XmlElement("isRequired")]
        public bool? IsRequired { get; set; }

        public bool ShouldSerializeIsRequired() => IsRequired.HasValue;

        [XmlAttribute("isNew")]
        public bool IsNew { get; set; }

        [XmlAttribute("minimumLicenseRequired")]
        public string MinimumLicenseRequired { get; set; }
    }
}
