/*
 * Marker event with no members of its own; ContextId comes from IpcEvent.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class BulkModuleOperationFinishedMessage : IpcEvent
    {
    }
}
