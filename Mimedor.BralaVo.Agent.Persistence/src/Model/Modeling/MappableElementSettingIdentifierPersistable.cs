using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Modeling;

/// <summary>
/// Refers to a mappable element setting by id, with its name for display.
/// </summary>
public class MappableElementSettingIdentifierPersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }
}
