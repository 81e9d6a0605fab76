/*
 * Carries one ChangeConfirmation per file, each pairing a file name with two independent flags, as
 * the reply type named by PromptFileChangesMessage.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ConfirmFileChangesMessage : IMessage
{
    /// <summary>
    /// The empty list keeps Confirmations non-null, so XmlSerializer can fill it in place when
    /// reading.
    /// </summary>
    public ConfirmFileChangesMessage()
    {
        Confirmations = new List<ChangeConfirmation>();
    }

    /// <summary>
    /// Stores the caller's list itself rather than a copy, so later changes to that list show here.
    /// </summary>
    public ConfirmFileChangesMessage(List<ChangeConfirmation> confirmations)
    {
        Confirmations = confirmations;
    }

    public List<ChangeConfirmation> Confirmations { get; set; }
}

public class ChangeConfirmation
{
    public ChangeConfirmation()
    {
    }

    public ChangeConfirmation(string fileName, bool performChange, bool isIgnored)
    {
        FileName = fileName;
        PerformChange = performChange;
        IsIgnored = isIgnored;
    }

    [XmlElement]
    public string FileName { get; set; }

    [XmlElement]
    public bool PerformChange { get; set; }

    [XmlElement]
    public bool IsIgnored { get; set; }
}
