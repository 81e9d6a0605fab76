/*
 * Carries a single changed file path. The parameterless constructor leaves it null for
 * XmlSerializer to fill.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ReprocessOutputFile : IMessage
{
    public ReprocessOutputFile()
    {
    }

    public ReprocessOutputFile(string changedFilePath)
    {
        ChangedFilePath = changedFilePath;
    }

    [XmlElement]
    public string ChangedFilePath { get; set; }
}
