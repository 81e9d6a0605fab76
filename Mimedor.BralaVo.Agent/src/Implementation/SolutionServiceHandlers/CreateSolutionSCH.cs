/*
 * Creates a new solution file from a creation DTO and saves it, refusing when a file already
 * exists at the target path. It then optionally adds gitignore entries in the new solution's
 * directory.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Utils;
using IoPath = System.IO.Path;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class CreateSolutionSCH
    {
        private readonly ISolutionPersistenceManager _solutionPersistenceManager;

        public CreateSolutionSCH(ISolutionPersistenceManager solutionPersistenceManager)
        {
            _solutionPersistenceManager = solutionPersistenceManager;
        }

        public async Task Handle(SolutionCreateDTO dto, CancellationToken cancellationToken = default)
        {
            // Guards against overwriting. An existing file at dto.AbsolutePath throws
            // InvalidOperationException before any solution object is created or saved.
            if (FileSystem.Exists(dto.AbsolutePath))
            {
                throw new InvalidOperationException("A .isln file already exists at this location.");
            }

            // The last two arguments are fixed literals, identical for every solution this handler
            // creates. Only name, description, icon, icon type and path come from the request.
            var solution = SolutionPersistable.Create(dto.Name, dto.Description, dto.Icon, dto.IconType, dto.AbsolutePath, "Mimedor.Metadata", ".mimedor/modules");
            solution.Save();

            if (dto.SetGitIgnoreEntries)
            {
                // This runs after Save, against the saved solution's DirectoryPath. It is skipped
                // entirely when SetGitIgnoreEntries is false.
                GitIgnoreHelper.AddForSolution(solution.DirectoryPath);
            }
        }
    }
}
