/*
 * Records a deviation for one file: its correlation id, paths, a count, diff paths, who approved
 * it or last updated it and when, and notes. Each property is written as an XML element.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

public class FileDeviation
{
    /// <summary>
    /// Assigns default to the ten string properties, which leaves them null. Count stays 0 and both
    /// timestamps stay null.
    /// </summary>
    public FileDeviation()
    {
        CorrelationId = default;
        FileName = default;
        RelativePath = default;
        DiffPathLeft = default;
        DiffPathRight = default;
        ApprovedByAccountName = default;
        ApprovedByDisplayName = default;
        UpdatedByAccountName = default;
        UpdatedByDisplayName = default;
        Notes = default;
    }

    /// <summary>
    /// Copies every argument into its property without checks, so null strings and null timestamps
    /// are kept as given.
    /// </summary>
    public FileDeviation(string correlationId, string fileName, string relativePath, int count, string diffPathLeft, string diffPathRight, string approvedByAccountName, string approvedByDisplayName, DateTimeOffset? approvedAt, string updatedByAccountName, string updatedByDisplayName, DateTimeOffset? updatedAt, string notes)
    {
        CorrelationId = correlationId;
        FileName = fileName;
        RelativePath = relativePath;
        Count = count;
        DiffPathLeft = diffPathLeft;
        DiffPathRight = diffPathRight;
        ApprovedByAccountName = approvedByAccountName;
        ApprovedByDisplayName = approvedByDisplayName;
        ApprovedAt = approvedAt;
        UpdatedByAccountName = updatedByAccountName;
        UpdatedByDisplayName = updatedByDisplayName;
        UpdatedAt = updatedAt;
        Notes = notes;
    }

    [XmlElement]
    public string CorrelationId { get; set; }

    [XmlElement]
    public string FileName { get; set; }

    [XmlElement]
    public string RelativePath { get; set; }

    [XmlElement]
    public int Count { get; set; }

    [XmlElement]
    public string DiffPathLeft { get; set; }

    [XmlElement]
    public string DiffPathRight { get; set; }

    [XmlElement]
    public string ApprovedByAccountName { get; set; }

    [XmlElement]
    public string ApprovedByDisplayName { get; set; }

    /// <summary>
    /// A null value means no approval time was given; the same holds for UpdatedAt.
    /// </summary>
    [XmlElement]
    public DateTimeOffset? ApprovedAt { get; set; }

    [XmlElement]
    public string UpdatedByAccountName { get; set; }

    [XmlElement]
    public string UpdatedByDisplayName { get; set; }

    [XmlElement]
    public DateTimeOffset? UpdatedAt { get; set; }

    [XmlElement]
    public string Notes { get; set; }
}
