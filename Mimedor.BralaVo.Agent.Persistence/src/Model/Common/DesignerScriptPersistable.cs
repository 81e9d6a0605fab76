using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A named script that options and suggestions can refer to by id.
/// </summary>
public class DesignerScriptPersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlArray("dependencies")]
    [XmlArrayItem("dependency")]
    public List<TargetReferencePersistable> Dependencies { get; set; } = new();

    [XmlElement("script")]
    public string Script { get; set; }

    [XmlElement("filePath")]
    public string FilePath { get; set; }
}
