/*
 * Describes a reference to a type: the target's TypeId and TypeName, its package, flags for
 * navigable, nullable and collection, its stereotypes and an optional generic form.
 * GenericTypeParameters holds further TypeReferenceDTO objects, so a generic reference forms a
 * tree; a reference with two type parameters has two child references, and each of those may nest
 * more.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages
{
    [DataContract]
    public class TypeReferenceDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string TypeId { get; set; }
        [DataMember]
        public bool IsNavigable { get; set; }
        [DataMember]
        public bool IsNullable { get; set; }
        [DataMember]
        public bool IsCollection { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public string TypeName { get; set; }
        [DataMember]
        public string GenericTypeId { get; set; }
        /// <summary>
        /// This may be null, because the constructor sets it to null rather than to an empty list,
        /// so code that recurses through parameters must check it first.
        /// </summary>
        [DataMember]
        public List<TypeReferenceDTO> GenericTypeParameters { get; set; }
        [DataMember]
        public List<StereotypeDTO> Stereotypes { get; set; }
        [DataMember]
        public string TypePackageName { get; set; }
        [DataMember]
        public string TypePackageId { get; set; }

        public TypeReferenceDTO()
        {
            Id = default;
            TypeId = default;
            GenericTypeParameters = default;
            Stereotypes = default;
            TypePackageName = default;
            TypePackageId = default;
        }

        /// <summary>
        /// The parameters are not in the order in which the properties are declared: typeName comes
        /// third, right after typeId, so positional callers must follow this signature. Both lists
        /// are kept by reference and are not copied.
        /// </summary>
        public static TypeReferenceDTO Create( string id, string typeId, string typeName, bool isNavigable, bool isNullable, bool isCollection, string comment, string genericTypeId, List<TypeReferenceDTO> genericTypeParameters, List<StereotypeDTO> stereotypes, string typePackageName, string typePackageId)
        {
            return new TypeReferenceDTO()
            {
                Id = id,
                TypeId = typeId,
                TypeName = typeName,
                IsNavigable = isNavigable,
                IsNullable = isNullable,
                IsCollection = isCollection,
                Comment = comment,
                GenericTypeId = genericTypeId,
                GenericTypeParameters = genericTypeParameters,
                Stereotypes = stereotypes,
                TypePackageName = typePackageName,
                TypePackageId = typePackageId
            };
        }
    }
}
