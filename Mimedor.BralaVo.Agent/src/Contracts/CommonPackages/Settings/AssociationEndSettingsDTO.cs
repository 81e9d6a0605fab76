using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.Metadata.Models;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    /// <summary>
    /// Settings for one end of an association, with the same shape as element settings. The
    /// association keeps one of these for each end.
    /// </summary>
    [DataContract]
    public class AssociationEndSettingsDTO
    {
        /// <summary>
        /// Both the type name and its id are carried. Nothing here checks that they name the same
        /// type.
        /// </summary>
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
        /// A list of traits which can be implemented by this element.
        /// </summary>
        [DataMember]
        public List<ImplementedTraitDTO> Implements { get; set; }
        /// <summary>
        /// A function which determines what text to show in the designer.
        /// </summary>
        [DataMember]
        public string DisplayFunction { get; set; }
        /// <summary>
        /// The name accessibility mode of the Element.
        /// </summary>
        [DataMember]
        public FieldAccessibilityMode NameAccessibilityMode { get; set; }
        /// <summary>
        /// The default name of new Elements of this type when they're created in a designer.
        /// </summary>
        [DataMember]
        public string DefaultNameFunction { get; set; }
        /// <summary>
        /// Indicates whether or not the Element requires unique names amongst its siblings.
        /// </summary>
        [DataMember]
        public bool NameMustBeUnique { get; set; }
        /// <summary>
        /// Indicates whether a value can be set on the item.
        /// </summary>
        [DataMember]
        public bool? AllowSetValue { get; set; }
        /// <summary>
        /// Functions which validate the <see cref="IElement"/>'s current state and returns the results.
        /// </summary>
        [DataMember]
        public List<string> ValidateFunctions { get; set; }
        /// <summary>
        /// Specifies the <see cref="IconDTO"/>.
        /// </summary>
        [DataMember]
        public IconDTO Icon { get; set; }
        /// <summary>
        /// Specifies a function by which the <see cref="IconDTO"/> is specified.
        /// </summary>
        [DataMember]
        public string IconFunction { get; set; }
        /// <summary>
        /// Specifies how the <see cref="IElement"/>'s children should be sorted in Mimedor Designers.
        /// </summary>
        [DataMember]
        public SortChildrenOptions? SortChildren { get; set; }
        /// <summary>
        /// Indicates whether or not the children can be manually sorted.
        /// </summary>
        [DataMember]
        public bool? AllowSorting { get; set; }
        /// <summary>
        /// A list of specializationTypes that are accepted.
        /// </summary>
        [DataMember]
        public List<TypeOrderDTO> AcceptedChildren { get; set; }
        /// <summary>
        /// Specifies how the <see cref="TypeReferenceDTO"/> of this element is modeled.
        /// </summary>
        [DataMember]
        public TypeReferenceSettingDTO TypeReferenceSetting { get; set; }
        /// <summary>
        /// A collection of specialization settings outlining the elements that can be
        /// created in Mimedor Designers.
        /// </summary>
        [DataMember]
        public List<ElementSettingsDTO> ChildElementSettings { get; set; }
        /// <summary>
        /// A collection of context menu options of which can be performed on the element
        /// </summary>
        [DataMember]
        public List<ContextMenuOptionDTO> ContextMenuOptions { get; set; }

        /// <summary>
        /// Has no doc comment, unlike its neighbours. It holds the mapping options offered on this
        /// end.
        /// </summary>
        [DataMember]
        public List<MappingOptionDTO> MappingOptions { get; set; }

        /// <summary>
        /// Every assignment sets the value the field already holds. The serializer skips this
        /// constructor, so members missing from the data stay at their defaults.
        /// NameAccessibilityMode, NameMustBeUnique and the nullable flags are not listed and also
        /// stay at their defaults.
        /// </summary>
        public AssociationEndSettingsDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            Comment = default;
            Implements = default;
            DisplayFunction = default;
            ValidateFunctions = default;
            Icon = default;
            IconFunction = default;
            TypeReferenceSetting = default;
            ChildElementSettings = default;
            ContextMenuOptions = default;
            MappingOptions = default;
        }

        /// <summary>
        /// Fills all nineteen members. Nullable flags pass null through, which stays distinct from
        /// false. Lists and child objects are stored by reference, not copied.
        /// </summary>
        public static AssociationEndSettingsDTO Create( string specializationType, string specializationTypeId, string comment, List<ImplementedTraitDTO> implements, string displayFunction, FieldAccessibilityMode nameAccessibilityMode, string defaultNameFunction, bool nameMustBeUnique, bool? allowSetValue, List<string> validateFunctions, IconDTO icon, string iconFunction, SortChildrenOptions? sortChildren, bool? allowSorting, List<TypeOrderDTO> acceptedChildren, TypeReferenceSettingDTO typeReferenceSetting, List<ElementSettingsDTO> childElementSettings, List<ContextMenuOptionDTO> contextMenuOptions, List<MappingOptionDTO> mappingOptions)
        {
            return new AssociationEndSettingsDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Comment = comment,
                Implements = implements,
                DisplayFunction = displayFunction,
                NameAccessibilityMode = nameAccessibilityMode,
                DefaultNameFunction = defaultNameFunction,
                NameMustBeUnique = nameMustBeUnique,
                AllowSetValue = allowSetValue,
                ValidateFunctions = validateFunctions,
                Icon = icon,
                IconFunction = iconFunction,
                SortChildren = sortChildren,
                AllowSorting = allowSorting,
                AcceptedChildren = acceptedChildren,
                TypeReferenceSetting = typeReferenceSetting,
                ChildElementSettings = childElementSettings,
                ContextMenuOptions = contextMenuOptions,
                MappingOptions = mappingOptions,
            };
        }
    }
}
