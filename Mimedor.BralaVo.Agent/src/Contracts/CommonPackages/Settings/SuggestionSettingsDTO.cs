/*
 * Describes one suggestion entry as a serializable data contract. It holds specialization
 * identity, a list of location strings, a name and icon, filter and display function strings, an
 * integer priority, a script reference plus script text, and a list of dependency references.
 * Create sets all eleven properties, while the constructor resets six. FilterFunction,
 * OrderPriority, ScriptReference, Script and Dependencies keep their type defaults of null or
 * zero.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class SuggestionSettingsDTO
    {
        public SuggestionSettingsDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            Locations = default;
            Name = default;
            Icon = default;
            DisplayFunction = default;
        }

        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        [DataMember]
        public List<string> Locations { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.IconDTO Icon { get; set; }

        [DataMember]
        public string FilterFunction { get; set; }

        [DataMember]
        public string DisplayFunction { get; set; }

        /// <summary>
        /// A plain int, so an entry that never sets it has priority 0, the same as one set to 0 on
        /// purpose.
        /// </summary>
        [DataMember]
        public int OrderPriority { get; set; }

        /// <summary>
        /// Both this and Dependencies use TargetReferenceDTO, an Id and Name pair, and both are
        /// null after construction.
        /// </summary>
        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetReferenceDTO ScriptReference { get; set; }

        [DataMember]
        public string Script { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetReferenceDTO> Dependencies { get; set; }

        /// <summary>
        /// Copies each argument without checks. The locations and dependencies lists and the script
        /// reference are stored by reference.
        /// </summary>
        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SuggestionSettingsDTO Create(string specializationType, string specializationTypeId, List<string> locations, string name, Mimedor.BralaVo.Agent.Contracts.CommonPackages.IconDTO icon, string filterFunction, string displayFunction, int orderPriority, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetReferenceDTO scriptReference, string script, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetReferenceDTO> dependencies)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SuggestionSettingsDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Locations = locations,
                Name = name,
                Icon = icon,
                FilterFunction = filterFunction,
                DisplayFunction = displayFunction,
                OrderPriority = orderPriority,
                ScriptReference = scriptReference,
                Script = script,
                Dependencies = dependencies,
            };
        }
    }
}
