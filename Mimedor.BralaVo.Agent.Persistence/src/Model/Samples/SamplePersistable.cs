/*
 * Describes one sample as a sample root element whose id, version, supported client versions,
 * display name, short description, image URL, authors and priority are each child elements;
 * loading and saving come from PersistableBase. An absent priority element leaves Priority at 0.
 */
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Samples
{
    [XmlRoot("sample")]
    public class SamplePersistable : PersistableBase<SamplePersistable>
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }

        [XmlElement("supportedClientVersions")]
        public string SupportedClientVersions { get; set; }

        [XmlElement("displayName")]
        public string DisplayName { get; set; }

        [XmlElement("shortDescription")]
        public string ShortDescription { get; set; }

        [XmlElement("imageUrl")]
        public string ImageUrl { get; set; }

        [XmlElement("authors")]
        public string Authors { get; set; }

        [XmlElement("priority")]
        public int Priority { get; set; }
    }
}
