/*
 * Describes the XML layout of an "application" root element: one "configuration" element mapped to
 * ApplicationConfiguration and a "metadata" list whose items are "location" elements, read and
 * written through PersistableBase.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    [XmlRoot("application")]
    public class ApplicationMigrationToV2_2_0Persistable : PersistableBase<ApplicationMigrationToV2_2_0Persistable>
    {
        [XmlElement("configuration")]
        public Configuration.ApplicationConfiguration Configuration { get; set; }

        [XmlArray("metadata")]
        [XmlArrayItem("location")]
        public List<ApplicationMetadataLocation> MetadataLocations { get; set; }
    }
}
