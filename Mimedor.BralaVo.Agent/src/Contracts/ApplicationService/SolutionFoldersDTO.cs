/*
 * Wraps a list of SolutionFolderForApplicationDTO entries in one serializable object. Create
 * stores the given list without copying it, so the list is shared with the caller, and nothing
 * here checks for duplicate ids.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService {

    /// <summary>
    /// List of applications and their corresponding solution folder.
    /// </summary>
    [DataContract]
    public class SolutionFoldersDTO
    {
        public SolutionFoldersDTO()
        {
            Applications = null;
        }

        [DataMember]
        public List<SolutionFolderForApplicationDTO> Applications { get; set; }

        public static SolutionFoldersDTO Create(List<SolutionFolderForApplicationDTO> applications)
        {
            return new SolutionFoldersDTO
            {
                Applications = applications,
            };
        }
    }
    }
