using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Visual;

/// <summary>
/// Written as x and y attributes on the enclosing element.
/// </summary>
public class Point
{
    [XmlAttribute("x")]
    public int X { get; set; }
    [XmlAttribute("y")]
    public int Y { get; set; }
}
