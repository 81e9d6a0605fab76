/*
 * Carries a correlation id, a path and notes as plain strings, each null until set.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class IgnoreChangeMessage : IMessage
{
    public string CorrelationId { get; set; }
    public string Path { get; set; }
    public string Notes { get; set; }
}
