/*
 * Holds a text and an optional parent Guid. The one-argument constructor sets only Message and
 * leaves ParentId null.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class InformationMessage : IMessage
{
    public InformationMessage()
    {
    }

    public InformationMessage(string message)
    {
        Message = message;
    }

    public string Message { get; set; }
    public Guid? ParentId { get; set; }
}
