/*
 * Loads a solution file through the persistence manager and returns it mapped to a solution DTO.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class GetSolutionSCH
    {
        private readonly ISolutionPersistenceManager _solutionPersistenceManager;
        private readonly ISolutionContext _solutionContext;

        public GetSolutionSCH(ISolutionPersistenceManager solutionPersistenceManager, ISolutionContext solutionContext)
        {
            _solutionPersistenceManager = solutionPersistenceManager;
            _solutionContext = solutionContext;
        }

        public async Task<SolutionDTO> Handle(string absolutePath, CancellationToken cancellationToken = default)
        {
            // Loads from the path in the request, regardless of which solution the injected
            // context holds. There is no try block, so load failures reach the caller through the
            // returned task.
            var solution = _solutionPersistenceManager.Load(absolutePath);


            return solution.MapToDTO<SolutionDTO>();
        }
    }
}
