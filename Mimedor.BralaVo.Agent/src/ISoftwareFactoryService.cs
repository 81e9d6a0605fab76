using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SoftwareFactoryService;

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Controls the software factory process that runs the generator.
    /// </summary>
    public interface ISoftwareFactoryService
    {
        /// <summary>
        /// Runs the software factory.
        /// </summary>
        Task Run(string taskId, string accessToken, string solutionFileAbsolutePath, string applicationId, bool attachDebugger, CancellationToken cancellationToken = default);

        /// <summary>
        /// Cancels a specific job specified by <paramref name="taskId"/>.
        /// </summary>
        Task Cancel(string taskId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Restarts the running instance of the software factory.
        /// </summary>
        Task Restart(string taskId, string accessToken, bool attachDebugger, CancellationToken cancellationToken = default);

        /// <summary>
        /// Shuts down the running instance of the software factory.
        /// </summary>
        Task Shutdown(string taskId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Checks whether the environment of the application can run the software factory.
        /// </summary>
        Task<CheckEnvironmentResponseDTO> CheckEnvironment(string applicationId, CancellationToken cancellationToken = default);
    }
}
