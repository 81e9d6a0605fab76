/*
 * Settings the designer reads to decide how a type reference may be edited: which target types it
 * accepts, the default type id, and which of the navigable, nullable and collection flags the user
 * may change, with the starting value of each.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// How the type reference of an element or association end is edited in the designer.
/// </summary>
public class TypeReferenceSettingPersistable
{
    [XmlElement("displayName")]
    public string DisplayName { get; set; }

    [XmlElement("hint")]
    public string Hint { get; set; }

    [XmlElement("isRequired")]
    public bool IsRequired { get; set; }

    /// <summary>
    /// Written as a targetTypes element with one type element per entry; the list starts empty, so
    /// a file without the element leaves an empty list rather than null.
    /// </summary>
    [XmlArray("targetTypes")]
    [XmlArrayItem("type")]
    public List<TargetTypePersistable> TargetTypesNew { get; set; } = new();

    [XmlElement("defaultTypeId")]
    public string DefaultTypeId { get; set; }

    [XmlElement("allowIsNavigable")]
    public bool AllowIsNavigable { get; set; }

    [XmlElement("allowIsNullable")]
    public bool AllowIsNullable { get; set; }

    [XmlElement("allowIsCollection")]
    public bool AllowIsCollection { get; set; }

    [XmlElement("isNavigableDefault")]
    public bool IsNavigableDefault { get; set; }

    [XmlElement("isNullableDefault")]
    public bool IsNullableDefault { get; set; }

    [XmlElement("isCollectionDefault")]
    public bool IsCollectionDefault { get; set; }
}
