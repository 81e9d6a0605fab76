/*
 * A request naming AcknowledgePromptAttachDebugger as its reply, holding a process name and id.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class PromptAttachDebuggerMessage : IRequestMessage<AcknowledgePromptAttachDebugger>
{
    /// <summary>
    /// Builds the object through the implicit parameterless constructor, which XmlSerializer also
    /// needs.
    /// </summary>
    public static PromptAttachDebuggerMessage Create(string processName, int processId)
    {
        return new()
        {
            ProcessName = processName,
            ProcessId = processId
        };
    }

    public string ProcessName { get; set; }
    public int ProcessId { get; set; }
}
