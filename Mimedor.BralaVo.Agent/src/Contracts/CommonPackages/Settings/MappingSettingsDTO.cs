/*
 * Holds one mapping configuration as a serializable data contract. It has identity and display
 * fields, a list of ElementMappingSettingDTO entries, a list of TargetTypeOptionDTO lookup types,
 * two values typed from the persistence model's Common namespace, and several string fields named
 * as functions. Create sets all fourteen properties, while the constructor resets only seven and
 * leaves the others at their type defaults.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class MappingSettingsDTO
    {
        public MappingSettingsDTO()
        {
            Id = default;
            Name = default;
            Shortcut = default;
            DefaultModeler = default;
            MappedTypes = default;
            LookupElementFunction = default;
            LookupTypes = default;
        }

        /// <summary>
        /// Copies each argument into the property of the same name without checks. Lists are stored
        /// by reference, so the caller and the DTO share them afterwards.
        /// </summary>
        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.MappingSettingsDTO Create(string id, string name, string shortcut, bool openOnDoubleClick, string defaultModeler, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementMappingSettingDTO> mappedTypes, Mimedor.BralaVo.Agent.Persistence.Model.Common.MappingOptionsSource optionsSource, string lookupElementFunction, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeOptionDTO> lookupTypes, Mimedor.BralaVo.Agent.Persistence.Model.Common.MappingMapFrom mapFrom, bool? autoSyncTypeReferences, string symbol, string styleFunction, string isOptionVisibleFunction)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.MappingSettingsDTO()
            {
                Id = id,
                Name = name,
                Shortcut = shortcut,
                OpenOnDoubleClick = openOnDoubleClick,
                DefaultModeler = defaultModeler,
                MappedTypes = mappedTypes,
                OptionsSource = optionsSource,
                LookupElementFunction = lookupElementFunction,
                LookupTypes = lookupTypes,
                MapFrom = mapFrom,
                AutoSyncTypeReferences = autoSyncTypeReferences,
                Symbol = symbol,
                StyleFunction = styleFunction,
                IsOptionVisibleFunction = isOptionVisibleFunction,
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Shortcut { get; set; }

        /// <summary>
        /// A plain bool, so it reads false unless Create or a setter changes it.
        /// </summary>
        [DataMember]
        public bool OpenOnDoubleClick { get; set; }

        [DataMember]
        public string DefaultModeler { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementMappingSettingDTO> MappedTypes { get; set; }

        /// <summary>
        /// Typed from the persistence model rather than the contracts namespace, so changing that
        /// type also changes what this contract serializes; MapFrom below works the same way.
        /// </summary>
        [DataMember]
        public Mimedor.BralaVo.Agent.Persistence.Model.Common.MappingOptionsSource OptionsSource { get; set; }

        [DataMember]
        public string LookupElementFunction { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeOptionDTO> LookupTypes { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Persistence.Model.Common.MappingMapFrom MapFrom { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from false through both construction paths.
        /// </summary>
        [DataMember]
        public bool? AutoSyncTypeReferences { get; set; }

        [DataMember]
        public string Symbol { get; set; }

        [DataMember]
        public string StyleFunction { get; set; }

        [DataMember]
        public string IsOptionVisibleFunction { get; set; }
    }
}
