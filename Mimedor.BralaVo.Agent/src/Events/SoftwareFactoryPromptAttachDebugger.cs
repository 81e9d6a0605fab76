/*
 * An IIpcEvent carrying a process name and id. The constructor sets both and leaves ContextId
 * unset until assigned.
 */
namespace Mimedor.BralaVo.Agent.Events;

public class SoftwareFactoryPromptAttachDebugger : IIpcEvent
{
    public SoftwareFactoryPromptAttachDebugger(string processName, int processId)
    {
        ProcessName = processName;
        ProcessId = processId;
    }

    public string ProcessName { get; set; }
    public int ProcessId { get; set; }
    public string ContextId { get; set; }
}
