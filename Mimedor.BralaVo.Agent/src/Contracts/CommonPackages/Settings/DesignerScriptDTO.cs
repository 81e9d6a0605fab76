/*
 * Carries one designer script: its Id and Name, the script text, a FilePath and a list of
 * TargetReferenceDTO dependencies. All five are sent as data-contract members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class DesignerScriptDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<TargetReferenceDTO> Dependencies { get; set; }

        [DataMember]
        public string Script { get; set; }

        [DataMember]
        public string FilePath { get; set; }

        /// <summary>
        /// Only Id and Name are set here. Dependencies, Script and FilePath are not touched, so
        /// they also stay null until they are assigned.
        /// </summary>
        public DesignerScriptDTO()
        {
            Id = default;
            Name = default;
        }

        public static DesignerScriptDTO Create(string id, string name, List<TargetReferenceDTO> dependencies, string script, string filePath)
        {
            return new DesignerScriptDTO()
            {
                Id = id,
                Name = name,
                Dependencies = dependencies,
                Script = script,
                FilePath = filePath
            };
        }
    }
}
