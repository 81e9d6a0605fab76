/*
 * Asks for package updates in one application, named by ApplicationId, with a list of packages to
 * update; each entry gives an id, a target version and its own installation settings. The list
 * starts null and is kept by reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class UpdatePackagesApplicationDto
    {
        public UpdatePackagesApplicationDto()
        {
            ApplicationId = null;
            Packages = null;
        }

        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public List<UpdatePackagesPackageDto> Packages { get; set; }

        public static UpdatePackagesApplicationDto Create(string applicationId, List<UpdatePackagesPackageDto> packages)
        {
            return new UpdatePackagesApplicationDto
            {
                ApplicationId = applicationId,
                Packages = packages
            };
        }
    }
}
