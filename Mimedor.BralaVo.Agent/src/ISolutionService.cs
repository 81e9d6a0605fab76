/*
 * Contract for creating, updating, reading and migrating solutions, and for adding, removing and
 * listing their applications and folders.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;

// ReSharper disable CheckNamespace

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Agent service that integrates with solutions.
    /// </summary>
    public interface ISolutionService
    {
        Task CreateSolution(SolutionCreateDTO dto, CancellationToken cancellationToken = default);
        Task UpdateSolution(SolutionUpdateDTO dto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Solutions are addressed by absolute path, and applications by id after they are added.
        /// </summary>
        Task<SolutionDTO> GetSolution(string absolutePath, CancellationToken cancellationToken = default);
        Task<HomeScreenSolutionDetailsDTO> GetHomeScreenSolutionDetails(string absolutePath, CancellationToken cancellationToken = default);
        Task MigrationSolution(string solutionAbsolutePath, CancellationToken cancellationToken = default);
        /// <summary>
        /// Adds an application by its path and returns its lookup DTO.
        /// </summary>
        Task<ApplicationLookupDTO> AddExistingApplication(string applicationPath, CancellationToken cancellationToken = default);
        Task RemoveApplication(string applicationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Lists application lookups for the solution at the given path.
        /// </summary>
        Task<List<ApplicationLookupDTO>> GetApplications(string absolutePath, CancellationToken cancellationToken = default);
        Task UpdateSolutionFolders(SolutionFoldersDTO solutionFolders, CancellationToken cancellationToken = default);
    }
}
