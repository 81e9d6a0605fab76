/*
 * The XML shape of one end of an association: identity and naming fields, a type reference,
 * metadata entries, stereotypes, element-to-element mappings and nested child elements. Mappings
 * and child elements start empty and are written only when they contain items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class MetadataInstallationAssociationEnd
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlElement("type")]
        public string Type { get; set; }
        [XmlElement("typeId")]
        public string TypeId { get; set; }
        [XmlElement("name")]
        public string Name { get; set; }
        [XmlElement("display")]
        public string? Display { get; set; }
        [XmlElement("typeReference")]
        public MetadataInstallationTypeReference TypeReference { get; set; }
        [XmlArray("metadata")]
        [XmlArrayItem("entry")]
        public List<GenericMetadataPersistable> Metadata { get; set; } = new List<GenericMetadataPersistable>();
        /// <summary>
        /// With XmlElement on a list, each stereotype is written as its own repeated stereotypes
        /// element with no wrapper. The list stays null until it is assigned.
        /// </summary>
        [XmlElement("stereotypes")]
        public List<StereotypePersistable>? Stereotypes { get; set; }
        /// <summary>
        /// XmlSerializer finds ShouldSerialize methods by naming convention, so an empty mappings
        /// list produces no mappings element at all.
        /// </summary>
        public bool ShouldSerializeMappings() => Mappings.Any();
        [XmlArray("mappings")]
        [XmlArrayItem("mapping")]
        public List<ElementToElementMappingPersistable> Mappings { get; set; } = new List<ElementToElementMappingPersistable>();
        public bool ShouldSerializeChildElements() => ChildElements.Any();
        [XmlArray("childElements")]
        [XmlArrayItem("element")]
        public MetadataInstallationElement[] ChildElements { get; set; } = System.Array.Empty<MetadataInstallationElement>();
    }
}
