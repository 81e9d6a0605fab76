/*
 * Pairs a FileChange with a FileDeviation; either one is null until it is set.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class FileSystemChangeMessage : IMessage
{
    public FileChange Change { get; set; }
    public FileDeviation Deviation { get; set; }
}
