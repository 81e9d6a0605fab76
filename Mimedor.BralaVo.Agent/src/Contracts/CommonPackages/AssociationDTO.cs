/*
 * Carries one association between two ends as a serializable data contract. It has a parameterless
 * constructor for serializers and a static Create factory that copies nine arguments into the nine
 * serialized properties. SourceEnd and TargetEnd each hold an AssociationEndDTO, so serializing
 * one association also serializes both ends and everything nested in them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages
{
    [DataContract]
    public class AssociationDTO
    {
        /// <summary>
        /// Leaves every property null, which is the state a caller sees before setting any member.
        /// </summary>
        public AssociationDTO()
        {
            this.Id = null;
            this.Comment = null;
            this.AssociationType = null;
            this.AssociationTypeId = null;
            this.ExternalReference = null;
            this.SourceEnd = null;
            this.TargetEnd = null;
            this.Stereotypes = null;
        }

        /// <summary>
        /// Assigns each argument to its matching property without checks, so null arguments pass
        /// through. The Stereotypes list is kept by reference, so later changes to the caller's
        /// list show up in this DTO.
        /// </summary>
        public static AssociationDTO Create(string id, string comment, string associationType, string associationTypeId, string externalReference, AssociationEndDTO sourceEnd, AssociationEndDTO targetEnd, List<StereotypeDTO> stereotypes, string absolutePath)
        {
            return new AssociationDTO
            {
                Id = id,
                Comment = comment,
                AssociationType = associationType,
                AssociationTypeId = associationTypeId,
                ExternalReference = externalReference,
                SourceEnd = sourceEnd,
                TargetEnd = targetEnd,
                Stereotypes = stereotypes,
                AbsolutePath = absolutePath
            };
        }

        [DataMember]
        public string Id { get; set; }
        
        [DataMember]
        public string Comment { get; set; }
        
        [DataMember]
        public string AssociationType { get; set; }

        [DataMember]
        public string AssociationTypeId { get; set; }
        
        [DataMember]
        public string ExternalReference { get; set; }
        
        [DataMember]
        public AssociationEndDTO SourceEnd { get; set; }
        
        [DataMember]
        public AssociationEndDTO TargetEnd { get; set; }

        [DataMember]
        public List<StereotypeDTO> Stereotypes { get; set; }
        
        [DataMember]
        public string AbsolutePath { get; set; }
    }
}
