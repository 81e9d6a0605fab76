/*
 * Carries one flag. The parameterless constructor leaves AttachDebugger false unless its element
 * is read.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class RestartProcessMessage : IMessage
{
    public RestartProcessMessage()
    {
        
    }
    
    public RestartProcessMessage(bool attachDebugger)
    {
        AttachDebugger = attachDebugger;
    }
    
    public bool AttachDebugger { get; set; }
}
