/*
 * Event carrying an application's settings as an ApplicationSettingsDTO, plus ContextId.
 */
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class ApplicationSettingsChangedMessage : IIpcEvent
    {
        public ApplicationSettingsDTO AppSettings { get; set; }
        public string ContextId { get; set; }
    }
}
