/*
 * ProcessManager wraps each message in this type. Type holds the class name it looks up on
 * receipt, and Message holds the inner XML as text.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class MessageWrapper
{
    public MessageWrapper()
    {
    }

    public MessageWrapper(string type, string message)
    {
        Type = type;
        Message = message;
    }

    public string Type { get; set; }
    public string Message { get; set; }
}
