/*
 * Event with no payload beyond ContextId; its type name carries its meaning.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Events
{
    public class ModuleTaskShutDownCompletedMessage : IIpcEvent
    {
        public string ContextId { get; set; }
    }
}
