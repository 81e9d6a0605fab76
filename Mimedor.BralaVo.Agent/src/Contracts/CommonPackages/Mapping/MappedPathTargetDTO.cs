    /*
     * One step of a mapping path: an element Id and Name, its Type, its specialization by name and
     * Id, and a type reference. Lists of these make up the Path and TargetPath members of the
     * mapping contracts. Create assigns the six values in parameter order.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping
{
    [DataContract]
    public class MappedPathTargetDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string Specialization { get; set; }
        [DataMember]
        public string SpecializationId { get; set; }
        [DataMember]
        public TypeReferenceDTO TypeReference { get; set; }

        public static MappedPathTargetDTO Create(string id, string name, string type, string specialization, string specializationId, TypeReferenceDTO typeReference)
        {
            var result = new MappedPathTargetDTO();
            result.Id = id;
            result.Name = name;
            result.Type = type;
            result.Specialization = specialization;
            result.SpecializationId = specializationId;
            result.TypeReference = typeReference;
            return result;
        }
    }
}
