using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.Persistence;


namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    /// <summary>
    /// Used to capture how to extract a piece of information from a source application during a Model Mapping. It allows
    /// one to specify paths of associations to follow and/or stereotypes to follow to get to the required piece of
    /// information. It also specifies a target element to map to (e.g. this is a pointer to the DocumentElement on a
    /// Domain Class).
    /// </summary>
    public class BasicMappingModelPersistable : IBasicMappingModelPersistable
    {
        /// <summary>
        /// Indicates whether this mapping model is the root mapping (first in the array of mapping model in a <see cref="ModelMap"/>).
        /// </summary>
        [XmlAttribute("isRoot")]
        public bool IsRootMapping
        {
            get; set;
        }

        /// <summary>
        /// XmlSerializer calls this to decide whether to write isRoot. The attribute is written
        /// only when true, and an absent attribute loads as false.
        /// </summary>
        public bool ShouldSerializeIsRootMapping()
        {
            return IsRootMapping;
        }

        /// <summary>
        /// Indicates whether the mapping model should populate the <see cref="MappedPathTargetPersistable.TypeReference"/> on
        /// the <see cref="MappedPathTargetPersistable"/>s in the <see cref="Path"/>.
        /// </summary>
        [XmlElement("autoSyncTypeReference")]
        public bool AutoSyncTypeReference { get; set; } = true;

        /// <summary>
        /// Indicates the applicationId of the application this mapping model comes from.
        /// </summary>
        [XmlElement("applicationId")]
        public string ApplicationId { get; set; }

        /// <summary>
        /// Indicates the metadata Id being mapped from within the application.
        /// </summary>
        [XmlElement("metadataId")]
        public string MetadataId { get; set; }

        /// <summary>
        /// Used to distinguish different ways the data could be mapped e.g. you could map EntityAttributes to
        /// PrimaryKeys, Lookups or just generic Data Mappings for an Entity.
        /// </summary>
        [XmlElement("mappingSettingsId")]
        public string MappingSettingsId { get; set; }

        /// <summary>
        /// Indicates the element type being mapped to in the target element.
        /// </summary>
        [XmlElement("targetClassId")]
        public string TargetElementId { get; set; }

        /// <summary>
        /// Indicates path to take within the source application model to collect the information, to finally map back
        /// into the target element.
        /// </summary>
        [XmlArray("mappedPath")]
        [XmlArrayItem("target")]
        public List<MappedPathTargetPersistable> Path { get; set; }

        /// <summary>
        /// Path has no initializer. On a newly constructed model, and after a load with no
        /// mappedPath element, this returns null rather than an empty sequence.
        /// </summary>
        IEnumerable<IMappedPathTargetPersistable> IBasicMappingModelPersistable.Path => Path;
    }
}
