/*
 * An empty request whose type parameter names ExecutionContextResponse as its reply.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging
{
    [XmlRoot]
    public class ExecutionContextRequest : IRequestMessage<ExecutionContextResponse>
    {
    }
}
