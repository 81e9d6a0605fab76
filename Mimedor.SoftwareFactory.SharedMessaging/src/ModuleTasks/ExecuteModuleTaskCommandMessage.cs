/*
 * XML-serializable command carrying an application, task, task type and string arguments; the
 * public parameterless constructor lets XmlSerializer create instances.
 */
using System;
using System.Xml.Serialization;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;

[XmlRoot]
public class ExecuteModuleTaskCommandMessage : IMessage
{
    public string ApplicationId { get; set; }
    public string TaskId { get; set; }
    public string TaskTypeId { get; set; }
    public string[] Arguments { get; set; }

    public ExecuteModuleTaskCommandMessage()
    {
    }
}
