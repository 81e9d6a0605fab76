/*
 * Carries the visual layout of a diagram element as a serializable data contract. It holds a
 * position and size, lists of path, text and SVG drawing entries, a default size, stereotype
 * visual settings, and a list of the same type for child elements, so one instance can hold a
 * whole tree. Instances are built either by the parameterless constructor plus property setters,
 * or in one step by Create. No member here validates or transforms its input.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementVisualSettingsDTO
    {
        /// <summary>
        /// Assigns default, which is null for every reference-typed property listed.
        /// AnchorPointsFunction and AutoResizeEnabledByDefault are not listed, but as
        /// auto-properties they still start at null and false.
        /// </summary>
        public ElementVisualSettingsDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            Position = default;
            Size = default;
            DisplayPaths = default;
            DisplayTexts = default;
            DisplaySvgResources = default;
            DefaultSize = default;
            StereotypesVisualSettings = default;
            ChildElementVisualSettings = default;
        }

        /// <summary>
        /// Copies each argument to the property of the same name and returns the new instance,
        /// keeping null arguments as null. Lists and nested objects are stored by reference, so
        /// later changes to a passed list also show up in this DTO.
        /// </summary>
        public static ElementVisualSettingsDTO Create(string specializationType, string specializationTypeId, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO position, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO size, string anchorPointsFunction, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PathDrawSettingsDTO> displayPaths, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TextDrawSettingsDTO> displayTexts, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SvgResourceDrawSettingsDTO> displaySvgResources, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO defaultSize, bool autoResizeEnabledByDefault, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementStereotypeVisualSettingsDTO stereotypesVisualSettings, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementVisualSettingsDTO> childElementVisualSettings)
        {
            return new ElementVisualSettingsDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Position = position,
                Size = size,
                AnchorPointsFunction = anchorPointsFunction,
                DisplayPaths = displayPaths,
                DisplayTexts = displayTexts,
                DisplaySvgResources = displaySvgResources,
                DefaultSize = defaultSize,
                AutoResizeEnabledByDefault = autoResizeEnabledByDefault,
                StereotypesVisualSettings = stereotypesVisualSettings,
                ChildElementVisualSettings = childElementVisualSettings,
            };
        }

        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        /// <summary>
        /// PositionSettingsDTO and SizeSettingsDTO keep their values as strings, so nothing here
        /// checks that they are numeric.
        /// </summary>
        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO Position { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO Size { get; set; }

        [DataMember]
        public string AnchorPointsFunction { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PathDrawSettingsDTO> DisplayPaths { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TextDrawSettingsDTO> DisplayTexts { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SvgResourceDrawSettingsDTO> DisplaySvgResources { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO DefaultSize { get; set; }

        /// <summary>
        /// A plain bool, so an instance made by the constructor reads false rather than unset.
        /// </summary>
        [DataMember]
        public bool AutoResizeEnabledByDefault { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementStereotypeVisualSettingsDTO StereotypesVisualSettings { get; set; }

        /// <summary>
        /// Each child is itself an ElementVisualSettingsDTO, so code walking this tree must expect
        /// a null list at any level.
        /// </summary>
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementVisualSettingsDTO> ChildElementVisualSettings { get; set; }
    }
}
