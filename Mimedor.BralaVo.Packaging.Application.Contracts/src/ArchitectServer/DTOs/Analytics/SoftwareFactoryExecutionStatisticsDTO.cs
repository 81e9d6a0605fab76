/*
 * Flat record of one execution run's statistics, sent to the analytics service through
 * PushSFExecutionStatsAsync. It holds totals of managed files, lines and characters, the Detected
 * and Applied counts, a correlation identifier, the client version, the duration and the list of
 * modules with their versions. Create takes every value by position and copies each one to its
 * property. Callers must pass the arguments in the declared order, because swapping two int
 * arguments still compiles without error.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

public class SoftwareFactoryExecutionStatisticsDTO
{
    public SoftwareFactoryExecutionStatisticsDTO()
    {
        // These four identity properties are nullable, so the null! assignments give the same
        // value as the default. A record may carry no solution or application.
        SolutionId = null!;
        SolutionName = null!;
        ApplicationId = null!;
        ApplicationName = null!;
    }

    public SoftwareFactoryExecutionStatisticType Type { get; set; }
    public string? SolutionId { get; set; }
    public string? SolutionName { get; set; }
    public string? ApplicationId { get; set; }
    public string? ApplicationName { get; set; }
    /// <summary>
    /// The managed totals are non-nullable ints and read 0 when unset.
    /// </summary>
    public int TotalManagedFiles { get; set; }
    public int TotalManagedLines { get; set; }
    public int TotalManagedCharacters { get; set; }
    public int DetectedFiles { get; set; }
    /// <summary>
    /// Insertion and deletion counts are nullable, unlike the detected file counts, so null can be
    /// told apart from zero.
    /// </summary>
    public int? DetectedInsertions { get; set; }
    public int? DetectedDeletions { get; set; }
    public int DetectedAddedFiles { get; set; }
    public int DetectedModifiedFiles { get; set; }
    public int DetectedDeletedFiles { get; set; }
    /// <summary>
    /// Each Applied count is nullable, so a record can leave it unset instead of reporting 0.
    /// </summary>
    public int? AppliedFiles { get; set; }
    public int? AppliedInsertions { get; set; }
    public int? AppliedDeletions { get; set; }
    public int? AppliedAddedFiles { get; set; }
    public int? AppliedModifiedFiles { get; set; }
    public int? AppliedDeletedFiles { get; set; }
    public Guid CorrelationId { get; set; }
    /// <summary>
    /// The constructor does not initialize ClientVersion, so it stays null until assigned despite
    /// its non-nullable type.
    /// </summary>
    public string ClientVersion { get; set; }
    /// <summary>
    /// The duration is in milliseconds as a long; null leaves it unreported.
    /// </summary>
    public long? ExecutionDurationMs { get; set; }
    /// <summary>
    /// Modules is not initialized either, so an instance made with new has a null list, not an
    /// empty one.
    /// </summary>
    public List<SoftwareFactoryExecutionStatisticsModuleIdentifierDTO> Modules { get; set; }

    public static SoftwareFactoryExecutionStatisticsDTO Create(
        SoftwareFactoryExecutionStatisticType type,
        string? solutionId,
        string? solutionName,
        string? applicationId,
        string? applicationName,
        int totalManagedFiles,
        int totalManagedLines,
        int totalManagedCharacters,
        int detectedFiles,
        int? detectedInsertions,
        int? detectedDeletions,
        int detectedAddedFiles,
        int detectedModifiedFiles,
        int detectedDeletedFiles,
        int? appliedFiles,
        int? appliedInsertions,
        int? appliedDeletions,
        int? appliedAddedFiles,
        int? appliedModifiedFiles,
        int? appliedDeletedFiles,
        Guid correlationId,
        string clientVersion,
        long? executionDurationMs,
        List<SoftwareFactoryExecutionStatisticsModuleIdentifierDTO> modules)
    {
        // Each parameter maps to the property of the same name. The Modules list is stored by
        // reference, not copied.
        return new SoftwareFactoryExecutionStatisticsDTO
        {
            Type = type,
            SolutionId = solutionId,
            SolutionName = solutionName,
            ApplicationId = applicationId,
            ApplicationName = applicationName,
            TotalManagedFiles = totalManagedFiles,
            TotalManagedLines = totalManagedLines,
            TotalManagedCharacters = totalManagedCharacters,
            DetectedFiles = detectedFiles,
            DetectedInsertions = detectedInsertions,
            DetectedDeletions = detectedDeletions,
            DetectedAddedFiles = detectedAddedFiles,
            DetectedModifiedFiles = detectedModifiedFiles,
            DetectedDeletedFiles = detectedDeletedFiles,
            AppliedFiles = appliedFiles,
            AppliedInsertions = appliedInsertions,
            AppliedDeletions = appliedDeletions,
            AppliedAddedFiles = appliedAddedFiles,
            AppliedModifiedFiles = appliedModifiedFiles,
            AppliedDeletedFiles = appliedDeletedFiles,
            CorrelationId = correlationId,
            ClientVersion = clientVersion,
            ExecutionDurationMs = executionDurationMs,
            Modules = modules
        };
    }
}
