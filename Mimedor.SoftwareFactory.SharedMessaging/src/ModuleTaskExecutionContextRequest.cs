/*
 * An empty request naming ModuleTaskExecutionContextResponse as its reply type.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging
{
    [XmlRoot]
    public class ModuleTaskExecutionContextRequest : IRequestMessage<ModuleTaskExecutionContextResponse>
    {
    }
}
