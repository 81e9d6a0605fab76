/*
 * Holds one macro: a Trigger string, the Script text, a Source and a list of TargetReferenceDTO
 * dependencies, all serialized as data-contract members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementMacroDTO
    {
        [DataMember]
        public string Trigger { get; set; }

        [DataMember]
        public List<TargetReferenceDTO> Dependencies { get; set; }

        [DataMember]
        public string Script { get; set; }

        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// Dependencies is not set here and stays null, as do the three strings, until they are
        /// assigned.
        /// </summary>
        public ElementMacroDTO()
        {
            Trigger = default;
            Script = default;
            Source = default;
        }

        /// <summary>
        /// Keeps the dependencies list by reference, so later changes the caller makes to that list
        /// show in the macro.
        /// </summary>
        public static ElementMacroDTO Create(string trigger, List<TargetReferenceDTO> dependencies, string script, string source)
        {
            return new ElementMacroDTO()
            {
                Trigger = trigger,
                Dependencies = dependencies,
                Script = script,
                Source = source,
            };
        }
    }
}
