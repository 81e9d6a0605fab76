/*
 * Has the same shape as ApproveDeviation: a correlation id and notes, both null after the
 * parameterless constructor that XmlSerializer uses.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class RevokeDeviationApproval : IMessage
{
    public RevokeDeviationApproval()
    {
    }

    public RevokeDeviationApproval(string correlationId, string notes)
    {
        CorrelationId = correlationId;
        Notes = notes;
    }

    [XmlElement]
    public string CorrelationId { get; set; }

    [XmlElement]
    public string Notes { get; set; }
}
