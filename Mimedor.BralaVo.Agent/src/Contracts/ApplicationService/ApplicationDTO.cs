/*
 * Describes one application with the solution it belongs to, its directory and absolute paths, a
 * template id and a list of metadata locations, as a serializable data contract.
 * IApplicationService.GetApplication returns it, and Create sets every member from its arguments.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ApplicationDTO
    {
        public ApplicationDTO()
        {
            Id = null;
            Name = null;
            SolutionId = null;
            SolutionName = null;
            DirectoryPath = null;
            AbsolutePath = null;
            TemplateId = null;
            MetadataLocations = null;
        }

        /// <summary>
        /// The metadataLocations list is stored by reference, not copied. Later changes to the
        /// caller's list show through MetadataLocations, and a null argument leaves the property
        /// null.
        /// </summary>
        public static ApplicationDTO Create(string id, string name, string solutionId, string solutionName, string directoryPath, string absolutePath, string templateId, List<ApplicationMetadataDTO> metadataLocations)
        {
            return new ApplicationDTO
            {
                Id = id,
                Name = name,
                SolutionId = solutionId,
                SolutionName = solutionName,
                DirectoryPath = directoryPath,
                AbsolutePath = absolutePath,
                TemplateId = templateId,
                MetadataLocations = metadataLocations,
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string SolutionId { get; set; }
        [DataMember]
        public string SolutionName { get; set; }
        [DataMember]
        public string DirectoryPath { get; set; }
        [DataMember]
        public string AbsolutePath { get; set; }
        [DataMember]
        public string TemplateId { get; set; }
        [DataMember]
        public List<ApplicationMetadataDTO> MetadataLocations { get; set; }
    }
}
