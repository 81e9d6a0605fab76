/*
 * Request-typed XML message carrying the failure as a string property named Exception, not an
 * Exception object.
 */
using System;
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ModuleTaskInitializationFailed : IRequestMessage<IMessage>
{
    public string Exception { get; set; }

    public ModuleTaskInitializationFailed()
    {
    }
}
