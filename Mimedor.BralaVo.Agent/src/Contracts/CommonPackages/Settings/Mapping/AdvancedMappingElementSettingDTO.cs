/*
 * Describes how one element type takes part in an advanced mapping, as a serializable data
 * contract. It holds identity and specialization fields, many string fields whose names end in
 * Function or Script, a few flags, and two lists of its own type (ChildSettings and
 * StaticMappableSettings) that let settings nest into a tree. Create fills all 29 properties
 * positionally, while the constructor resets only ten of them and the rest keep their type
 * defaults. Nothing here runs, parses or checks the string fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping
{
    [DataContract]
    public class AdvancedMappingElementSettingDTO
    {
        /// <summary>
        /// Properties not reset here, such as SyncWith, IsTraversable or StaticMappableSettings,
        /// are auto-properties and still begin as null or false. The explicit assignments therefore
        /// do not change the starting state.
        /// </summary>
        public AdvancedMappingElementSettingDTO()
        {
            Version = default;
            Id = default;
            Name = default;
            SpecializationType = default;
            SpecializationTypeId = default;
            Represents = default;
            DisplayFunction = default;
            ValidateFunctions = default;
            ScriptOptions = default;
            ChildSettings = default;
        }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        [DataMember]
        public string Represents { get; set; }

        [DataMember]
        public string DisplayFunction { get; set; }

        [DataMember]
        public string SyncWith { get; set; }

        [DataMember]
        public string SyncStereotypeId { get; set; }

        [DataMember]
        public string SyncStereotypePropertyId { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.IconDTO IconOverride { get; set; }

        [DataMember]
        public string FilterFunction { get; set; }

        [DataMember]
        public string IsRequiredFunction { get; set; }

        /// <summary>
        /// Nullable, so null, true and false are three distinct states. Both the constructor and
        /// Create keep null apart from false.
        /// </summary>
        [DataMember]
        public bool? AllowMultipleMappings { get; set; }

        [DataMember]
        public string IsMappableFunction { get; set; }

        /// <summary>
        /// Unlike the bool? members, this is a plain bool, so a freshly constructed instance reads
        /// false.
        /// </summary>
        [DataMember]
        public bool IsTraversable { get; set; }

        [DataMember]
        public string GetTraversableTypeFunction { get; set; }

        [DataMember]
        public string OverrideTypeReferenceFunction { get; set; }

        /// <summary>
        /// The list passed to Create is stored by reference, not copied.
        /// </summary>
        [DataMember]
        public List<string> TraversableTypes { get; set; }

        [DataMember]
        public string CreateNameFunction { get; set; }

        /// <summary>
        /// Follows the same three-state pattern as AllowMultipleMappings, as does CanModifyChildren
        /// below.
        /// </summary>
        [DataMember]
        public bool? CanBeModified { get; set; }

        [DataMember]
        public bool? CanModifyChildren { get; set; }

        [DataMember]
        public string UseChildSettingsFrom { get; set; }

        [DataMember]
        public string OverrideMapToParentFunction { get; set; }

        [DataMember]
        public string OnMappingsChangedScript { get; set; }

        [DataMember]
        public List<string> ValidateFunctions { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu.RunScriptOptionDTO> ScriptOptions { get; set; }

        /// <summary>
        /// Elements are of this same type, so a setting can hold child settings to any depth.
        /// Recursive code should expect null lists, since the constructor sets this to null.
        /// </summary>
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingElementSettingDTO> ChildSettings { get; set; }

        /// <summary>
        /// Has the same element type as ChildSettings. It is not reset in the constructor, but as
        /// an auto-property it also starts as null.
        /// </summary>
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingElementSettingDTO> StaticMappableSettings { get; set; }

        /// <summary>
        /// Takes 29 arguments and assigns them in the same order they are declared. Many
        /// neighbouring parameters are strings or bool?, so swapping two in a positional call still
        /// compiles and silently stores values in the wrong properties; named arguments avoid this.
        /// The icon and all lists are stored by reference.
        /// </summary>
        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingElementSettingDTO Create(string version, string id, string name, string specializationType, string specializationTypeId, string represents, string displayFunction, string syncWith, string syncStereotypeId, string syncStereotypePropertyId, Mimedor.BralaVo.Agent.Contracts.CommonPackages.IconDTO iconOverride, string filterFunction, string isRequiredFunction, bool? allowMultipleMappings, string isMappableFunction, bool isTraversable, string getTraversableTypeFunction, string overrideTypeReferenceFunction, List<string> traversableTypes, string createNameFunction, bool? canBeModified, bool? canModifyChildren, string useChildSettingsFrom, string overrideMapToParentFunction, string onMappingsChangedScript, List<string> validateFunctions, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu.RunScriptOptionDTO> scriptOptions, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingElementSettingDTO> childSettings, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingElementSettingDTO> staticMappableSettings)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingElementSettingDTO()
            {
                Version = version,
                Id = id,
                Name = name,
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Represents = represents,
                DisplayFunction = displayFunction,
                SyncWith = syncWith,
                SyncStereotypeId = syncStereotypeId,
                SyncStereotypePropertyId = syncStereotypePropertyId,
                IconOverride = iconOverride,
                FilterFunction = filterFunction,
                IsRequiredFunction = isRequiredFunction,
                AllowMultipleMappings = allowMultipleMappings,
                IsMappableFunction = isMappableFunction,
                IsTraversable = isTraversable,
                GetTraversableTypeFunction = getTraversableTypeFunction,
                OverrideTypeReferenceFunction = overrideTypeReferenceFunction,
                TraversableTypes = traversableTypes,
                CreateNameFunction = createNameFunction,
                CanBeModified = canBeModified,
                CanModifyChildren = canModifyChildren,
                UseChildSettingsFrom = useChildSettingsFrom,
                OverrideMapToParentFunction = overrideMapToParentFunction,
                OnMappingsChangedScript = onMappingsChangedScript,
                ValidateFunctions = validateFunctions,
                ScriptOptions = scriptOptions,
                ChildSettings = childSettings,
                StaticMappableSettings = staticMappableSettings,
            };
        }
    }
}
