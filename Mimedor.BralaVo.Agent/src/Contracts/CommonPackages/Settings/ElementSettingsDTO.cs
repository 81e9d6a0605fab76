using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.Metadata.Models;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    /// <summary>
    /// Settings for an element type. The element's children use the same type, so settings nest to
    /// any depth.
    /// </summary>
    [DataContract]
    public class ElementSettingsDTO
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
        /// A list of traits which can be implemented by this element.
        /// </summary>
        [DataMember]
        public List<ImplementedTraitDTO> Implements { get; set; }
        /// <summary>
        /// Specifies the <see cref="IconDTO"/>.
        /// </summary>
        [DataMember]
        public IconDTO Icon { get; set; }
        /// <summary>
        /// Specifies the <see cref="IconDTO"/> when expanded.
        /// </summary>
        [DataMember]
        public IconDTO ExpandedIcon { get; set; }
        /// <summary>
        /// Specifies a function by which the <see cref="IconDTO"/> is specified.
        /// </summary>
        [DataMember]
        public string IconFunction { get; set; }
        /// <summary>
        /// Indicates whether the Element should be saved to an individual file or combined with its parent or
        /// sibling elements in the Package.
        /// </summary>
        [DataMember]
        public bool SaveAsOwnFile { get; set; }
        /// <summary>
        /// A function which determines what text to show in the designer.
        /// </summary>
        [DataMember]
        public string DisplayFunction { get; set; }
        /// <summary>
        /// Functions which validate the <see cref="IElement"/>'s current state and returns the results.
        /// </summary>
        [DataMember]
        public List<string> ValidateFunctions { get; set; }
        /// <summary>
        /// Indicates whether the Element can be flagged as Abstract.
        /// </summary>
        [DataMember]
        public bool? AllowAbstract { get; set; }
        /// <summary>
        /// Indicates whether the Element can be flagged as Static.
        /// </summary>
        [DataMember]
        public bool? AllowStatic { get; set; }
        /// <summary>
        /// Indicates whether or not <see cref="IElement.Name"/> can be renamed by the user.
        /// </summary>
        [DataMember]
        public bool AllowRename { get; set; }
        /// <summary>
        /// Indicates whether or not the Element requires unique names amongst its siblings.
        /// </summary>
        [DataMember]
        public bool NameMustBeUnique { get; set; }
        /// <summary>
        /// Indicates whether generic types can be used on the <see cref="IElement"/>.
        /// </summary>
        [DataMember]
        public bool? AllowGenericTypes { get; set; }
        /// <summary>
        /// Indicates whether or not mapping can be performed to the Element.
        /// </summary>
        [DataMember]
        public bool? AllowMapping { get; set; }
        /// <summary>
        /// Indicates whether the Element can be manually sorted.
        /// </summary>
        [DataMember]
        public bool? AllowSorting { get; set; }
        /// <summary>
        /// Specifies how the <see cref="IElement"/>'s children should be sorted in Mimedor Designers.
        /// </summary>
        [DataMember]
        public SortChildrenOptions? SortChildren { get; set; }
        /// <summary>
        /// Indicates whether the item can be given a type reference.
        /// </summary>
        [DataMember]
        public bool? AllowTypeReference { get; set; }
        /// <summary>
        /// Indicates whether the item can be found in a view.
        /// </summary>
        [DataMember]
        public bool? AllowFindInView { get; set; }
        /// <summary>
        /// Indicates whether a value can be set on the item.
        /// </summary>
        [DataMember]
        public bool? AllowSetValue { get; set; }
        /// <summary>
        /// Indicates whether the item can be converted to a different type.
        /// </summary>
        [DataMember]
        public bool? AllowConvertToType { get; set; }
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
        /// Specifies a collection of settings for diagrams.
        /// </summary>
        [DataMember]
        public DiagramSettingsDTO DiagramSettings { get; set; }

        /// <summary>
        /// Has no doc comment. It holds visual settings for the element.
        /// </summary>
        [DataMember]
        public ElementVisualSettingsDTO VisualSettings { get; set; }
        /// <summary>
        /// A collection of <see cref="ElementMacroDTO"/> that are currently defined in
        /// the Mimedor Designers.
        /// </summary>
        [DataMember]
        public List<ElementMacroDTO> Macros { get; set; }
        /// <summary>
        /// A collection of specialization settings outlining the elements that can be
        /// created in Mimedor Designers.
        /// </summary>
        [DataMember]
        public List<ElementSettingsDTO> ChildElementSettings { get; set; }
        /// <summary>
        /// A collection of mapping settings outlining how mapping is applied in Mimedor Designers.
        /// </summary>
        [DataMember]
        public List<MappingSettingsDTO> MappingSettings { get; set; }
        /// <summary>
        /// A collection of context menu options of which can be performed on the element
        /// </summary>
        [DataMember]
        public List<ContextMenuOptionDTO> ContextMenuOptions { get; set; }
        /// <summary>
        /// A collection of mapping options of which can be performed on the element
        /// </summary>
        [DataMember]
        public List<MappingOptionDTO> MappingOptions { get; set; }

        /// <summary>
        /// The bools, nullable flags and SortChildren are not listed and keep their defaults. The
        /// serializer does not call this constructor.
        /// </summary>
        public ElementSettingsDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            Comment = default;
            Implements = default;
            Icon = default;
            ExpandedIcon = default;
            IconFunction = default;
            DisplayFunction = default;
            ValidateFunctions = default;
            TypeReferenceSetting = default;
            DiagramSettings = default;
            VisualSettings = default;
            Macros = default;
            ChildElementSettings = default;
            MappingSettings = default;
            ContextMenuOptions = default;
            MappingOptions = default;
        }

        /// <summary>
        /// Takes thirty-one arguments in a fixed order. Many adjacent bool and bool? parameters
        /// have the same type, so swapping two of them still compiles. Named arguments guard
        /// against this. Lists and child objects are stored by reference.
        /// </summary>
        public static ElementSettingsDTO Create( string specializationType, string specializationTypeId, string comment, List<ImplementedTraitDTO> implements, IconDTO icon, IconDTO expandedIcon, string iconFunction, bool saveAsOwnFile, string displayFunction, bool nameMustBeUnique, List<string> validateFunctions, bool? allowAbstract, bool? allowStatic, bool allowRename, bool? allowGenericTypes, bool? allowMapping, bool? allowSorting, SortChildrenOptions? sortChildren, bool? allowTypeReference, bool? allowFindInView, bool? allowSetValue, bool? allowConvertToType, List<TypeOrderDTO> acceptedChildren, TypeReferenceSettingDTO typeReferenceSetting, DiagramSettingsDTO diagramSettings, ElementVisualSettingsDTO visualSettings, List<ElementMacroDTO> macros, List<ElementSettingsDTO> childElementSettings, List<MappingSettingsDTO> mappingSettings, List<ContextMenuOptionDTO> contextMenuOptions, List<MappingOptionDTO> mappingOptions)
        {
            return new ElementSettingsDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Comment = comment,
                Implements = implements,
                Icon = icon,
                ExpandedIcon = expandedIcon,
                IconFunction = iconFunction,
                SaveAsOwnFile = saveAsOwnFile,
                DisplayFunction = displayFunction,
                NameMustBeUnique = nameMustBeUnique,
                ValidateFunctions = validateFunctions,
                AllowAbstract = allowAbstract,
                AllowStatic = allowStatic,
                AllowRename = allowRename,
                AllowGenericTypes = allowGenericTypes,
                AllowMapping = allowMapping,
                AllowSorting = allowSorting,
                SortChildren = sortChildren,
                AllowTypeReference = allowTypeReference,
                AllowFindInView = allowFindInView,
                AllowSetValue = allowSetValue,
                AllowConvertToType = allowConvertToType,
                AcceptedChildren = acceptedChildren,
                TypeReferenceSetting = typeReferenceSetting,
                DiagramSettings = diagramSettings,
                VisualSettings = visualSettings,
                Macros = macros,
                ChildElementSettings = childElementSettings,
                MappingSettings = mappingSettings,
                ContextMenuOptions = contextMenuOptions,
                MappingOptions = mappingOptions,
            };
        }
    }
}
