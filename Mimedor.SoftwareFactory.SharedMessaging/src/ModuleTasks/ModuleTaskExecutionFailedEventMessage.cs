/*
 * XML-serializable failure event like the completion event, but with ErrorMessage text in place of
 * ResultJson; it still reports elapsed milliseconds and MustShutdown.
 */
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ModuleTaskExecutionFailedEventMessage : IMessage
{
    public string TaskId { get; set; }
    public bool MustShutdown { get; set; }
    public string ErrorMessage { get; set; }
    public long ExecutionTimeMilliseconds { get; set; }

    public ModuleTaskExecutionFailedEventMessage()
    {
    }
}
