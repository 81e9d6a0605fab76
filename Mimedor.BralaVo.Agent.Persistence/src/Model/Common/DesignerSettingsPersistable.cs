using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Modeling;
using Mimedor.BralaVo.Agent.Persistence.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A designer settings file (<c>*.designer.settings</c>): the package, element, association,
/// mapping and suggestion settings a module gives a designer, extensions to settings from other
/// files, and references to further settings files. Files without a version are migrated to 3.1.1
/// by <see cref="DesignerSettingsMigration"/> when loaded. Equality uses Id alone.
/// </summary>
[XmlRoot("settings")]
public class DesignerSettingsPersistable : PersistableBase<DesignerSettingsPersistable>,
    IEquatable<DesignerSettingsPersistable>
{
    public static DesignerSettingsPersistable Load(string filePath)
    {
        return XmlSerializationHelper.LoadFromFile<DesignerSettingsPersistable>(filePath,
            migration: new DesignerSettingsMigration());
    }

    /// <summary>
    /// Loads the file and records <paramref name="source"/>, for example "MyModule 1.2.0", as the
    /// source of every macro it holds.
    /// </summary>
    public static DesignerSettingsPersistable Load(string filePath, string source)
    {
        var result = Load(filePath);
        foreach (var macro in result.GetAllElementSettings().SelectMany(x => x.Macros)
                     .Concat(result.PackageSettings.SelectMany(x => x.Macros))
                     .Concat(result.AssociationSettings.SelectMany(x => x.Macros))
                     .Concat(result.ElementExtensions.SelectMany(x => x.Macros))
                     .Concat(result.PackageExtensions.SelectMany(x => x.Macros))
                     .Concat(result.AssociationExtensions.SelectMany(x => x.Macros)))
        {
            macro.Source = source;
        }

        return result;
    }

    /// <summary>
    /// New and re-saved files carry the version the migration checks for, so they are not
    /// migrated again.
    /// </summary>
    [XmlAttribute("version")]
    public string Version { get; set; } = "3.1.1";

    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("name")]
    public string Name { get; set; }

    [XmlArray("designerReferences")]
    [XmlArrayItem("designerReference")]
    public List<DesignerSettingsReference> DesignerReferences { get; set; } = new();

    [XmlArray("packageSettings")]
    [XmlArrayItem("packageSetting")]
    public List<PackageSettingsPersistable> PackageSettings { get; set; } = new();

    [XmlArray("packageExtensions")]
    [XmlArrayItem("packageExtension")]
    public List<PackageSettingsExtensionPersistable> PackageExtensions { get; set; } = new();

    [XmlArray("elementSettings")]
    [XmlArrayItem("elementSetting")]
    public List<ElementSettingPersistable> ElementSettings { get; set; } = new();

    [XmlArray("elementExtensions")]
    [XmlArrayItem("elementExtension")]
    public List<ElementSettingExtensionPersistable> ElementExtensions { get; set; } = new();

    [XmlArray("associationSettings")]
    [XmlArrayItem("associationSetting")]
    public List<AssociationSettingsPersistable> AssociationSettings { get; set; } = new();

    [XmlArray("associationExtensions")]
    [XmlArrayItem("associationExtension")]
    public List<AssociationSettingsExtensionPersistable> AssociationExtensions { get; set; } = new();

    [XmlElement("diagramSettings")]
    public DiagramSettings DiagramSettings { get; set; }

    [XmlElement("stereotypeSettings")]
    public StereotypeSettingsPersistable StereotypeSettings { get; set; }

    [XmlArray("mappingSettings")]
    [XmlArrayItem("mappingSetting")]
    public List<AdvancedMappingSettingsPersistable> MappingSettings { get; set; } = new();

    [XmlArray("mappableElementPackages")]
    [XmlArrayItem("mappableElementPackage")]
    public List<MappableElementsPackagePersistable> MappableElementPackages { get; set; } = new();

    [XmlArray("mappableElementPackageExtensions")]
    [XmlArrayItem("mappableElementPackageExtension")]
    public List<MappableElementsPackageExtensionPersistable> MappableElementPackageExtensions { get; set; } = new();

    [XmlArray("suggestionSettings")]
    [XmlArrayItem("suggestionSetting")]
    public List<SuggestionSettingPersistable> SuggestionSettings { get; set; } = new();

    [XmlArray("scripts")]
    [XmlArrayItem("script")]
    public List<DesignerScriptPersistable> Scripts { get; set; } = new();

    /// <summary>
    /// The first element setting with this type id, searched through the element settings and then
    /// the children of package settings and association ends; null when none.
    /// </summary>
    public ElementSettingPersistable GetElementSettings(string specializationTypeId)
    {
        return GetAllElementSettings().FirstOrDefault(x => x.SpecializationTypeId == specializationTypeId);
    }

    private IList<ElementSettingPersistable> GetAllElementSettings()
    {
        return ElementSettings
            .Concat(PackageSettings.SelectMany(x => x.ChildElementSettings))
            .Concat(AssociationSettings.SelectMany(x => new[] { x.SourceEnd, x.TargetEnd })
                .Where(x => x != null)
                .SelectMany(x => x.ChildElementSettings))
            .ToList()
            .GetAllInHierarchy(x => x.ChildElementSettings);
    }

    public AssociationSettingsPersistable GetAssociationSettings(string specializationTypeId)
    {
        return AssociationSettings.FirstOrDefault(x => x.SpecializationTypeId == specializationTypeId);
    }

    public bool Equals(DesignerSettingsPersistable other)
    {
        if (other is null)
        {
            return false;
        }

        return ReferenceEquals(this, other) || Id == other.Id;
    }

    public override bool Equals(object obj) => Equals(obj as DesignerSettingsPersistable);

    public override int GetHashCode() => Id?.GetHashCode() ?? 0;

    public override string ToString() => $"{Name} ({AbsolutePath})";
}
