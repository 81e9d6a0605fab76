/*
 * Wraps a single list of TargetTypeOptionDTO entries in a serializable data contract, and
 * ModelerSettingsDTO holds one instance of it. The constructor leaves the list null. Create stores
 * the caller's list by reference, so later changes to that list are visible here.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class StereotypeSettingsDTO
    {
        public StereotypeSettingsDTO()
        {
            TargetTypeOptions = default;
        }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.StereotypeSettingsDTO Create(List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeOptionDTO> targetTypeOptions)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.StereotypeSettingsDTO()
            {
                TargetTypeOptions = targetTypeOptions,
            };
        }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeOptionDTO> TargetTypeOptions { get; set; }
    }
}
