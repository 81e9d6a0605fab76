using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Width and height are kept as text, so they may hold numbers or expressions.
/// </summary>
public class SizeSettings
{
    [XmlAttribute("width")]
    public string Width { get; set; }

    [XmlAttribute("height")]
    public string Height { get; set; }
}
