/*
 * XML-serializable completion event with a task id, a JSON result held as text, elapsed
 * milliseconds as a long, and a MustShutdown flag.
 */
using System.Xml.Serialization;
using global::Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ModuleTaskExecutionCompletedEventMessage : IMessage
{
    public string TaskId { get; set; }
    public string ResultJson { get; set; }
    public long ExecutionTimeMilliseconds { get; set; }
    public bool MustShutdown { get; set; }

    public ModuleTaskExecutionCompletedEventMessage()
    {
    }
}
