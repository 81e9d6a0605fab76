/*
 * ProcessManager dispatches this with only Message set when a launch fails or the process exits
 * unexpectedly.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ErrorMessage : IMessage
{
    public string Message { get; set; }
    public Guid? ParentId { get; set; }
}
