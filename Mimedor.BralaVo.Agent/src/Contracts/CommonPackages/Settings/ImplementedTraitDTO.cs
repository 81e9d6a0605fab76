/*
 * Holds an Id and Name pair as a serializable data contract. The constructor leaves both null,
 * while Create sets both from its arguments unchanged.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ImplementedTraitDTO
    {
        public ImplementedTraitDTO()
        {
            Id = default;
            Name = default;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ImplementedTraitDTO Create(string id, string name)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ImplementedTraitDTO()
            {
                Id = id,
                Name = name,
            };
        }
    }
}
