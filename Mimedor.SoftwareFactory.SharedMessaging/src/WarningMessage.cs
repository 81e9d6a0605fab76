/*
 * XML warning whose text serializes as a lowercase message element, with a nullable Guid ParentId.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class WarningMessage : IMessage
{
    [XmlElement("message")]
    public string Message { get; set; }
    public Guid? ParentId { get; set; }

    public WarningMessage()
    {
    }
}
