/*
 * Reports the result of creating a sample: the created solution's id, name, path and preferred
 * repository, plus one entry per created application. The outer contract holds a list of the inner
 * application contract. Each application in turn lists ModuleDto entries for its minimum
 * dependency versions. Both types expose a static Create that assigns every DataMember property.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalSamplesService
{
    [DataContract]
    public class CreateSampleResponseDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string SolutionFilePath { get; set; }
        [DataMember]
        public string PreferredRepository { get; set; }
        [DataMember]
        public List<CreateSampleResponse_ApplicationDTO> CreatedApplications { get; set; }
        public static CreateSampleResponseDTO Create(string id, string name, string solutionFilePath, string preferredRepository, List<CreateSampleResponse_ApplicationDTO> createdApplications)
        {
            return new CreateSampleResponseDTO
            {
                Id = id,
                Name = name,
                SolutionFilePath = solutionFilePath,
                PreferredRepository = preferredRepository,
                CreatedApplications = createdApplications
            };
        }
    }

    /// <summary>
    /// One application within a sample creation result, nested in CreatedApplications.
    /// </summary>
    [DataContract]
    public class CreateSampleResponse_ApplicationDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ApplicationFilePath { get; set; }
        /// <summary>
        /// Stores the list reference as given; null is kept rather than replaced with an empty
        /// list.
        /// </summary>
        [DataMember]
        public List<ModuleDto> MinimumDependencyVersions { get; set; }
        public static CreateSampleResponse_ApplicationDTO Create(string id, string name, string applicationFilePath, List<ModuleDto> minimumDependencyVersions)
        {
            return new CreateSampleResponse_ApplicationDTO
            {
                Id = id,
                Name = name,
                ApplicationFilePath = applicationFilePath,
                MinimumDependencyVersions = minimumDependencyVersions
            };
        }
    }
}
