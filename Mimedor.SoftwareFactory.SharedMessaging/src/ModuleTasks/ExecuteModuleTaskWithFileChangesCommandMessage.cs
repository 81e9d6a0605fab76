/*
 * XML-serializable command like the plain execute-task message but with an extra ContextId;
 * XmlSerializer needs the public parameterless constructor to rebuild it.
 */
using System;
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ExecuteModuleTaskWithFileChangesCommandMessage : IMessage
{
    public string ApplicationId { get; set; }
    public string ContextId { get; set; }
    public string TaskId { get; set; }
    public string TaskTypeId { get; set; }
    public string[] Arguments { get; set; }

    public ExecuteModuleTaskWithFileChangesCommandMessage()
    {
    }
}
