/*
 * Maps a "config" XML document that lists a designer reference, extensions, package references and
 * diagrams, and resolves the files they point to against the document's own DirectoryPath. The
 * designer file and the package files are loaded lazily on first access and cached in fields. Load
 * turns each package reference's RelativePath into an AbsolutePath after deserializing. Save does
 * the reverse, rebuilding RelativePath from AbsolutePath before SaveIfChanged writes the file, so
 * each reference needs AbsolutePath set (by Load, GetPackages or the caller) before Save runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using DirectoryInfo = System.IO.DirectoryInfo;
using Mimedor.BralaVo.CrossPlatform.IO;
using PathHelper = Mimedor.BralaVo.CrossPlatform.IO.PathHelper;
using PathInterop = Mimedor.BralaVo.CrossPlatform.IO.Path; 

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

[XmlRoot("config")]
public class ApplicationDesignerMigrationToV2_2_0Persistable : PersistableBase<ApplicationDesignerMigrationToV2_2_0Persistable>
{
    /// <summary>
    /// Cached designer, filled on the first read of Designer. Icon and DisplayOrder read through
    /// it, so they also trigger that load and need DesignerReference to be set.
    /// </summary>
    private ApplicationDesignerPersistable _designer;
    private IList<PackageModelPersistable> _prevPackages;
    private IList<PackageModelPersistable> _packages;

    public static ApplicationDesignerMigrationToV2_2_0Persistable Load(string filePath)
    {
        return XmlSerializationHelper.LoadFromFile<ApplicationDesignerMigrationToV2_2_0Persistable>(filePath);
    }

    /// <summary>
    /// XmlSerializer calls this constructor, so PackageReferences starts as an empty list and stays
    /// non-null when the packageReferences element is absent.
    /// </summary>
    public ApplicationDesignerMigrationToV2_2_0Persistable()
    {
        PackageReferences = new List<PackageReferenceModel>();
    }

    public ApplicationDesignerMigrationToV2_2_0Persistable(string filePath)
        : this()
    {
        AbsolutePath = filePath;
    }

    [XmlIgnore]
    public IconModelPersistable Icon => Designer.Icon;

    [XmlElement("loadStartPage")]
    public bool LoadStartPage { get; set; }

    [XmlIgnore]
    public int DisplayOrder => Designer.Order;

    [XmlElement("settings")]
    public DesignerSettingsPersistable PrimarySettings { get; set; }

    [XmlElement("designer")]
    public DesignerReference DesignerReference { get; set; }

    [XmlArray("extensions")]
    [XmlArrayItem("extension")]
    public List<DesignerReference> DesignerExtensions { get; set; }

    [XmlArray("packageReferences")]
    [XmlArrayItem("packageReference")]
    public List<PackageReferenceModel> PackageReferences { get; set; }

    /// <summary>
    /// Select is deferred, so each path is built from DirectoryPath and RelativePath at enumeration
    /// time, not when this method is called.
    /// </summary>
    public IEnumerable<string> GetPackageReferencesPaths()
    {
        return PackageReferences.Select(x => PathInterop.Combine(DirectoryPath, x.RelativePath));
    }

    [XmlArray("diagrams")]
    [XmlArrayItem("diagram")]
    public List<string> DiagramReferences { get; set; }

    [XmlIgnore]
    public ApplicationDesignerPersistable Designer => _designer ??= ApplicationDesignerPersistable.Load(PathInterop.Combine(DirectoryPath, DesignerReference.Path));

    public IList<PackageModelPersistable> GetPackages()
    {
        if (_packages == null)
        {
            LoadPackages();
        }

        return _packages ?? new List<PackageModelPersistable>();
    }

    /// <summary>
    /// Resolves every reference's AbsolutePath before loading anything, then loads each package
    /// file in reference order. _prevPackages receives a separate list copy of the loaded packages.
    /// </summary>
    private void LoadPackages()
    {
        foreach (var packageReference in PackageReferences)
        {
            packageReference.AbsolutePath = PathInterop.GetFullPath(PathInterop.Combine(DirectoryPath, packageReference.RelativePath));
        }

        _packages = PackageReferences.Select(x =>
            {
                return PackageModelPersistable.Load(PathInterop.Combine(DirectoryPath, x.RelativePath), false);
            })
            .ToList();
        _prevPackages = _packages.ToList();
    }
    
    public string GetPathRelativeToDirectory(string path)
    {
        return GetRelativePath(path, DirectoryPath);
    }

    public override void Load()
    {
        base.Load();
        foreach (var packageReference in PackageReferences)
        {
            packageReference.AbsolutePath = PathInterop.GetFullPath(PathInterop.Combine(DirectoryPath, packageReference.RelativePath));
        }
    }

    public void Save()
    {
        foreach (var package in PackageReferences)
        {
            package.RelativePath = GetRelativePath(package.AbsolutePath, DirectoryPath);
        }
        
        SaveIfChanged();
    }
}

public class DesignerReference
{
    private string _path;

    [XmlAttribute("path")]
    public string Path
    {
        get => _path;
        // Every assigned value, including the one XmlSerializer sets from the path attribute,
        // passes through EnsureUsesForwardSlashPathSeparator before it is stored.
        set => _path = PathHelper.EnsureUsesForwardSlashPathSeparator(value);
    }

    [XmlAttribute("module")]
    public string Module { get; set; }

    public static DesignerReference Create(string module, string path)
    {
        return new DesignerReference
        {
            Module = module,
            Path = path
        };
    }
}
