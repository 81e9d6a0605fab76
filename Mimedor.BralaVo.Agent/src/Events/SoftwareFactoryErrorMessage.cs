/*
 * Event carrying an error text; the constructor takes only the message, so ContextId is assigned
 * afterwards.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Events
{
    public class SoftwareFactoryErrorMessage : IIpcEvent
    {
        public SoftwareFactoryErrorMessage(
            string message)
        {
            Message = message;
        }

        public string ContextId { get; set; }
        public string Message { get; set; }
    }
}
