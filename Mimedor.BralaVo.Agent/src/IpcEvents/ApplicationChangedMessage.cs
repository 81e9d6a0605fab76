/*
 * Event carrying the changed application as an ApplicationLookupDTO, plus ContextId.
 */
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class ApplicationChangedMessage : IIpcEvent
    {
        public ApplicationLookupDTO Application { get; set; }
        public string ContextId { get; set; }
    }
}
