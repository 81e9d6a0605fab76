/*
 * Describes a type reference in XML: a type id and name, flags for navigability, nullability and
 * collection, optional stereotypes, and generic type parameters. Each parameter is itself a type
 * reference, so generic types can nest to any depth.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class MetadataInstallationTypeReference
    {
        [XmlElement("typeId")]
        public string? TypeId { get; set; }
        [XmlElement("isNavigable")]
        public bool IsNavigable { get; set; }
        [XmlElement("isNullable")]
        public bool IsNullable { get; set; }
        [XmlElement("isCollection")]
        public bool IsCollection { get; set; }
        [XmlElement("typeName")]
        public string TypeName { get; set; }
        /// <summary>
        /// Each stereotype is written as a repeated stereotypes element with no wrapper, and the
        /// list stays null until it is assigned.
        /// </summary>
        [XmlElement("stereotypes")]
        public List<StereotypePersistable>? Stereotypes { get; set; }
        [XmlElement("genericTypeParameters")]
        public List<MetadataInstallationTypeReference> GenericTypeParameters { get; set; } = new List<MetadataInstallationTypeReference>();
    }
}
