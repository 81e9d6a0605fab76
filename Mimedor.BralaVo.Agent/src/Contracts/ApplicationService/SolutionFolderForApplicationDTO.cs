/*
 * Holds one entry of SolutionFoldersDTO.Applications, where Id carries the application id. Both
 * strings start out null until Create or the setters fill them.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService {

    /// <summary>
    /// Maps an applicationId to a solution folder. 
    /// </summary>
    [DataContract]
    public class SolutionFolderForApplicationDTO
    {
        public SolutionFolderForApplicationDTO()
        {
            Id = null;
            SolutionFolder = null;
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string SolutionFolder { get; set; }

        public static SolutionFolderForApplicationDTO Create(string id, string solutionFolder)
        {
            return new SolutionFolderForApplicationDTO
            {
                Id = id,
                SolutionFolder = solutionFolder,
            };
        }
    }
    }
