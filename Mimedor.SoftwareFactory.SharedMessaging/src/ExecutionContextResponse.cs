/*
 * Five strings describe a task's execution context. There is no constructor, so each starts null
 * until it is set or deserialized.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ExecutionContextResponse : IMessage
{
    public string TaskId { get; set; }
    public string ApplicationId { get; set; }
    public string IslnFile { get; set; }
    public string AccessToken { get; set; }
    public string ClientVersion { get; set; }
}
