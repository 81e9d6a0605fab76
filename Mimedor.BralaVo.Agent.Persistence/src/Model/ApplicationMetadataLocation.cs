/*
 * Describes one metadata location for XML storage: an id, a display name, a relative location, a
 * sort order, a disabled flag, a module and an icon. Every location assigned, including the one
 * set by the serializer on load, passes through PathHelper.EnsureUsesForwardSlashPathSeparator. A
 * missing icon is replaced by a default on first read. FullLocationPath is kept out of the XML
 * entirely.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Common.Types;
using Mimedor.Persistence;
using System.Xml.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;
using IconType = Mimedor.BralaVo.Common.Types.IconType;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

public class ApplicationMetadataLocation : IApplicationMetadataLocationPersistable
{
    private string _relativeLocation;

    public ApplicationMetadataLocation()
    {
    }

    public ApplicationMetadataLocation(string id, string name, string relativeLocation, int order, IconModelPersistable icon, string module)
    {
        Id = id;
        Name = name;
        RelativeLocation = relativeLocation;
        Order = order;
        Icon = icon;
        Module = module;
        IsDisabled = false;
    }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("location")]
    public string RelativeLocation
    {
        get => _relativeLocation;
        set => _relativeLocation = PathHelper.EnsureUsesForwardSlashPathSeparator(value, true);
    }

    [XmlAttribute("order")]
    public int Order { get; set; }

    [XmlAttribute("disabled")]
    public bool IsDisabled { get; set; }

    [XmlElement("module")]
    public string Module { get; set; }

    private IconModelPersistable _icon;

    [XmlElement("icon")]
    public IconModelPersistable Icon
    {
        // The default FontAwesome question-circle icon is created once and cached in _icon, so
        // later reads return the same instance. Assigning null brings the default back on the next
        // read.
        get => _icon ?? (_icon = new IconModelPersistable
        {
            Type = IconType.FontAwesome,
            Source = "question-circle"
        });
        set => _icon = value;
    }

    [XmlIgnore]
    public string FullLocationPath { get; set; }

    /// <summary>
    /// Callers that use the interface go through the same getter, so they also get the default icon
    /// rather than null.
    /// </summary>
    IIconModelPersistable IApplicationMetadataLocationPersistable.Icon => Icon;
}
