/*
 * XML enum for how association lines are drawn. ElbowConnector is 0 and so the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum AssociationVisualLineType
{
    [XmlEnum(Name = "Elbow-Connector")]
    ElbowConnector,

    [XmlEnum(Name = "Curved")]
    Curved
}
