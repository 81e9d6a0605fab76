    /*
     * Identifies an element by four strings: an application, a designer, the element itself and a
     * location. It serves as the Source and Target of ElementToElementMappingDTO, and Create sets
     * the four strings in that order without validation.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping
{
    [DataContract]
    public class ElementSolutionIdentifierDTO
    {
        [DataMember]
        public string ApplicationId { get; set; }
        [DataMember]
        public string DesignerId { get; set; }
        [DataMember]
        public string ElementId { get; set; }
        [DataMember]
        public string Location { get; set; }

        public static ElementSolutionIdentifierDTO Create(string applicationId, string designerId, string elementId, string location)
        {
            var result = new ElementSolutionIdentifierDTO();
            result.ApplicationId = applicationId;
            result.DesignerId = designerId;
            result.ElementId = elementId;
            result.Location = location;
            return result;
        }
    }
}
