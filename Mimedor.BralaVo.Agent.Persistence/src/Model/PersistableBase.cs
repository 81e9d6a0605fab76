using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Utils;
using Mimedor.Utils.Logging;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

/// <summary>
/// Derived classes pass themselves as TConcrete so that loading and serializing use the concrete
/// type.
/// </summary>
public class PersistableBase<TConcrete> : IPersistable where TConcrete : PersistableBase<TConcrete>
{
    private string _absolutePath;

    /// <summary>
    /// Loads group of item of type <typeparamref name="TConcrete"/> from a directory on disk.
    /// </summary>
    /// <param name="location">Directory to search.</param>
    /// <param name="searchPattern">Search filter e.g. "*.xml"</param>
    /// <param name="searchOption">Whether all sub directories are also searched.</param>
    /// <param name="migration">
    /// Used to patch an xml file if the persistable model changes and the Persistable is the
    /// <see cref="PersistableBase{TConcrete}"/> root object.
    /// </param>
    /// <returns>All the found files under the specified directory de-serialized into memory.</returns>
    public static IList<TConcrete> LoadFromDirectory(string location, string searchPattern,
        SearchOption searchOption = SearchOption.TopDirectoryOnly, IXmlFileMigration migration = null)
    {
        // A null location yields an empty list rather than an error.
        if (location == null)
        {
            return [];
        }

        var result = new List<TConcrete>();
        foreach (var file in XmlSerializationHelper.GetFilesInDirectory(location, searchPattern, searchOption))
        {
            // skipCache makes every call read each file from disk again.
            result.Add(XmlSerializationHelper.LoadFromFile<TConcrete>(file, skipCache: true, migration: migration));
        }
        return result;
    }

    /// <summary>
    /// Syncs a group items of type <typeparamref name="T"/> into a directory on disk.
    /// </summary>
    /// <param name="path">The directory to sync and save to.</param>
    /// <param name="itemsToSave">Items in teh collection to save into the directory.</param>
    /// <param name="itemToFileName">Func which returns the file name (not including the extension) to save the item as.</param>
    /// <param name="extension">Extension of the file to save e.g. ".xml".</param>
    protected virtual bool SyncFolder<T>(string path, IEnumerable<T> itemsToSave, Func<T, string> itemToFileName, string extension) where T : PersistableBase<T>
    {
        return XmlSerializationHelper.SyncFolder(path, itemsToSave, itemToFileName, extension);
    }

    protected void CreateDirectoryIfMissing(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    protected virtual void DeleteDirectory(string path)
    {
        // Files are deleted first, then subdirectories, then the root. Each step has its own
        // retries, and the final non-recursive delete succeeds only once the folder is empty.
        foreach (string toDelete in Directory.GetFiles(path, "*.*").ToList())
            FileSystemHelper.WithRetries(() => { FileSystem.Delete(toDelete); });
        foreach (string toDelete in Directory.GetDirectories(path).ToList())
            FileSystemHelper.WithRetries(() => { Directory.Delete(toDelete, recursive: true); });
        FileSystemHelper.WithRetries(() => { Directory.Delete(path); });
    }

    public virtual void Delete()
    {
        FileSystemHelper.WithRetries(() => { FileSystem.Delete(AbsolutePath); });
    }

    protected virtual bool IsSameAsFile(string content, string filename)
    {
        if (FileSystem.Exists(filename))
        {
            // Both sides are trimmed, so differences only in leading or trailing whitespace do not
            // cause a write.
            var oldValue = FileSystemHelper.WithRetries(() => FileSystem.ReadAllText(filename)).Trim();
            return oldValue == content.Trim();
        }
        // A missing file counts as changed, so the first save always writes.
        return false;
    }

    /// <summary>
    /// Saves to disk (if changed) at the last used file path (or the specified
    /// <paramref name="absolutePath"/>) where this item was deserialized from, to allow for easier operation
    /// by saving with the same persistable path.
    /// </summary>
    /// <param name="absolutePath">If specified, changes the absolute path to the specified path.</param>
    /// <param name="logSave">Log if a file was saved.</param>
    protected internal virtual bool SaveIfChanged(string absolutePath = null, bool logSave = false)
    {
        // A null argument keeps the path set by an earlier load or save.
        if (absolutePath is not null)
        {
            AbsolutePath = absolutePath;
        }

        // The directory is created even when the content turns out to be unchanged and nothing is
        // written.
        CreateDirectoryIfMissing(Path.GetDirectoryName(AbsolutePath));

        // The cast holds only when the derived class passes itself as TConcrete.
        var newValue = XmlSerializationHelper.Serialize((TConcrete)this, SerializationOptions.WithoutNamespaces);
        if (IsSameAsFile(newValue, AbsolutePath))
        {
            return false;
        }

        if (logSave)
        {
            Log.Info("Saving " + GetType().Name + " : " + NaturalizePath(AbsolutePath));
        }

        FileSystemHelper.WithRetries(() => { FileSystem.WriteAllText(AbsolutePath, newValue); });
        // Returns true only when the file was actually written.
        return true;
    }

    /// <summary>
    /// The path the model was loaded from (if applicable) or is to be saved to with save.
    /// </summary>
    [XmlIgnore]
    public string AbsolutePath
    {
        get => _absolutePath;
        // Paths are stored with forward slashes, and null stays null.
        set => _absolutePath = value != null ? PathHelper.EnsureUsesForwardSlashPathSeparator(value) : null;
    }

    [XmlIgnore]
    public string DirectoryPath => Path.GetDirectoryName(AbsolutePath);

    [XmlIgnore]
    public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(AbsolutePath);

    public string GetPathRelativeToDirectory(string path)
    {
        return GetRelativePath(path, DirectoryPath);
    }

    protected string GetRelativePath(string fileAbsolutePath, string directory)
    {
        // Path is relative to directory. Note that the arguments are passed in the opposite order
        // from this method's own parameters.
        return Path.GetRelativePath(directory, fileAbsolutePath);
    }

    /// <summary>
    /// If overridden, should load the children for this object.
    /// </summary>
    public virtual void Load()
    {
    }

    /// <summary>
    /// Is fired when this object has been de-serialized, children have been loaded and hook-up to reference
    /// objects are complete.
    /// </summary>
    public virtual void OnAfterDeserialization()
    {
    }

    private static string NaturalizePath(string path)
    {
        // Used only for the log message, to show the path with the platform separator. On Windows
        // "a/b" becomes "a\b".
        if (Path.DirectorySeparatorChar != '\\')
        {
            return path.Replace('\\', '/');
        }

        return path.Replace('/', '\\');
    }
}
