/*
 * Serialized form of one mapping an element type offers. Element settings keep a list of these,
 * and AdjustFromExtension appends an extension's mappings to that list as they are. Apart from
 * AutoSyncTypeReferences, every member is written whenever it has a value, and plain bools are
 * always written.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// One mapping an element type offers. Files from before 3.1.1 held a single unnamed mapping;
/// DesignerSettingsMigration wraps it and gives it the name and shortcut elements read here.
/// </summary>
public class MappingSettingPersistable
{
    /// <summary>
    /// Identifies this mapping among those of the element type.
    /// </summary>
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlElement("name")]
    public string Name { get; set; }

    [XmlElement("shortcut")]
    public string Shortcut { get; set; }

    /// <summary>
    /// Not nullable, so it reads as false when absent and is written on every save.
    /// </summary>
    [XmlElement("openOnDoubleClick")]
    public bool OpenOnDoubleClick { get; set; }

    [XmlElement("defaultModeler")]
    public string DefaultModeler { get; set; }

    /// <summary>
    /// Starts empty, so a mapping with no mappedTypes element still yields a usable list.
    /// </summary>
    [XmlArray("mappedTypes")]
    [XmlArrayItem("mappedType")]
    public List<ElementMappingSettingPersistable> MappedTypes { get; set; } = new();

    [XmlElement("optionsSource")]
    public MappingOptionsSource OptionsSource { get; set; }

    [XmlElement("lookupElementFunction")]
    public string LookupElementFunction { get; set; }

    [XmlArray("lookupTypes")]
    [XmlArrayItem("type")]
    public List<TargetTypeOption> LookupTypes { get; set; } = new();

    [XmlElement("mapFrom")]
    public MappingMapFrom MapFrom { get; set; }

    /// <summary>
    /// Null means the file does not set it. The ShouldSerialize method below then keeps
    /// XmlSerializer from writing the element, so a load and save leaves it absent instead of
    /// writing false.
    /// </summary>
    [XmlElement("autoSyncTypeReferences")]
    public bool? AutoSyncTypeReferences { get; set; }

    public bool ShouldSerializeAutoSyncTypeReferences() => AutoSyncTypeReferences.HasValue;

    [XmlElement("symbol")]
    public string Symbol { get; set; }

    [XmlElement("styleFunction")]
    public string StyleFunction { get; set; }

    [XmlElement("isOptionVisibleFunction")]
    public string IsOptionVisibleFunction { get; set; }
}
