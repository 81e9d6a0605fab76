/*
 * Reports one run's figures: solution, application and module identity, managed totals, detected
 * and applied file and line counts, a duration and a correlation Guid, each written as an XML
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class SoftwareFactoryExecutionStatisticsMessage : IMessage
{
    public SoftwareFactoryExecutionStatisticsMessage()
    {
    }

    /// <summary>
    /// Sets the identity fields and a fresh CorrelationId on each call; all counts stay 0 or null
    /// for the caller to fill.
    /// </summary>
    public SoftwareFactoryExecutionStatisticsMessage(string solutionId, string solutionName, string applicationId, string applicationName, List<MimedorModuleIdentifier> modules)
    {
        SolutionId = solutionId;
        SolutionName = solutionName;
        ApplicationId = applicationId;
        ApplicationName = applicationName;
        // Each construction gets a new Guid. The parameterless constructor leaves Guid.Empty until
        // deserialization sets the value.
        CorrelationId = Guid.NewGuid();
        Modules = modules;
    }

    [XmlElement]
    public string SolutionId { get; set; }
    [XmlElement]
    public string SolutionName { get; set; }
    [XmlElement]
    public string ApplicationId { get; set; }
    [XmlElement]
    public string ApplicationName { get; set; }
    [XmlElement]
    public int TotalManagedFiles { get; set; }
    [XmlElement]
    public int TotalManagedLines { get; set; }
    [XmlElement]
    public int TotalManagedCharacters { get; set; }
    [XmlElement]
    public int DetectedFiles { get; set; }
    [XmlElement]
    public int? DetectedInsertions { get; set; }
    [XmlElement]
    public int? DetectedDeletions { get; set; }
    [XmlElement]
    public int DetectedAddedFiles { get; set; }
    [XmlElement]
    public int DetectedModifiedFiles { get; set; }
    [XmlElement]
    public int DetectedDeletedFiles { get; set; }
    [XmlElement]
    public int DetectedIgnoredFiles { get; set; }
    /// <summary>
    /// The applied counts are nullable, so null stays distinct from zero. The detected file counts
    /// are plain ints that start at 0.
    /// </summary>
    [XmlElement]
    public int? AppliedFiles { get; set; }
    [XmlElement]
    public int? AppliedInsertions { get; set; }
    [XmlElement]
    public int? AppliedDeletions { get; set; }
    [XmlElement]
    public int? AppliedAddedFiles { get; set; }
    [XmlElement]
    public int? AppliedModifiedFiles { get; set; }
    [XmlElement]
    public int? AppliedDeletedFiles { get; set; }
    [XmlElement]
    public Guid CorrelationId { get; set; }
    [XmlElement]
    public Int64? ExecutionDurationMs { get; set; }
    /// <summary>
    /// Written as a Modules element with one MimedorModuleIdentifier element per entry.
    /// </summary>
    [XmlArray]
    public List<MimedorModuleIdentifier> Modules { get; set; }
}

/// <summary>
/// Pairs a module id with a version string. It is not an IMessage, and Send accepts only IMessage
/// types, so it goes out inside the statistics message.
/// </summary>
public class MimedorModuleIdentifier
{
    public MimedorModuleIdentifier()
    {
    }

    public MimedorModuleIdentifier(string moduleId, string version)
    {
        ModuleId = moduleId;
        Version = version;
    }

    [XmlElement]
    public string ModuleId { get; set; }
    [XmlElement]
    public string Version { get; set; }
}
