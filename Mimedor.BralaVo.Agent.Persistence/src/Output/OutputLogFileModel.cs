/*
 * Names one metadata model behind an output file, with a location type and value that are written
 * as attributes only when non-blank.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;

// ReSharper disable once CheckNamespace
namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    public class OutputLogFileModel
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("locationType")]
        public string LocationType { get; set; }

        public bool ShouldSerializeLocationType()
            => !string.IsNullOrWhiteSpace(LocationType);

        [XmlAttribute("locationValue")]
        public string LocationValue { get; set; }

        public bool ShouldSerializeLocationValue()
            => !string.IsNullOrWhiteSpace(LocationValue);

        /// <summary>
        /// Only Id is remapped; an Id missing from copyMap, the description and the location stay
        /// unchanged.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            if (copyMap.TryGetValue(Id, out var replacement))
            {
                Id = replacement.Id;
            }
        }
    }
}
