/*
 * Pairs a SizeSettingsDTO with a PositionSettingsDTO for element stereotype visuals. Both start
 * null and are set only through Create or the setters.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementStereotypeVisualSettingsDTO
    {
        [DataMember]
        public SizeSettingsDTO Size { get; set; }

        [DataMember]
        public PositionSettingsDTO Position { get; set; }
        

        public ElementStereotypeVisualSettingsDTO()
        {
            Size = default;
            Position = default;
        }

        /// <summary>
        /// Keeps both objects by reference, without copying them, so a caller that changes them
        /// afterwards also changes this setting.
        /// </summary>
        public static ElementStereotypeVisualSettingsDTO Create( SizeSettingsDTO size, PositionSettingsDTO position)
        {
            return new ElementStereotypeVisualSettingsDTO()
            {
                Size = size,
                Position = position,
            };
        }
    }
}
