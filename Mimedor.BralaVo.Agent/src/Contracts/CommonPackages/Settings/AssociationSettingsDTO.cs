using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    /// <summary>
    /// Settings for an association type. The two ends and the visual settings are separate objects.
    /// </summary>
    [DataContract]
    public class AssociationSettingsDTO
    {
        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }
        /// <summary>
        /// A description for the Element Type.
        /// </summary>
        [DataMember]
        public string Comment { get; set; }
        /// <summary>
        /// Specifies the <see cref="IconDTO"/>.
        /// </summary>
        [DataMember]
        public IconDTO Icon { get; set; }
        /// <summary>
        /// The source end settings of the association.
        /// </summary>
        [DataMember]
        public AssociationEndSettingsDTO SourceEnd { get; set; }
        /// <summary>
        /// The target end settings of the association.
        /// </summary>
        [DataMember]
        public AssociationEndSettingsDTO TargetEnd { get; set; }
        /// <summary>
        /// Specifies how the Association should be visualized.
        /// </summary>
        [DataMember]
        public AssociationVisualSettingsDTO VisualSettings { get; set; }
        /// <summary>
        /// A collection of <see cref="ElementMacroDTO"/> that are currently defined in
        /// the Mimedor Designers.
        /// </summary>
        [DataMember]
        public List<ElementMacroDTO> Macros { get; set; }

        /// <summary>
        /// Every assignment sets the value the field already holds. Deserialization does not call
        /// this constructor, so missing members stay null.
        /// </summary>
        public AssociationSettingsDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            Comment = default;
            Icon = default;
            SourceEnd = default;
            TargetEnd = default;
            VisualSettings = default;
            Macros = default;
        }

        /// <summary>
        /// Stores every reference as given. Null ends are accepted.
        /// </summary>
        public static AssociationSettingsDTO Create( string specializationType, string specializationTypeId, string comment, IconDTO icon, AssociationEndSettingsDTO sourceEnd, AssociationEndSettingsDTO targetEnd, AssociationVisualSettingsDTO visualSettings, List<ElementMacroDTO> macros)
        {
            return new AssociationSettingsDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Comment = comment,
                Icon = icon,
                SourceEnd = sourceEnd,
                TargetEnd = targetEnd,
                VisualSettings = visualSettings,
                Macros = macros,
            };
        }
    }
}
