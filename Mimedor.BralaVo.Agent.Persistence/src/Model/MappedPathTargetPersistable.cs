/*
 * Describes one step in a mapping path as XML attributes, with an optional nested type reference;
 * the ShouldSerialize methods keep SpecializationId and TypeReference out of the output while they
 * are null.
 */
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public class MappedPathTargetPersistable : IMappedPathTargetPersistable
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("specialization")]
        public string Specialization { get; set; }

        [XmlAttribute("specializationId")]
        public string SpecializationId { get; set; }

        public bool ShouldSerializeSpecializationId()
        {
            return SpecializationId != null;
        }

        [XmlElement("typeReference")]
        public TypeReferencePersistable TypeReference { get; set; }

        public bool ShouldSerializeTypeReference()
        {
            return TypeReference != null;
        }

        /// <summary>
        /// The interface setter keeps only TypeReferencePersistable values; any other
        /// implementation is stored as null, so it is then left out when serialized.
        /// </summary>
        ITypeReferencePersistable IMappedPathTargetPersistable.TypeReference
        {
            get { return TypeReference; }
            set { TypeReference = value as TypeReferencePersistable; }
        }
    }
}
