/*
 * A request, answered by ConfirmFileChangesMessage, that lists file changes and deviations along
 * with an output path and managed totals.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class PromptFileChangesMessage : IRequestMessage<ConfirmFileChangesMessage>
{
    /// <summary>
    /// Both lists start empty, so a message with no changes still has non-null lists after
    /// construction.
    /// </summary>
    public List<FileChange> Changes { get; set; }= new List<FileChange>();
    public List<FileDeviation> Deviations { get; set; }= new List<FileDeviation>();
    [XmlElement]
    public string OutputLocationPath { get; set; }
    [XmlElement]
    public int TotalManagedFiles { get; set; }
    [XmlElement]
    public int TotalManagedLines { get; set; }
    [XmlElement]
    public int TotalManagedCharacters { get; set; }

    /// <summary>
    /// Total milliseconds in time the software factory client was executing.
    /// </summary>
    [XmlElement]
    public Int64 ExecutionDurationMs { get; set; }
}
