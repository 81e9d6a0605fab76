/*
 * Declares application persistence operations: listing all persisted applications, fetching one by
 * its id, and deleting a given application.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Persistence.Api
{
    public interface IApplicationPersistenceManager
    {
        IList<ApplicationPersistable> LookupApplications();

        ApplicationPersistable GetApplication(string applicationId);

        /// <summary>
        /// Deletes the <see cref="ApplicationPersistable"/>
        /// </summary>
        void DeleteApplication(ApplicationPersistable application);
    }
}
