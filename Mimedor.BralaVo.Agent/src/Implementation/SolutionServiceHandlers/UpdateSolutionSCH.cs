/*
 * Loads the solution at the DTO's path, replaces its name, description, icon and icon type with
 * the DTO's values, and saves it.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;
using Mimedor.BralaVo.Agent.Persistence.Api;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class UpdateSolutionSCH
    {
        private readonly ISolutionPersistenceManager _solutionPersistenceManager;
        private readonly IApplicationPersistenceManager _applicationPersistenceManager;

        public UpdateSolutionSCH(
            ISolutionPersistenceManager solutionPersistenceManager,
            IApplicationPersistenceManager applicationPersistenceManager)
        {
            _solutionPersistenceManager = solutionPersistenceManager;
            _applicationPersistenceManager = applicationPersistenceManager;
        }

        public async Task Handle(SolutionUpdateDTO dto, CancellationToken cancellationToken = default)
        {
            // Works from dto.AbsolutePath rather than the current context, so the solution file is
            // chosen entirely by the request.
            var solution = _solutionPersistenceManager.Load(dto.AbsolutePath);

            // All four DTO values go to Update in one call, before Save, so the file that is
            // written carries the new values.
            solution.Update(dto.Name, dto.Description, dto.Icon, dto.IconType);
            solution.Save();
        }
    }
}
