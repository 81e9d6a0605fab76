/*
 * Holds an Id and Name pair as a serializable data contract, used for the script reference and
 * dependencies of SuggestionSettingsDTO. The constructor leaves both null, and Create sets them
 * unchanged.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class TargetReferenceDTO
    {
        public TargetReferenceDTO()
        {
            Id = default;
            Name = default;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetReferenceDTO Create(string id, string name)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetReferenceDTO()
            {
                Id = id,
                Name = name,
            };
        }
    }
}
