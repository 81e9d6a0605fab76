/*
 * Shaped like ExecutionContextResponse, but it is keyed by ContextId and adds module ids and a
 * debugger flag that defaults to false.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ModuleTaskExecutionContextResponse : IMessage
{
    public string ContextId { get; set; }
    public string ApplicationId { get; set; }
    public string IslnFile { get; set; }
    public string ClientVersion { get; set; }
    public string AccessToken { get; set; }
    public string[] ModuleIds { get; set; }
    public bool AttachDebugger { get; set; }
}
