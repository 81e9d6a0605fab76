/*
 * Describes one advanced mapping as XML: its title, mapping type, the functions that decide
 * requiredness and pick the root element on each side, the kinds of mapping line, and the mappable
 * element settings for the source and the target. The two Resolve methods flatten one side into a
 * single list by joining its inline settings with those pulled from the package registries the
 * caller passes in. Nothing is cached, so each call builds a new list from the current registries
 * and lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Modeling;

/// <summary>
/// An advanced mapping between a source and a target model. Each side lists settings inline and
/// may add the settings of mappable elements packages by id; the designer's settings replace
/// SourceSettings and TargetSettings with the resolved lists.
/// </summary>
public class AdvancedMappingSettingsPersistable
{
    [XmlElement("title")]
    public string Title { get; set; }

    /// <summary>
    /// MappingType and MappingTypeId are attributes of the enclosing element, while the other
    /// scalar settings are child elements.
    /// </summary>
    [XmlAttribute("mappingType")]
    public string MappingType { get; set; }

    [XmlAttribute("mappingTypeId")]
    public string MappingTypeId { get; set; }

    [XmlElement("isRequiredFunction")]
    public string IsRequiredFunction { get; set; }

    [XmlElement("sourceRootElementFunction")]
    public string SourceRootElementFunction { get; set; }

    [XmlElement("targetRootElementFunction")]
    public string TargetRootElementFunction { get; set; }

    [XmlArray("sourcePackages")]
    [XmlArrayItem("package")]
    public List<TargetReferencePersistable> SourcePackages { get; set; } = new();

    [XmlArray("sourceSettings")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> SourceSettings { get; set; } = new();

    [XmlArray("targetPackages")]
    [XmlArrayItem("package")]
    public List<TargetReferencePersistable> TargetPackages { get; set; } = new();

    [XmlArray("targetSettings")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> TargetSettings { get; set; } = new();

    [XmlArray("mappingTypes")]
    [XmlArrayItem("mappingType")]
    public List<AdvancedMappingTypePersistable> MappingTypes { get; set; } = new();

    [XmlElement("projectionDirection")]
    public string ProjectionDirection { get; set; }

    /// <summary>
    /// The package registry is keyed by package id; the extension registry maps a package id to the
    /// list of extensions registered for that package.
    /// </summary>
    public List<MappableElementSettingPersistable> ResolveSourceMappableElements(
        IReadOnlyDictionary<string, MappableElementsPackagePersistable> packageRegistry,
        IReadOnlyDictionary<string, List<MappableElementsPackageExtensionPersistable>> packageExtensionRegistry)
    {
        return Resolve(SourceSettings, SourcePackages, packageRegistry, packageExtensionRegistry);
    }

    public List<MappableElementSettingPersistable> ResolveTargetMappableElements(
        IReadOnlyDictionary<string, MappableElementsPackagePersistable> packageRegistry,
        IReadOnlyDictionary<string, List<MappableElementsPackageExtensionPersistable>> packageExtensionRegistry)
    {
        return Resolve(TargetSettings, TargetPackages, packageRegistry, packageExtensionRegistry);
    }

    /// <summary>
    /// The inline settings, then for each referenced package its settings and those added by its
    /// extensions. A package that is not in the registry is skipped.
    /// </summary>
    private static List<MappableElementSettingPersistable> Resolve(
        IEnumerable<MappableElementSettingPersistable> inline,
        IEnumerable<TargetReferencePersistable> packages,
        IReadOnlyDictionary<string, MappableElementsPackagePersistable> packageRegistry,
        IReadOnlyDictionary<string, List<MappableElementsPackageExtensionPersistable>> packageExtensionRegistry)
    {
        // Order is kept: inline settings first, then each listed package in turn, followed by the
        // settings of its extensions. Example: inline [A], package P1 yielding [B] with one
        // extension yielding [C], and P2 missing from the registry gives [A, B, C]. Nothing is
        // deduplicated, so a package listed twice adds its settings twice. The extension registry
        // is looked up only for packages listed directly on this side, and each package resolves
        // itself against the package registry alone.
        return inline
            .Concat(packages
                .Where(x => packageRegistry.ContainsKey(x.Id))
                .SelectMany(x => packageRegistry[x.Id].ResolveMappableElements(packageRegistry)
                    .Concat(packageExtensionRegistry.TryGetValue(x.Id, out var extensions)
                        ? extensions.SelectMany(e => e.ResolveMappableElements(packageRegistry))
                        : [])))
            .ToList();
    }

    /// <summary>
    /// Returns Title as is, so an untitled mapping gives null.
    /// </summary>
    public override string ToString() => Title;
}
