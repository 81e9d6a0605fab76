/*
 * Holds a module specification read for an application: identifier, version, short and long
 * descriptions, and authors. IApplicationService.GetModuleSpecification returns it, and its five
 * fields match by name the corresponding ones in ApplicationPackageAsModuleDTO.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ApplicationPackageAsModuleSpecificationDTO
    {
        public ApplicationPackageAsModuleSpecificationDTO()
        {
            Identifier = null;
            Version = null;
            ShortDescription = null;
        }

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
        /// <summary>
        /// Create assigns all five properties, including the two that the constructor leaves at
        /// their defaults.
        /// </summary>
        public static ApplicationPackageAsModuleSpecificationDTO Create(string identifier, string version, string shortDescription, string longDescription, string authors)
        {
            return new ApplicationPackageAsModuleSpecificationDTO()
            {
                Identifier = identifier,
                Version = version,
                ShortDescription = shortDescription,
                LongDescription = longDescription,
                Authors = authors
            };
        }
    }
}
