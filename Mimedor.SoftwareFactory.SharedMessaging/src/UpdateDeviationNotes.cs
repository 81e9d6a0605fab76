/*
 * XML message pairing a correlation id with notes text; the empty constructor serves XmlSerializer
 * and the two-argument one serves senders.
 */
using System.Xml.Serialization;
using global::Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class UpdateDeviationNotes : IMessage
{
    public UpdateDeviationNotes()
    {
    }
    
    /// <summary>
    /// Stores both arguments as given, null included.
    /// </summary>
    public UpdateDeviationNotes(string correlationId, string notes)
    {
        CorrelationId = correlationId;
        Notes = notes;
    }

    [XmlElement]
    public string CorrelationId { get; set; }

    [XmlElement]
    public string Notes { get; set; }
}
