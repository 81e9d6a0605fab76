/*
 * Describes one package to create during metadata installation. It carries identity attributes,
 * metadata, stereotypes, the elements and associations that populate the package, and references
 * to other packages. Inside a settings document each instance is written as a package item, so the
 * settings root name applies only when an instance is serialized on its own.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    [XmlRoot("settings")]
    public class MetadataInstallationPackage : PersistableBase<MetadataInstallationSetting>
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("typeId")]
        public string TypeId { get; set; }
        [XmlAttribute("type")]
        public string? Type { get; set; }
        [XmlElement("name")]
        public string? Name { get; set; }
        [XmlArray("metadata")]
        [XmlArrayItem("entry")]
        public List<GenericMetadataPersistable>? Metadata { get; set; } = new List<GenericMetadataPersistable>();
        [XmlArray("stereotypes")]
        [XmlArrayItem("stereotype")]
        public List<StereotypePersistable>? Stereotypes { get; set; } = new List<StereotypePersistable>();
        /// <summary>
        /// Holds only the top-level elements; deeper ones live in each element's ChildElements.
        /// </summary>
        [XmlArray("childElements")]
        [XmlArrayItem("element")]
        public MetadataInstallationElement[] Elements { get; set; } = System.Array.Empty<MetadataInstallationElement>();
        [XmlArray("associations")]
        [XmlArrayItem("association")]
        public MetadataInstallationAssociation[] Associations { get; set; } = System.Array.Empty<MetadataInstallationAssociation>();
        /// <summary>
        /// Unlike Elements and Associations, References is a nullable list, so code reading it
        /// should allow for null after assignment.
        /// </summary>
        [XmlArray("references")]
        [XmlArrayItem("reference")]
        public List<MetadataInstallationPackageReference>? References { get; set; } = new List<MetadataInstallationPackageReference>();
        /// <summary>
        /// Uses the same "[name] (type - typeId)" format as MetadataInstallationElement.
        /// </summary>
        public override string? ToString() => $"[{Name}] ({Type} - {TypeId})";
    }
}
