/*
 * Serialized form of an association installed as metadata. It carries Id and TypeId attributes, an
 * optional type name, the two ends as child elements and a list of stereotypes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    /// <summary>
    /// This is an association definition installed into a package, with its two ends.
    /// </summary>
    public class MetadataInstallationAssociation
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("typeId")]
        public string TypeId { get; set; }
        /// <summary>
        /// Declared nullable, unlike Id and TypeId, so the type name may be missing from the file.
        /// </summary>
        [XmlAttribute("type")]
        public string? Type { get; set; }
        [XmlElement("sourceEnd")]
        public MetadataInstallationAssociationEnd SourceEnd { get; set; }
        [XmlElement("targetEnd")]
        public MetadataInstallationAssociationEnd TargetEnd { get; set; }
        /// <summary>
        /// Declared nullable but starts as an empty list, so a missing stereotypes element leaves
        /// it empty rather than null.
        /// </summary>
        [XmlArray("stereotypes")]
        [XmlArrayItem("stereotype")]
        public List<StereotypePersistable>? Stereotypes { get; set; } = new List<StereotypePersistable>();
    }
}
