/*
 * Stages a deviating output file for side-by-side comparison and builds the record describing it.
 * The file's path relative to _outputLocationPath is mirrored under two folders of
 * _deviationTempPath. Template output and actual content are written there, then combined with the
 * previous persisted record's approval, update and notes fields.
 */
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.CrossPlatform.IO;
using FileDeviation = Mimedor.SoftwareFactory.SharedMessaging.FileDeviation;

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement;

public abstract partial class ChangeManagerBase
{
    /// <summary>
    /// Writes the two sides of a file's deviation under the deviations folder: the formatted
    /// template output on the left and the file's content on the right. The previous record's
    /// approval is carried over only while the deviations are the ones it approved.
    /// </summary>
    public FileDeviation WriteStagedDeviation(IOutputFile outputFile, FileDeviationPersistable previousDeviation)
    {
        // With forward slashes, e.g. target "/ws/out/Api/A.cs" under "/ws/out" gives "Api/A.cs"; a
        // target outside the location starts with "../".
        var relativePath = PathHelper.EnsureUsesForwardSlashPathSeparator(Path.GetRelativePath(_outputLocationPath, outputFile.TargetFilePath));
        // The staged copies use this adjusted path, while the returned record keeps relativePath
        // unchanged.
        var stagedRelativePath = RemoveLeadingParentDirectoryTraversals(relativePath);
        var diffPathLeft = Path.GetFullPath(Path.Combine(_deviationTempPath, "TemplateOutput", stagedRelativePath));
        var diffPathRight = Path.GetFullPath(Path.Combine(_deviationTempPath, "Content", stagedRelativePath));

        EnsureDirectoryExists(diffPathLeft);
        // When there is no formatted output (null), the raw template output goes on the left
        // instead.
        FileSystem.WriteAllText(diffPathLeft, outputFile.FormattedTemplateOutput ?? outputFile.TemplateOutput);
        EnsureDirectoryExists(diffPathRight);
        FileSystem.WriteAllText(diffPathRight, outputFile.Content);

        // When this run has no hash, a previous approval is kept; when both hashes exist but
        // differ (e.g. "h1" vs "h2"), the approval is dropped while the updated-by and notes
        // fields still carry over.
        var isApprovalCurrent = previousDeviation != null &&
                                (outputFile.DeviationsHash == null || previousDeviation.DeviationsHash == outputFile.DeviationsHash);

        // Count takes this run's deviations, else the previous record's count, else 0.
        return new FileDeviation(
            correlationId: outputFile.CorrelationId,
            fileName: Path.GetFullPath(outputFile.TargetFilePath),
            relativePath: relativePath,
            count: outputFile.Deviations?.Count ?? previousDeviation?.Count ?? 0,
            diffPathLeft: diffPathLeft,
            diffPathRight: diffPathRight,
            approvedByAccountName: isApprovalCurrent ? previousDeviation.ApprovedByAccountName : null,
            approvedByDisplayName: isApprovalCurrent ? previousDeviation.ApprovedByDisplayName : null,
            approvedAt: isApprovalCurrent ? previousDeviation.ApprovedAt : null,
            updatedByAccountName: previousDeviation?.UpdatedByAccountName,
            updatedByDisplayName: previousDeviation?.UpdatedByDisplayName,
            updatedAt: previousDeviation?.UpdatedAt,
            notes: previousDeviation?.Notes);
    }
}
