/*
 * Carries a correlation id and notes. The parameterless constructor lets XmlSerializer create the
 * object and leaves both strings null until their elements are read.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ApproveDeviation : IMessage
{
    public ApproveDeviation()
    {
    }

    public ApproveDeviation(string correlationId, string notes)
    {
        CorrelationId = correlationId;
        Notes = notes;
    }

    [XmlElement]
    public string CorrelationId { get; set; }

    [XmlElement]
    public string Notes { get; set; }
}
