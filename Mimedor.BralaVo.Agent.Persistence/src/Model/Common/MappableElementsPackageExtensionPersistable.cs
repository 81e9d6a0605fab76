using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Modeling;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Additions to the mappable elements package with id ExtendPackageId: further settings, and
/// extensions that adjust settings of that package by id.
/// </summary>
public class MappableElementsPackageExtensionPersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("extendPackageId")]
    public string ExtendPackageId { get; set; }

    [XmlArray("imports")]
    [XmlArrayItem("import")]
    public List<TargetReferencePersistable> Imports { get; set; } = new();

    [XmlArray("mappableElements")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> MappableElements { get; set; } = new();

    [XmlArray("mappableElementExtensions")]
    [XmlArrayItem("mappableExtension")]
    public List<MappableElementExtensionPersistable> MappableElementExtensions { get; set; } = new();

    /// <summary>
    /// The settings this extension adds, followed by those of the packages it imports.
    /// </summary>
    public List<MappableElementSettingPersistable> ResolveMappableElements(
        IReadOnlyDictionary<string, MappableElementsPackagePersistable> packageRegistry)
    {
        return MappableElementsPackagePersistable.Resolve(MappableElements, Imports, packageRegistry);
    }
}
