/*
 * Carries the inputs of an application copy across a serialization boundary: source path, target
 * path and name, an output location and two flags. Only the properties marked DataMember belong to
 * the data contract, and Create fills all six in one call.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
    {
    [DataContract]
    public class ApplicationCopyDTO
    {
        /// <summary>
        /// The reference properties are set to null explicitly. The two booleans keep their default
        /// of false, so a DTO built here requests neither tracked-file copying nor ignore entries.
        /// </summary>
        public ApplicationCopyDTO()
        {
            ApplicationPath = null;
            NewPath = null;
            NewName = null;
            NewRelativeOutputLocation = null;
        }

        public static ApplicationCopyDTO Create(string applicationPath, string newPath, string newName, string newRelativeOutputLocation, bool copyTrackedFiles, bool setGitIgnoreEntries)
        {
            return new ApplicationCopyDTO
            {
                ApplicationPath = applicationPath,
                NewPath = newPath,
                NewName = newName,
                NewRelativeOutputLocation = newRelativeOutputLocation,
                CopyTrackedFiles = copyTrackedFiles,
                SetGitIgnoreEntries = setGitIgnoreEntries,
            };
        }

        [DataMember]
        public string ApplicationPath { get; set; }
        [DataMember]
        public string NewPath { get; set; }
        [DataMember]
        public string NewName { get; set; }
        [DataMember]
        public string NewRelativeOutputLocation { get; set; }
        [DataMember]
        public bool CopyTrackedFiles { get; set; }
        [DataMember]
        public bool SetGitIgnoreEntries { get; set; }
    }
}
