/*
 * Data contract holding the inputs for creating an application: name, description, IconDTO,
 * relative output location, solution and application file paths, and the SetGitIgnoreEntries flag.
 * Create fills all seven members. The constructor leaves the strings and icon null and the flag
 * false.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class CreateApplicationEmptyDTO
    {
        public CreateApplicationEmptyDTO()
        {
            this.Name = null;
            this.Description = null;
            this.Icon = null;
            this.RelativeOutputLocation = null;
            this.SolutionFilePath = null;
            this.ApplicationFilePath = null;
        }

        /// <summary>
        /// No path is combined, normalized or checked here, so the three location strings travel
        /// exactly as given.
        /// </summary>
        public static CreateApplicationEmptyDTO Create(string name, string description, IconDTO icon, string relativeOutputLocation, string solutionFilePath, string applicationFilePath, bool setGitIgnoreEntries)
        {
            return new CreateApplicationEmptyDTO
            {
                Name = name,
                Description = description,
                Icon = icon,
                RelativeOutputLocation = relativeOutputLocation,
                SolutionFilePath = solutionFilePath,
                ApplicationFilePath = applicationFilePath,
                SetGitIgnoreEntries = setGitIgnoreEntries
            };
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public IconDTO Icon { get; set; }
        
        [DataMember]
        public string RelativeOutputLocation { get; set; }
        
        [DataMember]
        public string SolutionFilePath { get; set; }
        
        [DataMember]
        public string ApplicationFilePath { get; set; }
        
        /// <summary>
        /// False unless set, so an instance from the parameterless constructor leaves this option
        /// off.
        /// </summary>
        [DataMember]
        public bool SetGitIgnoreEntries { get; set; }

    }
}
