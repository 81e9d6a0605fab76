using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Settings;

/// <summary>
/// Which IDE the user opens generated code in, and how to start it when it is not detected.
/// </summary>
public class OpenInIdeSettings
{
    [XmlElement("preferredIde")]
    public IdeType PreferredIde { get; set; }

    [XmlElement("otherIdeExecutable")]
    public string OtherIdeExecutable { get; set; }

    [XmlElement("otherIdeArguments")]
    public string OtherIdeArguments { get; set; }

    [XmlElement("intelliJPath")]
    public string IntelliJPath { get; set; }

    [XmlElement("riderPath")]
    public string RiderPath { get; set; }
}
