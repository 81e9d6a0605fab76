using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A type that may be chosen, by name (the element text) and id.
/// </summary>
public class TargetTypePersistable
{
    [XmlAttribute("id")]
    public string TypeId { get; set; }

    [XmlText]
    public string Type { get; set; }
}
