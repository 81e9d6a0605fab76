/*
 * Points at one metadata item within an application by application id and name, metadata id and a
 * MetadataType value from the persistence model.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class MetadataLookupDTO
    {
        public MetadataLookupDTO()
        {
            ApplicationId = null;
            ApplicationName = null;
            MetadataId = null;
        }

        public static MetadataLookupDTO Create(string applicationId, string applicationName, string metadataId, MetadataType metadataType)
        {
            return new MetadataLookupDTO
            {
                ApplicationId = applicationId,
                ApplicationName = applicationName,
                MetadataId = metadataId,
                MetadataType = metadataType,
            };
        }

        [DataMember]
        public string ApplicationId { get; set; }
        [DataMember]
        public string ApplicationName { get; set; }
        [DataMember]
        public string MetadataId { get; set; }
        /// <summary>
        /// Not reset in the constructor, so it holds its type's default until Create or the setter
        /// assigns it.
        /// </summary>
        [DataMember]
        public MetadataType MetadataType { get; set; }
    }
}
