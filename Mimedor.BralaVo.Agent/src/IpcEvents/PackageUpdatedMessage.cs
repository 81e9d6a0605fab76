/*
 * Event carrying the identifier DTO of an updated package; unlike the reference messages, it has
 * no separate PackageId.
 */
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class PackageUpdatedMessage : IIpcEvent
    {
        public PackageUpdatedMessage(
            PackageIdentifierModelDTO package)
        {
            Package = package;
        }

        public string ContextId { get; set; }

        public PackageIdentifierModelDTO Package { get; set; }
    }
}
