/*
 * Summarises a sample as one search result entry: identifier, version, name, short description,
 * image and a priority, all set at once by Create.
 */
using System;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalSamplesService
{
    [DataContract]
    public class SampleSearchResultDTO
    {
        [DataMember]
        public string Identifier { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ShortDescription { get; set; }
        [DataMember]
        public string ImageUrl { get; set; }
        /// <summary>
        /// Stored as given; this contract neither sorts by it nor checks its range.
        /// </summary>
        [DataMember]
        public int Priority { get; set; }
        public static SampleSearchResultDTO Create(string identifier, string version, string name, string shortDescription, string imageUrl, int priority)
        {
            return new SampleSearchResultDTO
            {
                Identifier = identifier,
                Version = version,
                Name = name,
                ShortDescription = shortDescription,
                ImageUrl = imageUrl,
                Priority = priority
            };
        }
    }
}
