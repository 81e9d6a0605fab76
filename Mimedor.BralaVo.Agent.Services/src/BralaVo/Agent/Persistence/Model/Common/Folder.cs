/*
 * Maps a "folder" XML root holding an id attribute, a comment, a name, a parent folder id and a
 * stereotype list, persisted through PersistableBase. FileExtension holds "xml" without a leading
 * dot.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

[XmlRoot("folder")]
public class Folder : PersistableBase<Folder>
{
    public const string FileExtension = "xml";

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlElement("comment")]
    public string Comment { get; set; }

    [XmlElement("name")]
    public string Name { get; set; }

    [XmlElement("parentFolderId")]
    public string ParentFolderId { get; set; }

    [XmlArray("stereotypes")]
    [XmlArrayItem("stereotype")]
    public List<StereotypePersistable> Stereotypes { get; set; }
}
