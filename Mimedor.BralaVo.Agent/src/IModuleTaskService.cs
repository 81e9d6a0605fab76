/*
 * Contract for running module tasks by type id with string arguments, and for cancelling them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    public interface IModuleTaskService
    {
        /// <summary>
        /// Returns a string result, while the file-changes variant returns none.
        /// </summary>
        Task<string> ExecuteModuleTask(string applicationId, string taskTypeId, List<string> args, CancellationToken cancellationToken = default);
        /// <summary>
        /// The caller supplies taskId, which is the same kind of id CancelModuleTask accepts.
        /// </summary>
        Task ExecuteModuleTaskWithFileChanges(string taskId, string applicationId, string taskTypeId, List<string> args, bool attachDebugger, CancellationToken cancellationToken = default);
        Task CancelModuleTask(string taskId, CancellationToken cancellationToken = default);
    }
}
