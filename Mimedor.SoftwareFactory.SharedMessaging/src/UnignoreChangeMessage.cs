/*
 * Carries a correlation id and a path, both null until set.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class UnignoreChangeMessage : IMessage
{
    public string CorrelationId { get; set; }
    public string Path { get; set; }
}
