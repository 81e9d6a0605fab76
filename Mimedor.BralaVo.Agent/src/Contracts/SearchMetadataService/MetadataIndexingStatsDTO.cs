/*
 * Reports counts and elapsed time from a metadata indexing run as a data contract; Create sets the
 * three counts and the duration.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.SearchMetadataService
{
    [DataContract]
    public class MetadataIndexingStatsDTO
    {
        [DataMember]
        public int NoOfElements { get; set; }
        [DataMember]
        public int NoOfAssociations { get; set; }
        [DataMember]
        public int NoOfPackages { get; set; }
        /// <summary>
        /// Held as long milliseconds while the counts are int; no unit conversion happens here.
        /// </summary>
        [DataMember]
        public long DurationMs { get; set; }

        public static MetadataIndexingStatsDTO Create(int noOfElements, int noOfAssociations, int noOfPackages, long durationMs)
        {
            return new MetadataIndexingStatsDTO
            {
                NoOfElements = noOfElements,
                NoOfAssociations = noOfAssociations,
                NoOfPackages = noOfPackages,
                DurationMs = durationMs
            };
        }

    }
}
