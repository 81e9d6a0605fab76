/*
 * XML settings for one kind of mapping line: the source and target element settings it may join,
 * the functions that filter candidates and produce the arrow on each end, the source child types
 * to sync, the line colour and dash pattern, a validation function and whether auto-mapping is
 * allowed.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Modeling;

/// <summary>
/// One kind of mapping line that may be drawn between the source and target types listed.
/// </summary>
public class AdvancedMappingTypePersistable
{
    [XmlAttribute("mappingType")]
    public string MappingType { get; set; }

    [XmlAttribute("mappingTypeId")]
    public string MappingTypeId { get; set; }

    /// <summary>
    /// Each entry is written as a type element carrying id and name attributes; the list starts
    /// empty when the file has no sourceTypes element.
    /// </summary>
    [XmlArray("sourceTypes")]
    [XmlArrayItem("type")]
    public List<MappableElementSettingIdentifierPersistable> SourceTypes { get; set; } = new();

    [XmlElement("sourceFilterFunction")]
    public string SourceFilterFunction { get; set; }

    [XmlElement("sourceArrowFunction")]
    public string SourceArrowFunction { get; set; }

    [XmlArray("targetTypes")]
    [XmlArrayItem("type")]
    public List<MappableElementSettingIdentifierPersistable> TargetTypes { get; set; } = new();

    [XmlElement("targetFilterFunction")]
    public string TargetFilterFunction { get; set; }

    [XmlElement("targetArrowFunction")]
    public string TargetArrowFunction { get; set; }

    [XmlArray("syncSourceChildTypes")]
    [XmlArrayItem("type")]
    public List<MappableElementSettingIdentifierPersistable> SyncSourceChildTypes { get; set; } = new();

    [XmlElement("represents")]
    public ElementMappingRepresentation Represents { get; set; }

    [XmlElement("lineColor")]
    public string LineColor { get; set; }

    [XmlElement("lineDashArray")]
    public string LineDashArray { get; set; }

    [XmlElement("validationFunction")]
    public string ValidationFunction { get; set; }

    /// <summary>
    /// A file without allowAutoMap leaves this false.
    /// </summary>
    [XmlElement("allowAutoMap")]
    public bool AllowAutoMap { get; set; }
}
