/*
 * When ProcessManager receives this, it marks closure as expected, so the process exit that
 * follows isn't reported as an error.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class FactoryExecutionCompletedMessage : IMessage
{
    public long ExecutionTimeMilliseconds { get; set; }
    public bool IsSuccessful { get; set; }
}
