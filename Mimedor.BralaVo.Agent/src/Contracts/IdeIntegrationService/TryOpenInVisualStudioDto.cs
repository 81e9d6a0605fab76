/*
 * Data contract naming a file path and an optional location within it, given as a
 * MetadataCorrelationLocationType and a string value. Create assigns all three unchanged.
 */
using System.Runtime.Serialization;
using Mimedor.Templates.Interfaces;

namespace Mimedor.BralaVo.Agent.Contracts.IdeIntegrationService
{
    [DataContract]
    public class TryOpenInVisualStudioDto
    {
        public TryOpenInVisualStudioDto()
        {
            this.FilePath = null;
        }

        [DataMember]
        public string FilePath { get; set; }

        /// <summary>
        /// Nullable, so an instance can carry just a file path with no location kind.
        /// </summary>
        [DataMember]
        public MetadataCorrelationLocationType? LocationType { get; set; }

        [DataMember]
        public string LocationValue { get; set; }

        public static TryOpenInVisualStudioDto Create(string filePath, MetadataCorrelationLocationType? locationType, string locationValue)
        {
            return new TryOpenInVisualStudioDto
            {
                FilePath = filePath,
                LocationType = locationType,
                LocationValue = locationValue
            };
        }
    }
}
