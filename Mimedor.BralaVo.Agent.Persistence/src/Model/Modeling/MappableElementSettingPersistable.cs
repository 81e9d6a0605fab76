/*
 * XML settings for one element type taking part in an advanced mapping: its identity and
 * specialization, the script functions that filter, name, validate and traverse it, its sync
 * options and its nested child and static settings. Three nullable flags have ShouldSerialize
 * methods, which XmlSerializer calls by convention, so they are written only when set and an unset
 * value stays apart from false. AdjustFromExtension is the only method that changes state,
 * appending an extension's lists onto this setting's own lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Modeling;

/// <summary>
/// How one element type takes part in an advanced mapping. Child and static settings use the same
/// type, so settings nest to any depth. Null flags are left out of the file.
/// </summary>
public class MappableElementSettingPersistable
{
    [XmlAttribute("version")]
    public string Version { get; set; }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlElement("name")]
    public string Name { get; set; }

    [XmlElement("specializationType")]
    public string SpecializationType { get; set; }

    [XmlElement("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlElement("represents")]
    public string Represents { get; set; }

    [XmlElement("displayFunction")]
    public string DisplayFunction { get; set; }

    [XmlElement("syncWith")]
    public string SyncWith { get; set; }

    [XmlElement("syncStereotypeId")]
    public string SyncStereotypeId { get; set; }

    [XmlElement("syncStereotypePropertyId")]
    public string SyncStereotypePropertyId { get; set; }

    [XmlElement("iconOverride")]
    public IconModelPersistable IconOverride { get; set; }

    [XmlElement("filterFunction")]
    public string FilterFunction { get; set; }

    [XmlElement("isRequiredFunction")]
    public string IsRequiredFunction { get; set; }

    [XmlElement("allowMultipleMappings")]
    public bool? AllowMultipleMappings { get; set; }

    /// <summary>
    /// When AllowMultipleMappings is null the element is left out; reading a file without it leaves
    /// the property null.
    /// </summary>
    public bool ShouldSerializeAllowMultipleMappings() => AllowMultipleMappings.HasValue;

    [XmlElement("isMappableFunction")]
    public string IsMappableFunction { get; set; }

    /// <summary>
    /// A plain bool, so it is always written and reads as false when the file has no isTraversable
    /// element.
    /// </summary>
    [XmlElement("isTraversable")]
    public bool IsTraversable { get; set; }

    [XmlElement("getTraversableTypeFunction")]
    public string GetTraversableTypeFunction { get; set; }

    [XmlElement("overrideTypeReferenceFunction")]
    public string OverrideTypeReferenceFunction { get; set; }

    /// <summary>
    /// Each traversable type is written as a type element holding a string; the list starts empty
    /// when the element is missing.
    /// </summary>
    [XmlArray("traversableTypes")]
    [XmlArrayItem("type")]
    public List<string> TraversableTypes { get; set; } = new();

    [XmlElement("createNameFunction")]
    public string CreateNameFunction { get; set; }

    [XmlElement("canBeModified")]
    public bool? CanBeModified { get; set; }

    public bool ShouldSerializeCanBeModified() => CanBeModified.HasValue;

    [XmlElement("canModifyChildren")]
    public bool? CanModifyChildren { get; set; }

    public bool ShouldSerializeCanModifyChildren() => CanModifyChildren.HasValue;

    [XmlElement("useChildSettingsFrom")]
    public string UseChildSettingsFrom { get; set; }

    [XmlElement("overrideMapToParentFunction")]
    public string OverrideMapToParentFunction { get; set; }

    [XmlElement("onMappingsChangedScript")]
    public string OnMappingsChangedScript { get; set; }

    [XmlArray("validateFunctions")]
    [XmlArrayItem("function")]
    public List<string> ValidateFunctions { get; set; } = new();

    [XmlArray("scriptOptions")]
    [XmlArrayItem("option")]
    public List<RunScriptOption> ScriptOptions { get; set; } = new();

    [XmlArray("childSettings")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> ChildSettings { get; set; } = new();

    [XmlArray("staticMappableSettings")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> StaticMappableSettings { get; set; } = new();

    /// <summary>
    /// Adds the extension's validate functions, script options, child settings and static
    /// settings to this setting.
    /// </summary>
    public void AdjustFromExtension(MappableElementExtensionPersistable extension)
    {
        // Lists are appended, not merged: applying the same extension twice duplicates every
        // entry. Throws when the extension is null or any of its four lists is null, since
        // AddRange rejects a null collection.
        ValidateFunctions.AddRange(extension.ValidateFunctions);
        ScriptOptions.AddRange(extension.ScriptOptions);
        // Child and static settings are added as the extension's own objects, so a later change to
        // one of them shows through both owners.
        ChildSettings.AddRange(extension.ChildSettings);
        StaticMappableSettings.AddRange(extension.StaticMappableSettings);
    }

    /// <summary>
    /// Example: Name "Entity" and Id "e1" give "Entity (e1)".
    /// </summary>
    public override string ToString() => $"{Name} ({Id})";
}
