/*
 * Event reporting an added package reference: PackageId names a package, and PackageReference
 * carries the reference's identifier DTO.
 */
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class PackageReferenceAddedMessage : IIpcEvent
    {
        /// <summary>
        /// This is the only constructor, so ContextId is assigned separately.
        /// </summary>
        public PackageReferenceAddedMessage(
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
