/*
 * Holds the conditions an element must meet for a mapping setting to apply: a type, three optional
 * yes or no tests and a filter function.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Which elements a mapping applies to. A null flag places no condition.
/// </summary>
public class ElementMappingCriteriaSettingPersistable
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    /// <summary>
    /// Each test is nullable. Null imposes no condition and is not written, while true or false
    /// demands that value.
    /// </summary>
    [XmlElement("hasTypeReference")]
    public bool? HasTypeReference { get; set; }

    public bool ShouldSerializeHasTypeReference() => HasTypeReference.HasValue;

    [XmlElement("isCollection")]
    public bool? IsCollection { get; set; }

    public bool ShouldSerializeIsCollection() => IsCollection.HasValue;

    [XmlElement("hasChildren")]
    public bool? HasChildren { get; set; }

    public bool ShouldSerializeHasChildren() => HasChildren.HasValue;

    [XmlElement("filterFunction")]
    public string FilterFunction { get; set; }
}
