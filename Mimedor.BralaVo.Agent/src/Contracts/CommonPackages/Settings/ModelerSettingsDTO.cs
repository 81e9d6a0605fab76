/*
 * Gathers a full set of modeler settings into one serializable data contract. It holds lists of
 * package, element, association, advanced-mapping and suggestion settings, plus designer scripts,
 * and single diagram and stereotype settings objects. It only stores references; it does not
 * build, merge or validate the settings. The constructor leaves every property null, and Create
 * copies its eight arguments unchanged.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ModelerSettingsDTO
    {
        /// <summary>
        /// All eight properties are reference types, so each default here is null. Consumers get
        /// null lists, not empty ones, from a constructed instance.
        /// </summary>
        public ModelerSettingsDTO()
        {
            PackageSettings = default;
            ElementSettings = default;
            AssociationSettings = default;
            DiagramSettings = default;
            StereotypeSettings = default;
            MappingSettings = default;
            SuggestionSettings = default;
            Scripts = default;
        }

        /// <summary>
        /// The parameter order differs from the order in which the properties are declared:
        /// diagramSettings and stereotypeSettings come fourth and fifth here but are declared last
        /// below. Match arguments by parameter name, not by their position in the class body.
        /// </summary>
        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ModelerSettingsDTO Create(List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PackageSettingsDTO> packageSettings, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementSettingsDTO> elementSettings, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.AssociationSettingsDTO> associationSettings, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.DiagramSettingsDTO diagramSettings, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.StereotypeSettingsDTO stereotypeSettings, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingSettingsDTO> mappingSettings, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SuggestionSettingsDTO> suggestionSettings, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.DesignerScriptDTO> scripts)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ModelerSettingsDTO()
            {
                PackageSettings = packageSettings,
                ElementSettings = elementSettings,
                AssociationSettings = associationSettings,
                DiagramSettings = diagramSettings,
                StereotypeSettings = stereotypeSettings,
                MappingSettings = mappingSettings,
                SuggestionSettings = suggestionSettings,
                Scripts = scripts,
            };
        }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PackageSettingsDTO> PackageSettings { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementSettingsDTO> ElementSettings { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.AssociationSettingsDTO> AssociationSettings { get; set; }

        /// <summary>
        /// Holds AdvancedMappingSettingsDTO entries from the Mapping sub-namespace, not
        /// MappingSettingsDTO from this namespace.
        /// </summary>
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping.AdvancedMappingSettingsDTO> MappingSettings { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SuggestionSettingsDTO> SuggestionSettings { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.DesignerScriptDTO> Scripts { get; set; }

        /// <summary>
        /// Declaration order does not set the serialized order under DataContractSerializer. With
        /// no Order given, that serializer writes members alphabetically.
        /// </summary>
        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.DiagramSettingsDTO DiagramSettings { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.StereotypeSettingsDTO StereotypeSettings { get; set; }
    }
}
