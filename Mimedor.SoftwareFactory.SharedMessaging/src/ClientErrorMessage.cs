/*
 * Holds an error text and a stack trace as two strings; ProcessManager's handler writes Error and
 * then Stacktrace to the console.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ClientErrorMessage : IMessage
{
    public ClientErrorMessage()
    {
    }

    public ClientErrorMessage(string error, string stacktrace)
    {
        Error = error;
        Stacktrace = stacktrace;
    }

    public string Error { get; set; }
    public string Stacktrace { get; set; }
}
