/*
 * Defines the IIpcEvent that reports one run's results for an output location: totals of managed
 * files, lines and characters, the run's duration in milliseconds, and two lists. One list holds
 * per-file changes and the other per-file deviations. Each list entry is a plain data object
 * filled entirely through its constructor, with no logic of its own.
 */
using System.Collections.Generic;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Events;

public class SoftwareFactoryPromptChangeMessage : IIpcEvent
{
    /// <summary>
    /// Stores the given list references as they are, so later changes the caller makes to those
    /// lists show through this message.
    /// </summary>
    public SoftwareFactoryPromptChangeMessage(string outputLocationPath, int totalManagedFiles, int totalManagedLines, int totalManagedCharacters, long executionDurationMs, List<SoftwareFactoryPromptChangeMessage_FileChange> changes, List<SoftwareFactoryPromptChangeMessage_FileDeviation> deviations)
    {
        OutputLocationPath = outputLocationPath;
        TotalManagedFiles = totalManagedFiles;
        TotalManagedLines = totalManagedLines;
        TotalManagedCharacters = totalManagedCharacters;
        ExecutionDurationMs = executionDurationMs;
        Changes = changes;
        Deviations = deviations;
    }

    public string ContextId { get; set; }
    /// <summary>
    /// Get-only, so it can be set only by the constructor, unlike every other property here.
    /// </summary>
    public string OutputLocationPath { get; }
    public int TotalManagedFiles { get; set; }
    public int TotalManagedLines { get; set; }
    public int TotalManagedCharacters { get; set; }
    public long ExecutionDurationMs { get; set; }
    /// <summary>
    /// May hold any number of entries; an empty list and null are both accepted, since nothing here
    /// checks the value.
    /// </summary>
    public List<SoftwareFactoryPromptChangeMessage_FileChange> Changes { get; set; }
    public List<SoftwareFactoryPromptChangeMessage_FileDeviation> Deviations { get; set; }
}

/// <summary>
/// One changed file, keyed by CorrelationId and Id, with its current and previous relative paths
/// and diff paths for both sides.
/// </summary>
public class SoftwareFactoryPromptChangeMessage_FileChange
{
    /// <summary>
    /// Copies all fourteen arguments one-to-one into the properties without validating them.
    /// </summary>
    public SoftwareFactoryPromptChangeMessage_FileChange(string correlationId, string id, string fileName, string relativePath, string previousRelativePath, string changeType, bool isIgnored, string isIgnoredNotes, bool isSameAsPreviousRun, int? insertions, int? deletions, string diffPathLeft, string diffPathRight, HasDestructiveChanges? hasDestructiveChanges)
    {
        CorrelationId = correlationId;
        Id = id;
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

    public string CorrelationId { get; set; }
    public string Id { get; set; }
    public string FileName { get; set; }
    public string RelativePath { get; set; }
    public string PreviousRelativePath { get; set; }
    public string ChangeType { get; set; }
    public bool IsIgnored { get; set; }
    public string IsIgnoredNotes { get; set; }
    public bool IsSameAsPreviousRun { get; set; }
    /// <summary>
    /// Insertions and Deletions are nullable, so a missing count stays distinct from a count of
    /// zero.
    /// </summary>
    public int? Insertions { get; set; }
    public int? Deletions { get; set; }
    public string DiffPathLeft { get; set; }
    public string DiffPathRight { get; set; }
    /// <summary>
    /// Nullable value of the HasDestructiveChanges type from the shared messaging library, so it
    /// can also be left unset.
    /// </summary>
    public HasDestructiveChanges? HasDestructiveChanges { get; set; }
}

/// <summary>
/// One file deviation with an occurrence count, diff paths, and who approved or last updated it and
/// when, plus notes.
/// </summary>
public class SoftwareFactoryPromptChangeMessage_FileDeviation
{
    public SoftwareFactoryPromptChangeMessage_FileDeviation(string correlationId, string fileName, string relativePath, int count, string diffPathLeft, string diffPathRight, string approvedByAccountName, string approvedByDisplayName, System.DateTimeOffset? approvedAt, string updatedByAccountName, string updatedByDisplayName, System.DateTimeOffset? updatedAt, string notes)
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

    public string CorrelationId { get; set; }
    public string FileName { get; set; }
    public string RelativePath { get; set; }
    public int Count { get; set; }
    public string DiffPathLeft { get; set; }
    public string DiffPathRight { get; set; }
    public string ApprovedByAccountName { get; set; }
    public string ApprovedByDisplayName { get; set; }
    /// <summary>
    /// ApprovedAt and UpdatedAt are nullable, so either can be absent while the matching account
    /// and display names are still filled.
    /// </summary>
    public System.DateTimeOffset? ApprovedAt { get; set; }
    public string UpdatedByAccountName { get; set; }
    public string UpdatedByDisplayName { get; set; }
    public System.DateTimeOffset? UpdatedAt { get; set; }
    public string Notes { get; set; }
}
