using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Runs the inline Script, or the designer script that ScriptReference points at.
/// </summary>
public class RunScriptOption : ContextMenuOption
{
    [XmlArray("dependencies")]
    [XmlArrayItem("dependency")]
    public List<TargetReferencePersistable> Dependencies { get; set; } = new();

    [XmlElement("scriptReference")]
    public TargetReferencePersistable ScriptReference { get; set; }

    [XmlElement("script")]
    public string Script { get; set; }
}
