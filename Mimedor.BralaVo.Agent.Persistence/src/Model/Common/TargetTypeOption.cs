using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A type offered as an option, with the text shown for it.
/// </summary>
public class TargetTypeOption
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("displayText")]
    public string DisplayText { get; set; }
}
