/*
 * Loads a solution by path for the home screen and maps it to a details DTO. When no file exists
 * at the path, it returns null instead of failing.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using FileSystem = Mimedor.BralaVo.Agent.Persistence.FileSystem;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class GetHomeScreenSolutionDetailsSCH
    {
        private readonly ISolutionPersistenceManager _solutionPersistenceManager;

        public GetHomeScreenSolutionDetailsSCH(ISolutionPersistenceManager solutionPersistenceManager)
        {
            _solutionPersistenceManager = solutionPersistenceManager;
        }

        public async Task<HomeScreenSolutionDetailsDTO> Handle(string absolutePath, CancellationToken cancellationToken = default)
        {
            // Separators are normalised first, so the existence check and the load both receive
            // the same forward-slash form of the path.
            absolutePath = PathHelper.EnsureUsesForwardSlashPathSeparator(absolutePath);
            // FileSystem here is the persistence-layer type picked by the alias above, not a
            // cross-platform IO type.
            if (!FileSystem.Exists(absolutePath))
            {
                // A missing file gives the caller a null DTO rather than an exception. Callers
                // must handle null.
                return null;
            }

            var solution = _solutionPersistenceManager.Load(absolutePath);

            return solution.MapToDTO<HomeScreenSolutionDetailsDTO>();
        }
    }
}
