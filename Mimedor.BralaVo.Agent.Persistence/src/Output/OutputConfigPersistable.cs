/*
 * Reads and writes the per-file output config that sits beside the application file. TryLoad
 * checks that the file exists and returns null if not, while Load goes straight to the serializer
 * helper. Save runs through the overridden SaveIfChanged, which sorts entries and normalizes
 * separators before the base save. Ignored notes are held as a plain string and written to the XML
 * through a CDATA property.
 */
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = System.IO.Path;

// ReSharper disable once CheckNamespace
namespace Mimedor.BralaVo.Agent.Persistence.Output;

/// <summary>
/// Per-file user settings, such as ignored state and notes, stored as "&lt;application
/// name&gt;.output.config.xml".
/// </summary>
[XmlRoot("outputFiles")]
public class OutputConfigPersistable : PersistableBase<OutputConfigPersistable>
{
    [XmlArray("files")]
    [XmlArrayItem("file")]
    public FileItem[] Files { get; set; } = [];

    public OutputConfigPersistable()
    {
    }

    public OutputConfigPersistable(string applicationFilePath)
    {
        // Saves made through this instance go to the path derived from the application file.
        AbsolutePath = GetPath(applicationFilePath);
    }

    public static OutputConfigPersistable TryLoad(string applicationFilePath, bool skipCache = false, bool enrichFromLegacyFile = true)
    {
        return FileSystem.Exists(GetPath(applicationFilePath))
            ? Load(applicationFilePath, skipCache, enrichFromLegacyFile)
            : null;
    }

    /// <summary>
    /// enrichFromLegacyFile has no effect on loading.
    /// </summary>
    public static OutputConfigPersistable Load(string applicationFilePath, bool skipCache = false, bool enrichFromLegacyFile = true)
    {
        return XmlSerializationHelper.LoadFromFile<OutputConfigPersistable>(GetPath(applicationFilePath), skipCache: skipCache);
    }

    /// <summary>
    /// Example: "C:\apps\Shop.application.xml" gives "C:\apps\Shop.application.output.config.xml".
    /// </summary>
    public static string GetPath(string applicationFilePath)
    {
        return Path.Combine(
            Path.GetDirectoryName(applicationFilePath),
            $"{Path.GetFileNameWithoutExtension(applicationFilePath)}.output.config.xml");
    }

    public void Save()
    {
        SaveIfChanged(logSave: true);
    }

    /// <summary>
    /// Sorting and forward slashes keep the saved file identical across platforms. A null
    /// RelativePath would throw here.
    /// </summary>
    protected internal override bool SaveIfChanged(string absolutePath = null, bool logSave = false)
    {
        Files = Files
            .OrderBy(x => x.RelativePath)
            .ToArray();
        foreach (var file in Files)
        {
            file.RelativePath = file.RelativePath.Replace('\\', '/');
        }
        // Unlike the output logs, the caller's absolutePath and logSave are passed on to the base.
        return base.SaveIfChanged(absolutePath, logSave);
    }

    public class FileItem
    {
        [XmlAttribute("relativePath")]
        public string RelativePath { get; set; }

        [XmlAttribute("state")]
        public string State { get; set; }

        /// <summary>
        /// Null, empty or whitespace states are left out of the XML.
        /// </summary>
        public bool ShouldSerializeState()
            => !string.IsNullOrWhiteSpace(State);

        private string _isIgnoredNotes;

        /// <summary>
        /// Not serialized directly; the CDATA property below carries the notes into and out of the
        /// XML.
        /// </summary>
        [XmlIgnore]
        public string IsIgnoredNotes
        {
            get => _isIgnoredNotes;
            // Whitespace-only notes become null, so they are not serialized.
            set => _isIgnoredNotes = string.IsNullOrWhiteSpace(value) ? null : value;
        }

        [XmlElement("isIgnoredNotes")]
        public System.Xml.XmlCDataSection IsIgnoredNotesCData
        {
            get => XmlSerializationHelper.ToCDataSection(IsIgnoredNotes);
            // A null section gives null notes, and the setter above also turns whitespace-only
            // text into null.
            set => IsIgnoredNotes = value?.Value;
        }

        public bool ShouldSerializeIsIgnoredNotesCData()
            => !string.IsNullOrWhiteSpace(IsIgnoredNotes);
    }
}
