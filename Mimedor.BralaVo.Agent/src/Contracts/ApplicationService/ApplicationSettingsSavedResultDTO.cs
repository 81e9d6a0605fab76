/*
 * Result of saving application settings, returned by IApplicationService.UpdateConfiguration. It
 * carries a single flag, IsNameInSyncWithFileSystem, which is false when the parameterless
 * constructor builds the object.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
    {
    [DataContract]
    public class ApplicationSettingsSavedResultDTO
    {
        public ApplicationSettingsSavedResultDTO()
        {
        }

        [DataMember]
        public bool IsNameInSyncWithFileSystem { get; set; }

        public static ApplicationSettingsSavedResultDTO Create(bool isNameInSyncWithFileSystem)
        {
            return new ApplicationSettingsSavedResultDTO
            {
                IsNameInSyncWithFileSystem = isNameInSyncWithFileSystem
            };
        }
    }
    }
