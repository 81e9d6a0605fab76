    /*
     * Carries a lookup pair of an integer Id and a Description as a data contract; Create fills
     * both properties in one call without checking either value.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonLookupService
{
    [DataContract]
    public class ProjectTypeLookupDTO
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Description { get; set; }

        public static ProjectTypeLookupDTO Create(int id, string description)
        {
            var result = new ProjectTypeLookupDTO();
            result.Id = id;
            result.Description = description;
            return result;
        }
    }
}
