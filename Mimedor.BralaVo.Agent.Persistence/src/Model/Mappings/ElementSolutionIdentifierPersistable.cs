/*
 * Identifies one element within a solution by application, designer and element ids plus a
 * location, each stored as an XML attribute; mapping code rewrites ElementId when elements are
 * copied.
 */
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Mappings;

public class ElementSolutionIdentifierPersistable : IElementSolutionIdentifierPersistable
{
    [XmlAttribute("applicationId")]
    public string ApplicationId { get; set; }

    [XmlAttribute("designerId")]
    public string DesignerId { get; set; }

    [XmlAttribute("elementId")]
    public string ElementId { get; set; }

    [XmlAttribute("location")]
    public string Location { get; set; }
}
