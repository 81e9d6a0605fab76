/*
 * Builds a CurrentContextDTO describing which solution and application are active. Each one is
 * mapped from the solution context to its contract DTO only when that context is set; otherwise it
 * stays at its default.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserSettingsService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.UserSettingsServiceHandlers
{
    public class GetCurrentContextSCH
    {
        private readonly ISolutionContext _solutionContext;

        public GetCurrentContextSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task<CurrentContextDTO> Handle(CancellationToken cancellationToken = default)
        {
            // The types are written in full because the Contracts.SolutionService and
            // Contracts.ApplicationService namespaces are not imported. These initial values are
            // what the DTO receives when no context is active.
            Mimedor.BralaVo.Agent.Contracts.SolutionService.SolutionDTO solution = default;
            Mimedor.BralaVo.Agent.Contracts.ApplicationService.ApplicationDTO application = null;

            if (_solutionContext.InSolutionContext())
            {
                solution = _solutionContext.Solution.MapToDTO<Mimedor.BralaVo.Agent.Contracts.SolutionService.SolutionDTO>();
            }

            // This check is independent of the solution check, so either, both or neither value
            // may be filled.
            if (_solutionContext.InApplicationContext())
            {
                application = _solutionContext.Application.MapToDTO<Mimedor.BralaVo.Agent.Contracts.ApplicationService.ApplicationDTO>();
            }

            return CurrentContextDTO.Create(
                application: application,
                solution: solution);
        }

    }
}
