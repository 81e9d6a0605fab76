using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Modeling;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A named set of mappable element settings that advanced mappings can draw their source and
/// target settings from. A package may import other packages by id.
/// </summary>
public class MappableElementsPackagePersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlArray("imports")]
    [XmlArrayItem("import")]
    public List<TargetReferencePersistable> Imports { get; set; } = new();

    [XmlArray("mappableElements")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> MappableElements { get; set; } = new();

    /// <summary>
    /// This package's own settings followed by those of the packages it imports. The instances
    /// themselves are returned, not copies, so adjustments made to them are seen by every holder.
    /// </summary>
    public List<MappableElementSettingPersistable> ResolveMappableElements(
        IReadOnlyDictionary<string, MappableElementsPackagePersistable> packageRegistry)
    {
        return Resolve(MappableElements, Imports, packageRegistry);
    }

    /// <summary>
    /// An import that is not in the registry is skipped.
    /// </summary>
    internal static List<MappableElementSettingPersistable> Resolve(
        IEnumerable<MappableElementSettingPersistable> own,
        IEnumerable<TargetReferencePersistable> imports,
        IReadOnlyDictionary<string, MappableElementsPackagePersistable> packageRegistry)
    {
        return own
            .Concat(imports.SelectMany(x => packageRegistry.TryGetValue(x.Id, out var package)
                ? package.ResolveMappableElements(packageRegistry)
                : []))
            .ToList();
    }

    public override string ToString() => $"{Name} ({Id})";
}
