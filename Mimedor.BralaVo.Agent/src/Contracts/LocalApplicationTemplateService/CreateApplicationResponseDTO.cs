/*
 * Data contract describing a created application. It holds its id, name, application and solution
 * file paths, a preferred repository string, and a list of ModuleDto minimum dependency versions.
 * Create assigns all six members, and the parameterless constructor leaves each null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class CreateApplicationResponseDTO
    {
        public CreateApplicationResponseDTO()
        {
            this.Id = null;
            this.Name = null;
            this.ApplicationFilePath = null;
            this.SolutionFilePath = null;
            this.PreferredRepository = null;
            this.MinimumDependencyVersions = null;
        }

        /// <summary>
        /// Arguments pass through unchecked. The ModuleDto list is shared with the caller, and a
        /// null list stays null rather than becoming empty.
        /// </summary>
        public static CreateApplicationResponseDTO Create(string id, string name, string applicationFilePath, string solutionFilePath, string preferredRepository, List<ModuleDto> minimumDependencyVersions)
        {
            return new CreateApplicationResponseDTO
            {
                Id = id,
                Name = name,
                ApplicationFilePath = applicationFilePath,
                SolutionFilePath = solutionFilePath,
                PreferredRepository = preferredRepository,
                MinimumDependencyVersions = minimumDependencyVersions
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ApplicationFilePath { get; set; }

        [DataMember]
        public string SolutionFilePath { get; set; }

        [DataMember]
        public string PreferredRepository { get; set; }

        /// <summary>
        /// Uses the same ModuleDto element type as
        /// CreateApplicationWithTemplateDTO.MinimumDependencyVersions, so one list can be carried
        /// from that input to this result without conversion.
        /// </summary>
        [DataMember]
        public List<ModuleDto> MinimumDependencyVersions { get; set; }

    }
}
