/*
 * Event that carries only a ContextId; its type name identifies it.
 */
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.Events
{
    public class AcknowledgePromptAttachDebugger : IIpcEvent
    {
        public string ContextId { get; set; }
    }
}
