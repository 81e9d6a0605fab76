/*
 * Holds free text and an optional parent Guid, which is null when not set.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class DebugMessage : IMessage
{
    public string Message { get; set; }
    public Guid? ParentId { get; set; }
}
