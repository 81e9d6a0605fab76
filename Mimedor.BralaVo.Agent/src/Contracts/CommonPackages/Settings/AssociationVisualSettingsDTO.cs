/*
 * Holds how an association line is drawn for one specialization type: the line type, colour,
 * width, dash pattern, flow direction and one AssociationEndVisualSettingsDTO for each end. The
 * object forms a small tree, with this line setting above two end settings that each hold two
 * pointer settings, and every level is serialized through its DataMember properties.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class AssociationVisualSettingsDTO
    {
        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        /// <summary>
        /// This is an enum, so it always holds a value. The constructor does not set it, so it
        /// stays at the enum's zero value unless Create or the setter supplies another.
        /// </summary>
        [DataMember]
        public AssociationVisualLineType LineType { get; set; }

        [DataMember]
        public string LineColor { get; set; }

        [DataMember]
        public string LineWidth { get; set; }

        [DataMember]
        public string LineDashArray { get; set; }

        /// <summary>
        /// The constructor does not reset this flag, so a new instance starts with false.
        /// </summary>
        [DataMember]
        public bool FlowDirectionReversed { get; set; }

        [DataMember]
        public AssociationEndVisualSettingsDTO SourceEnd { get; set; }

        [DataMember]
        public AssociationEndVisualSettingsDTO TargetEnd { get; set; }
        

        public AssociationVisualSettingsDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            LineColor = default;
            LineWidth = default;
            LineDashArray = default;
            SourceEnd = default;
            TargetEnd = default;
        }

        /// <summary>
        /// Assigns each argument as given and keeps both end objects by reference, so passing the
        /// same instance for sourceEnd and targetEnd makes the two ends share state.
        /// </summary>
        public static AssociationVisualSettingsDTO Create( string specializationType, string specializationTypeId, AssociationVisualLineType lineType, string lineColor, string lineWidth, string lineDashArray, bool flowDirectionReversed, AssociationEndVisualSettingsDTO sourceEnd, AssociationEndVisualSettingsDTO targetEnd)
        {
            return new AssociationVisualSettingsDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                LineType = lineType,
                LineColor = lineColor,
                LineWidth = lineWidth,
                LineDashArray = lineDashArray,
                FlowDirectionReversed = flowDirectionReversed,
                SourceEnd = sourceEnd,
                TargetEnd = targetEnd,
            };
        }
    }
}
