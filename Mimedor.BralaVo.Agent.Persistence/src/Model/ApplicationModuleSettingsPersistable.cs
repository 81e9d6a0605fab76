/*
 * Holds one module's settings as an XML-serializable record, and manages a list of such records by
 * their string Id. The record maps Id and Title to XML attributes and maps Module, Icon and
 * Settings to child elements. The collection wraps a list supplied by its owner, so adds and
 * removes change that list directly. Get, Update and Remove(string) all go through TryGet and
 * throw KeyNotFoundException when no record has the given Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

public class ApplicationModuleSettingsPersistable : IApplicationModuleSettingsPersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("title")]
    public string Title { get; set; }

    [XmlElement("module")]
    public string Module { get; set; }

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    IIconModelPersistable IApplicationModuleSettingsPersistable.Icon => Icon;

    [XmlArray("settings")]
    [XmlArrayItem("setting")]
    public List<ModuleSettingPersistable> Settings { get; set; } = new();

    /// <summary>
    /// XmlIgnore keeps Type out of the XML, so after deserializing it holds its default value.
    /// </summary>
    [XmlIgnore]
    public SettingGroupPersistableType Type { get; set; }

    /// <summary>
    /// A new wrapper is built on each access, passing this record as parent and the Settings list
    /// itself.
    /// </summary>
    IModuleSettingPersistableCollection IApplicationModuleSettingsPersistable.Settings => new ModuleSettingPersistableCollection(this, Settings);
}

internal class ApplicationModuleSettingsPersistableCollection : IApplicationModuleSettingsPersistableCollection
{
    private readonly List<ApplicationModuleSettingsPersistable> _list;
    private readonly object _parent;

    /// <summary>
    /// The list is kept by reference, not copied, so the caller's list sees every change.
    /// </summary>
    public ApplicationModuleSettingsPersistableCollection(object parent, List<ApplicationModuleSettingsPersistable> list)
    {
        _list = list;
        _parent = parent;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<IApplicationModuleSettingsPersistable> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    public bool Exists(string id)
    {
        return TryGet(id, out _);
    }

    public bool TryGet(string id, out IApplicationModuleSettingsPersistable value)
    {
        // This is a linear scan using ordinal, case-sensitive Id comparison, and if Ids repeat the
        // first match wins.
        value = _list.FirstOrDefault(p => p.Id == id);
        return value != null;
    }

    public IApplicationModuleSettingsPersistable Get(string id)
    {
        if (!TryGet(id, out var result))
        {
            throw new KeyNotFoundException($"No Module Setting found with id ({id}).");
        }
        return result;
    }

    /// <summary>
    /// No check is made for an existing Id, and configure runs before the record is appended.
    /// </summary>
    public IApplicationModuleSettingsPersistable Add(string id, string title, string module, Action<IApplicationModuleSettingsPersistable> configure = null)
    {
        var result = new ApplicationModuleSettingsPersistable
        {
            Id = id,
            Title = title,
            Module = module
        };
        configure?.Invoke(result);
        _list.Add(result);
        return result;
    }

    /// <summary>
    /// Only Title and whatever configure sets are changed, while Id and Module keep their values.
    /// </summary>
    public IApplicationModuleSettingsPersistable Update(string id, string title, Action<IApplicationModuleSettingsPersistable> configure = null)
    {
        var result = Get(id);
        result.Title = title;
        configure?.Invoke(result);
        return result;
    }

    public void Remove(string id)
    {
        var element = Get(id);
        Remove(element);
    }

    public void Remove(IApplicationModuleSettingsPersistable settings)
    {
        _list.Remove(settings as ApplicationModuleSettingsPersistable);
    }
}
