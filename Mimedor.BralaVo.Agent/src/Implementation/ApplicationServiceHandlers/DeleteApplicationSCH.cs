/*
 * Deletes an application given its path on disk. The application is loaded from that path, and the
 * loaded instance then removes its metadata and itself, with no solution context or persistence
 * manager involved.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class DeleteApplicationSCH
{
    public async Task Handle(string applicationPath, CancellationToken cancellationToken = default)
    {
        var applicationToDelete = ApplicationPersistable.Load(applicationPath);
        // Metadata is deleted before the application itself, in this order.
        applicationToDelete.DeleteMetadata();
        applicationToDelete.Delete();
    }
}
