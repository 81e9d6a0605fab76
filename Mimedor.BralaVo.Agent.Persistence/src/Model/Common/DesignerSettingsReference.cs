using System;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Refers to a designer settings file by id and the module that provides it. Two references are
/// equal when both Id and Module match.
/// </summary>
public class DesignerSettingsReference : IEquatable<DesignerSettingsReference>
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("module")]
    public string Module { get; set; }

    public static DesignerSettingsReference Create(string id, string name, string module)
    {
        return new DesignerSettingsReference
        {
            Id = id,
            Name = name,
            Module = module
        };
    }

    /// <summary>
    /// The path of the referenced settings file in the module installed in the current
    /// application, or null when that module is not installed or does not provide the settings.
    /// </summary>
    public string GetLocation()
    {
        return DomainPublisher.Instance
            .Request(GetInstalledModuleRequest.ForCurrentApplication(Module)).Result?
            .GetDesignerSetting(Id)?.AbsolutePath;
    }

    public bool IsFound() => GetLocation() != null;

    public bool Equals(DesignerSettingsReference other)
    {
        if (other is null)
        {
            return false;
        }

        return Id == other.Id && Module == other.Module;
    }

    public override bool Equals(object obj) => Equals(obj as DesignerSettingsReference);

    public override int GetHashCode() => HashCode.Combine(Id, Module);

    public override string ToString() => $"{Name} ({Id}) from {Module}";
}
