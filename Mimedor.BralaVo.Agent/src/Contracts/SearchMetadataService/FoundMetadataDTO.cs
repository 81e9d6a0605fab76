/*
 * Describes one metadata element found by a search. It names the application and designer the
 * element belongs to, its location, the element itself and its specialization type, plus icons for
 * the element and its designer. Create assigns all eleven DataMember properties from same-named
 * arguments.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.SearchMetadataService
{
    [DataContract]
    public class FoundMetadataDTO
    {
        [DataMember]
        public string ApplicationId { get; set; }
        [DataMember]
        public string ApplicationName { get; set; }
        [DataMember]
        public string DesignerId { get; set; }
        [DataMember]
        public string DesignerName { get; set; }
        [DataMember]
        public string Location { get; set; }
        [DataMember]
        public string ElementId { get; set; }
        [DataMember]
        public string ElementDisplay { get; set; }
        /// <summary>
        /// The specialization's identifier and its display text are carried separately, as with the
        /// application and designer id/name pairs above.
        /// </summary>
        [DataMember]
        public string SpecializationTypeId { get; set; }
        [DataMember]
        public string SpecializationType { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }
        [DataMember]
        public IconDTO DesignerIcon { get ; set; }

        /// <summary>
        /// Takes nine string arguments in a row followed by two IconDTO values, so a swapped
        /// positional argument still compiles. Named arguments avoid that.
        /// </summary>
        public static FoundMetadataDTO Create(
            string applicationId,
            string applicationName,
            string designerId,
            string designerName,
            string location,
            string elementId,
            string elementDisplay,
            string specializationTypeId,
            string specializationType,
            IconDTO icon,
            IconDTO designerIcon)
        {
            return new FoundMetadataDTO
            {
                ApplicationId = applicationId,
                ApplicationName = applicationName,
                DesignerId = designerId,
                DesignerName = designerName,
                Location = location,
                ElementId = elementId,
                ElementDisplay = elementDisplay,
                SpecializationTypeId = specializationTypeId,
                SpecializationType = specializationType,
                Icon = icon,
                DesignerIcon = designerIcon
            };
        }
    }
}
