/*
 * Shared base for the XML persistence managers. It writes each stored object as serialized text,
 * but only when that text differs from the file already on disk. It can also sync a folder so that
 * it holds exactly one file per item. SyncFolder and the id-based SaveIfChanged both end in the
 * filename-based SaveIfChanged, which creates the target folder first. The root folder is created
 * in the constructor when a root path is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence;

public abstract class BasePersistenceManager
{
    protected readonly string RootPath;

    /// <summary>
    /// A null root leaves RootPath null and creates no folder.
    /// </summary>
    protected BasePersistenceManager(string rootPath = null)
    {
        if (rootPath == null)
        {
            return;
        }

        RootPath = rootPath;
        CreateDirectoryIfMissing(RootPath);
    }

    protected virtual void SyncFolder<T>(string path, IEnumerable<T> itemsToSave, Func<T, string> itemToFileName, string extension)
        where T : class
    {
        // With nothing to save and no folder there is nothing to write or remove, so no empty
        // folder is created.
        if (!itemsToSave.Any() && !Directory.Exists(path))
        {
            return;
        }
        CreateDirectoryIfMissing(path);
        // Paths on disk are normalized to forward slashes so they compare equal to the saved names
        // in the Except below. For example, items a and b with a.xml and c.xml on disk write a.xml
        // and b.xml and delete c.xml.
        var filesOnDisk = Directory.GetFiles(path, "*." + extension)
            .Select(x => x.EnsureUsesForwardSlashPathSeparator(true))
            .ToArray();
        var savedFiles = new List<string>();

        foreach (var itemToSave in itemsToSave)
        {
            var filename = Path.Combine(path, itemToFileName(itemToSave) + "." + extension);
            SaveIfChanged(filename, itemToSave);
            savedFiles.Add(filename);
        }

        foreach (var fileToRemove in filesOnDisk.Except(savedFiles))
        {
            FileSystem.Delete(fileToRemove);
        }
    }

    protected void CreateDirectoryIfMissing(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    public virtual void DeleteDirectory(string path)
    {
        // Only the contents are removed; the folder at path itself is kept.
        foreach (var file in Directory.GetFiles(path, "*.*").ToList())
        {
            FileSystem.Delete(file);
        }

        foreach (var directory in Directory.GetDirectories(path).ToList())
        {
            Directory.Delete(directory, true);
        }
    }

    public virtual void Delete(IPersistable persistable)
    {
        FileSystem.Delete(persistable.AbsolutePath);
    }

    /// <summary>
    /// A missing file counts as different, so the first save always writes.
    /// </summary>
    protected virtual bool IsSameAsFile(string content, string filename)
    {
        return FileSystem.Exists(filename)
               && FileSystem.ReadAllText(filename) == content;
    }

    protected virtual void SaveIfChanged<T>(string filename, T obj) where T : class
    {
        var directory = Path.GetDirectoryName(filename);
        CreateDirectoryIfMissing(directory);
        var content = XmlSerializationHelper.Serialize(obj, SerializationOptions.None);
        if (!IsSameAsFile(content, filename))
        {
            FileSystem.WriteAllText(filename, content);
        }
    }

    protected virtual void SaveIfChanged<T>(T obj, Func<T, string> getId, string path = null, string extension = "xml")
        where T : class
    {
        // A null path puts the file directly under RootPath, named from the object's id and
        // extension.
        SaveIfChanged(Path.Combine(RootPath, path ?? "", getId(obj) + "." + extension), obj);
    }
}
