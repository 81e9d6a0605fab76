/*
 * The XML form of an extension to existing mappable element settings: TargetSettings selects which
 * settings are extended, and the four other lists are what gets appended to each of them.
 * TargetSettings itself is never copied onto a target.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Modeling;

/// <summary>
/// Additions to the mappable element settings whose ids are listed in TargetSettings; see
/// <see cref="MappableElementSettingPersistable.AdjustFromExtension"/>.
/// </summary>
public class MappableElementExtensionPersistable
{
    [XmlArray("targetSettings")]
    [XmlArrayItem("setting")]
    public List<TargetTypePersistable> TargetSettings { get; set; } = new();

    [XmlArray("validateFunctions")]
    [XmlArrayItem("function")]
    public List<string> ValidateFunctions { get; set; } = new();

    [XmlArray("scriptOptions")]
    [XmlArrayItem("option")]
    public List<RunScriptOption> ScriptOptions { get; set; } = new();

    /// <summary>
    /// These settings are added to the extended setting as the same objects, so afterwards both the
    /// extension and the extended setting hold them.
    /// </summary>
    [XmlArray("childSettings")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> ChildSettings { get; set; } = new();

    [XmlArray("staticMappableSettings")]
    [XmlArrayItem("mappableSetting")]
    public List<MappableElementSettingPersistable> StaticMappableSettings { get; set; } = new();
}
