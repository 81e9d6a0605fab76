/*
 * Same shape as the added and removed reference messages; only the type name, returned by
 * EventIdentifier, marks this one as an update.
 */
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class PackageReferenceUpdatedMessage : IIpcEvent
    {
        public PackageReferenceUpdatedMessage(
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
