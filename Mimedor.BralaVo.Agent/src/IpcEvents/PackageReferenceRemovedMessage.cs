/*
 * Same shape as the added and updated reference messages; only the type name, which
 * EventIdentifier returns, marks this one as a removal.
 */
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class PackageReferenceRemovedMessage : IIpcEvent
    {
        public PackageReferenceRemovedMessage(
            string packageId,
            PackageIdentifierModelDTO packageReference)
        {
            PackageId = packageId;
            PackageReference = packageReference;
        }

        public string ContextId { get; set; }

        public string PackageId { get; set; }

        public PackageIdentifierModelDTO PackageReference { get; set; }
    }
}
