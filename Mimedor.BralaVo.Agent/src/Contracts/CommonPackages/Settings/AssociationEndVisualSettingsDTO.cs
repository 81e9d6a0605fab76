/*
 * Carries the visual settings for one end of an association: two text labels and two pointer
 * shapes, each an AssociationPointerSettingsDTO. Create fills every property in one call, and
 * nothing checks the values.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class AssociationEndVisualSettingsDTO
    {
        [DataMember]
        public string PrimaryLabel { get; set; }
        
        [DataMember]
        public string SecondaryLabel { get; set; }

        [DataMember]
        public AssociationPointerSettingsDTO PointIndicator { get; set; }

        [DataMember]
        public AssociationPointerSettingsDTO NavigableIndicator { get; set; }
        

        /// <summary>
        /// Leaves all four properties null until Create or the setters fill them.
        /// </summary>
        public AssociationEndVisualSettingsDTO()
        {
            PrimaryLabel = default;
            SecondaryLabel = default;
            PointIndicator = default;
            NavigableIndicator = default;
        }

        /// <summary>
        /// Stores the pointer objects as given, without copying them, so passing one
        /// AssociationPointerSettingsDTO for both indicators makes the two share state.
        /// </summary>
        public static AssociationEndVisualSettingsDTO Create( string primaryLabel, string secondaryLabel, AssociationPointerSettingsDTO pointIndicator, AssociationPointerSettingsDTO navigableIndicator)
        {
            return new AssociationEndVisualSettingsDTO()
            {
                PrimaryLabel = primaryLabel,
                SecondaryLabel = secondaryLabel,
                PointIndicator = pointIndicator,
                NavigableIndicator = navigableIndicator,
            };
        }
    }
}
