/*
 * Data contract pairing an application id with a unique identifier. Create assigns both strings
 * unchanged, and the parameterless constructor leaves both null for serializers to fill.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.FileWatcherService
{
    [DataContract]
    public class SubscribeToMetadataFileCorrelationsDTO
    {
        public SubscribeToMetadataFileCorrelationsDTO()
        {
            this.ApplicationId = null;
            this.UniqueIdentifier = null;
        }

        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// Static and without [DataMember], so its position after the properties does not affect
        /// the serialized form.
        /// </summary>
        public static SubscribeToMetadataFileCorrelationsDTO Create(string applicationId, string uniqueIdentifier)
        {
            return new SubscribeToMetadataFileCorrelationsDTO
            {
                ApplicationId = applicationId,
                UniqueIdentifier = uniqueIdentifier
            };
        }
    }
}
