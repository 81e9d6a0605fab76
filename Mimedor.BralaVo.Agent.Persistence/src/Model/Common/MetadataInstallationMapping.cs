/*
 * An XML description of where an element is mapped: the application, metadata and mapping-settings
 * ids, plus an ordered path of target entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class MetadataInstallationMapping
    {
        [XmlElement("applicationId")]
        public string ApplicationId { get; set; }
        [XmlElement("metadataId")]
        public string MetadataId { get; set; }
        [XmlElement("mappingSettingsId")]
        public string MappingSettingsId { get; set; }
        [XmlArray("mappedPath")]
        [XmlArrayItem("target")]
        public List<MetadataInstallationMappingPathTarget>? Path { get; set; }
        /// <summary>
        /// Defaults to true, so the value remains true when the XML has no autoSyncTypeReference
        /// element.
        /// </summary>
        [XmlElement("autoSyncTypeReference")]
        public bool AutoSyncTypeReference { get; set; } = true;
    }
}
