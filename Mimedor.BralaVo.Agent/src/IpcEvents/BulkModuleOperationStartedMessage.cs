/*
 * Marker event without members of its own; ContextId is inherited from IpcEvent.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class BulkModuleOperationStartedMessage : IpcEvent
    {

    }
}
