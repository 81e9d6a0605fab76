/*
 * Routes solution-level operations to one handler class per operation: creating, updating, reading
 * and migrating a solution, listing, adding and removing its applications, and updating its
 * folders. Each method resolves its handler from the dependency-injection container when called
 * and awaits Handle with the same arguments by name, returning the handler's result where there is
 * one. The service holds only the provider, and GetRequiredService throws
 * InvalidOperationException if a handler has no registration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;
using Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers;
using Microsoft.Extensions.DependencyInjection;
 
namespace Mimedor.BralaVo.Agent.Implementation
{
    public class SolutionService : ISolutionService
    {
        private readonly IServiceProvider _serviceProvider;

        public SolutionService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task CreateSolution(SolutionCreateDTO dto, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<CreateSolutionSCH>().Handle(
                dto: dto,
                cancellationToken: cancellationToken);
        }

        public async Task UpdateSolution(SolutionUpdateDTO dto, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<UpdateSolutionSCH>().Handle(
                dto: dto,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// GetSolution and GetHomeScreenSolutionDetails both key on an absolute path to the
        /// solution and differ only in the handler used and the DTO returned.
        /// </summary>
        public async Task<SolutionDTO> GetSolution(string absolutePath, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetSolutionSCH>().Handle(
                absolutePath: absolutePath,
                cancellationToken: cancellationToken);
        }

        public async Task<HomeScreenSolutionDetailsDTO> GetHomeScreenSolutionDetails(string absolutePath, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetHomeScreenSolutionDetailsSCH>().Handle(
                absolutePath: absolutePath,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// The solution path is forwarded under the parameter name solutionAbsolutePath, which is
        /// what MigrationSolutionSCH.Handle takes, rather than absolutePath.
        /// </summary>
        public async Task MigrationSolution(string solutionAbsolutePath, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<MigrationSolutionSCH>().Handle(
                solutionAbsolutePath: solutionAbsolutePath,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Identifies the application by its path and gets back a lookup DTO from
        /// AddExistingApplicationSCH, whereas RemoveApplication below identifies one by id.
        /// </summary>
        public async Task<ApplicationLookupDTO> AddExistingApplication(string applicationPath, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<AddExistingApplicationSCH>().Handle(
                applicationPath: applicationPath,
                cancellationToken: cancellationToken);
        }

        public async Task RemoveApplication(string applicationId, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<RemoveApplicationSCH>().Handle(
                applicationId: applicationId,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Returns the handler's list as is; this layer neither copies nor sorts it.
        /// </summary>
        public async Task<List<ApplicationLookupDTO>> GetApplications(string absolutePath, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetApplicationsSCH>().Handle(
                absolutePath: absolutePath,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Takes a whole SolutionFoldersDTO and hands it on unchanged to UpdateSolutionFoldersSCH.
        /// </summary>
        public async Task UpdateSolutionFolders(SolutionFoldersDTO solutionFolders, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<UpdateSolutionFoldersSCH>().Handle(
                solutionFolders: solutionFolders,
                cancellationToken: cancellationToken);
        }
    }
}
