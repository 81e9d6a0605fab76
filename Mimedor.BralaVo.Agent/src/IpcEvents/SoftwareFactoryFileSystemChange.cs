/*
 * Event pairing one file change with its deviation record. Both types come from the Events
 * namespace, and the constructor stores whatever the caller passes.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents;

public class SoftwareFactoryFileSystemChange : IpcEvent
{
    public SoftwareFactoryFileSystemChange(SoftwareFactoryPromptChangeMessage_FileChange change, SoftwareFactoryPromptChangeMessage_FileDeviation deviation)
    {
        Change = change;
        Deviation = deviation;
    }

    public SoftwareFactoryPromptChangeMessage_FileChange Change { get; set; }
    public SoftwareFactoryPromptChangeMessage_FileDeviation Deviation { get; set; }
}
