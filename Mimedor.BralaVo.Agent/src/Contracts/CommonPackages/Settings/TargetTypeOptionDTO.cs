/*
 * Pairs a specialization type string with display text in a serializable data contract. Lists of
 * it appear in StereotypeSettingsDTO and as lookup types in MappingSettingsDTO. The constructor
 * leaves both null, and Create copies its two strings in order, specialization type first.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class TargetTypeOptionDTO
    {
        public TargetTypeOptionDTO()
        {
            SpecializationType = default;
            DisplayText = default;
        }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeOptionDTO Create(string specializationType, string displayText)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeOptionDTO()
            {
                SpecializationType = specializationType,
                DisplayText = displayText,
            };
        }

        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string DisplayText { get; set; }
    }
}
