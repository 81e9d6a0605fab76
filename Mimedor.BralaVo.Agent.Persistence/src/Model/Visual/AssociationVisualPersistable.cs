/*
 * Stores the diagram layout of one association: the ids of its source and target visuals, its
 * stacking order, a preferred point at the target end, and an ordered list of fixed points, which
 * starts empty so a new instance can be filled directly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Visual;

[XmlRoot("associationVisual")]
public class AssociationVisualPersistable : PersistableBase<AssociationVisualPersistable>
{
    public const string FileExtension = "xml";

    public AssociationVisualPersistable()
    {
        FixedPoints = new List<Point>();
    }

    [XmlAttribute("id")]
    public string Id { get; set; }
    [XmlElement("sourceId")]
    public string SourceId { get; set; }
    [XmlElement("targetId")]
    public string TargetId { get; set; }
    [XmlAttribute("zIndex")]
    public int ZIndex { get; set; }
    [XmlElement("targetPrefPoint")]
    public Point TargetPrefPoint { get; set; }
    [XmlArray("fixedPoints")]
    [XmlArrayItem("point")]
    public List<Point> FixedPoints { get; set; }
}
