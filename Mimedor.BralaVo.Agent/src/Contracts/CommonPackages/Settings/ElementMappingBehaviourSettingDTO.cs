/*
 * Wraps a single flag, AutoSelectChildren, which serves as the Behaviour part of an
 * ElementMappingSettingDTO. A new instance starts with the flag false.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementMappingBehaviourSettingDTO
    {
        [DataMember]
        public bool AutoSelectChildren { get; set; }

        public ElementMappingBehaviourSettingDTO()
        {
        }

        /// <summary>
        /// Sets the flag from the argument. This is the only way to set it other than the property
        /// setter.
        /// </summary>
        public static ElementMappingBehaviourSettingDTO Create( bool autoSelectChildren )
        {
            return new ElementMappingBehaviourSettingDTO()
            {
                AutoSelectChildren = autoSelectChildren,
            };
        }
    }
}
