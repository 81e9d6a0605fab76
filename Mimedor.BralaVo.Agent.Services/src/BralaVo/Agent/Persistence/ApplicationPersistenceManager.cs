/*
 * Serves application records from the shared solution context and deletes an application by
 * removing its own file and then clearing the folder beside it that is named after its id.
 */
using System.Collections.Generic;
using System.IO;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence;

public class ApplicationPersistenceManager : BasePersistenceManager, IApplicationPersistenceManager
{
    private readonly ISolutionContext _context;

    public ApplicationPersistenceManager(ISolutionContext context)
        : base(context.MetadataPath)
    {
        _context = context;
    }

    public IList<ApplicationPersistable> LookupApplications()
    {
        return _context.GetApplications();
    }

    public ApplicationPersistable GetApplication(string applicationId)
    {
        return _context.GetApplication(applicationId);
    }

    public void DeleteApplication(ApplicationPersistable application)
    {
        Delete(application);

        // Don't wipe whole directory...
        var directory = Path.Combine(Path.GetDirectoryName(application.AbsolutePath), application.Id);
        // The folder is the application file's directory plus its id; the existence check matters
        // because Directory.GetFiles throws on a missing folder, and DeleteDirectory then empties
        // it but leaves the folder itself in place.
        if (Directory.Exists(directory))
        {
            DeleteDirectory(directory);
        }
    }
}
