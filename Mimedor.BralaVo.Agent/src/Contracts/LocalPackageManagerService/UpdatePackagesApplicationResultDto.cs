/*
 * Reports the outcome of updating packages in one application: the application's id and a list of
 * version changes, each naming a module with its from and to versions. It mirrors
 * UpdatePackagesApplicationDto, which pairs an application id with a list of packages.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class UpdatePackagesApplicationResultDto
    {
        public UpdatePackagesApplicationResultDto()
        {
            ApplicationId = null;
            Modules = null;
        }

        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public List<ModuleVersionChangedDTO> Modules { get; set; }

        public static UpdatePackagesApplicationResultDto Create(string applicationId, List<ModuleVersionChangedDTO> modules)
        {
            return new UpdatePackagesApplicationResultDto
            {
                ApplicationId = applicationId,
                Modules = modules
            };
        }
    }
}
