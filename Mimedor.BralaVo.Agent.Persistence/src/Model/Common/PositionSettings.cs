using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// X and y are kept as text, so they may hold numbers or expressions.
/// </summary>
public class PositionSettings
{
    [XmlAttribute("x")]
    public string X { get; set; }

    [XmlAttribute("y")]
    public string Y { get; set; }
}
