/*
 * Describes one file change: identifiers, paths, a ChangeType string, ignore state, line counts
 * and diff paths, each written as an XML element. Three helper methods classify the change by
 * comparing ChangeType with fixed strings.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

public class FileChange
{
    /// <summary>
    /// Each property assigned here already holds its default, so the new object is all null or
    /// false; the constructor exists for XmlSerializer.
    /// </summary>
    public FileChange()
    {
        Id = default;
        FileName = default;
        RelativePath = default;
        ChangeType = default;
        DiffPathLeft = default;
        DiffPathRight = default;
    }

    public FileChange(string id, string correlationId, string fileName, string relativePath, string previousRelativePath, string changeType, bool isIgnored, string isIgnoredNotes, bool isSameAsPreviousRun, int? insertions, int? deletions, string diffPathLeft, string diffPathRight, HasDestructiveChanges? hasDestructiveChanges)
    {
        Id = id;
        CorrelationId = correlationId;
        FileName = fileName;
        RelativePath = relativePath;
        PreviousRelativePath = previousRelativePath;
        ChangeType = changeType;
        IsIgnored = isIgnored;
        IsIgnoredNotes = isIgnoredNotes;
        IsSameAsPreviousRun = isSameAsPreviousRun;
        Insertions = insertions;
        Deletions = deletions;
        DiffPathLeft = diffPathLeft;
        DiffPathRight = diffPathRight;
        HasDestructiveChanges = hasDestructiveChanges;
    }

    [XmlElement]
    public string Id { get; set; }
    [XmlElement]
    public string CorrelationId { get; set; }

    [XmlElement]
    public string FileName { get; set; }

    [XmlElement]
    public string RelativePath { get; set; }

    [XmlElement]
    public string PreviousRelativePath { get; set; }

    [XmlElement]
    public string ChangeType { get; set; }

    [XmlElement]
    public bool IsIgnored { get; set; }

    [XmlElement]
    public string IsIgnoredNotes { get; set; }

    [XmlElement]
    public bool IsSameAsPreviousRun { get; set; }

    /// <summary>
    /// Insertions and Deletions are null when no count is given, so a count of zero stays distinct
    /// from a missing one.
    /// </summary>
    [XmlElement]
    public int? Insertions { get; set; }

    [XmlElement]
    public int? Deletions { get; set; }

    [XmlElement]
    public string DiffPathLeft { get; set; }

    [XmlElement]
    public string DiffPathRight { get; set; }

    [XmlElement]
    public HasDestructiveChanges? HasDestructiveChanges { get; set; }

    /// <summary>
    /// The comparisons are exact and case-sensitive: "Create" is new, "Overwrite" or "Rename" is a
    /// change, and "Delete" is deleted. Any other value, including "create" or null, makes all
    /// three methods return false.
    /// </summary>
    public bool IsNewFile() => ChangeType == "Create";
    public bool IsFileChange() => ChangeType is "Overwrite" or "Rename";
    public bool IsDeletedFile() => ChangeType == "Delete";
}
