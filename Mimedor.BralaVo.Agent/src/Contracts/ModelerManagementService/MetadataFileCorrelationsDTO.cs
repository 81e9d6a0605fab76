/*
 * Wraps a list of MetadataFileCorrelationDto items in one data contract, so a whole set of
 * model-to-file correlations can travel as a single object. Create stores the list reference
 * unchanged.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ModelerManagementService
{
    [DataContract]
    public class MetadataFileCorrelationsDto
    {
        [DataMember]
        public List<MetadataFileCorrelationDto> Items { get; set; }
        public static MetadataFileCorrelationsDto Create(List<MetadataFileCorrelationDto> items)
        {
            return new MetadataFileCorrelationsDto
            {
                Items = items
            };
        }
    }
}
