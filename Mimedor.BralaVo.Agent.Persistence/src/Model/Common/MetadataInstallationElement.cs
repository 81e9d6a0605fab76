/*
 * Describes one element to be installed, as an XML node. Its childElements array holds further
 * instances of the same class, so a whole tree of elements nests under one root. Alongside
 * identity attributes, it carries a type reference, metadata, stereotypes, one optional mapped
 * element plus element-to-element mappings, and an optional diagram.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class MetadataInstallationElement
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("typeId")]
        public string TypeId { get; set; }
        [XmlAttribute("type")]
        public string? Type { get; set; }
        [XmlElement("name")]
        public string? Name { get; set; }
        [XmlElement("typeReference")]
        public MetadataInstallationTypeReference TypeReference { get; set; }
        [XmlArray("metadata")]
        [XmlArrayItem("entry")]
        public List<GenericMetadataPersistable>? Metadata { get; set; } = new List<GenericMetadataPersistable>();
        /// <summary>
        /// Unlike the other collections here, this list has no initializer, so it is null until it
        /// is assigned or read from XML.
        /// </summary>
        [XmlArray("genericTypes")]
        [XmlArrayItem("name")]
        public List<string> GenericTypes { get; set; }
        [XmlElement("isMapped")]
        public bool IsMapped { get; set; }
        [XmlElement("mappedElement")]
        public MetadataInstallationMapping Mapping { get; set; }
        [XmlArray("stereotypes")]
        [XmlArrayItem("stereotype")]
        public List<StereotypePersistable> Stereotypes { get; set; } = new List<StereotypePersistable>();
        /// <summary>
        /// Only non-empty mappings are written. childElements has no such check, so an empty array
        /// still writes an empty wrapper element.
        /// </summary>
        public bool ShouldSerializeMappings() => Mappings.Any();
        [XmlArray("mappings")]
        [XmlArrayItem("mapping")]
        public List<ElementToElementMappingPersistable> Mappings { get; set; } = new List<ElementToElementMappingPersistable>();
        [XmlElement("isAbstract")]
        public bool IsAbstract { get; set; }
        [XmlArray("childElements")]
        [XmlArrayItem("element")]
        public MetadataInstallationElement[] ChildElements { get; set; } = System.Array.Empty<MetadataInstallationElement>();
        [XmlElement("comment")]
        public string? Comment { get; set; }
        [XmlElement("display")]
        public string? Display { get; set; }
        [XmlElement("value")]
        public string? Value { get; set; }
        [XmlElement("diagram")]
        public MetadataInstallationDiagram Diagram { get; set; }
        /// <summary>
        /// Formats as name, type and type id, for example "[Order] (Class - 42)".
        /// </summary>
        public override string ToString() => $"[{Name}] ({Type} - {TypeId})";
    }
}
