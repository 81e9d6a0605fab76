/*
 * Derives from the IpcEvent base class and adds only a changed file's path.
 */
using Mimedor.BralaVo.Agent.IpcEvents;

namespace Mimedor.BralaVo.Agent.Events;

public class SoftwareFactoryProcessFileRequestMessage : IpcEvent
{
    public string ChangedFilePath { get; set; }
}
