/*
 * Carries a request to package an application as a module: the application, the module identifier
 * and version, descriptions, authors and the path to save to. IApplicationService.PackageAsModule
 * takes it. The specification DTO returned by GetModuleSpecification has the same identity and
 * description fields, without ApplicationId and SaveToPath.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ApplicationPackageAsModuleDTO
    {
        /// <summary>
        /// LongDescription and Authors are not assigned here but are null by default, so every
        /// string property starts out null.
        /// </summary>
        public ApplicationPackageAsModuleDTO()
        {
            ApplicationId = null;
            Identifier = null;
            Version = null;
            ShortDescription = null;
            SaveToPath = null;
        }

        [DataMember]
        public string ApplicationId { get; set; }
        [DataMember]
        public string Identifier { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string ShortDescription { get; set; }
        [DataMember]
        public string LongDescription { get; set; }
        [DataMember]
        public string Authors { get; set; }
        [DataMember]
        public string SaveToPath { get; set; }
        public static ApplicationPackageAsModuleDTO Create(string applicationId, string identifier, string version, string shortDescription, string longDescription, string authors, string saveToPath)
        {
            return new ApplicationPackageAsModuleDTO()
            {
                ApplicationId = applicationId,
                Identifier = identifier,
                Version = version,
                ShortDescription = shortDescription,
                LongDescription = longDescription,
                Authors = authors,
                SaveToPath = saveToPath
            };
        }
    }
}
