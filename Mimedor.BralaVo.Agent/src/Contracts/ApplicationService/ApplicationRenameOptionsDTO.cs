/*
 * Holds two flags, RenameUnderlyingFiles and RenameOutputLocation, which are passed to
 * IApplicationService.UpdateConfiguration and SynchronizeUnderlyingPaths.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
    {
    [DataContract]
    public class ApplicationRenameOptionsDTO
    {
        /// <summary>
        /// Both flags default to false, so an options object built here requests neither rename.
        /// </summary>
        public ApplicationRenameOptionsDTO()
        {
        }

        [DataMember]
        public bool RenameUnderlyingFiles { get; set; }
        [DataMember]
        public bool RenameOutputLocation { get; set; }

        public static ApplicationRenameOptionsDTO Create(bool renameUnderlyingFiles, bool renameOutputLocation)
        {
            return new ApplicationRenameOptionsDTO
            {
                RenameUnderlyingFiles = renameUnderlyingFiles,
                RenameOutputLocation = renameOutputLocation
            };
        }
    }
    }
