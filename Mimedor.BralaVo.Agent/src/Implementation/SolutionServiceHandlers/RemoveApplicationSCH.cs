/*
 * Removes an application reference, by id, from the solution held by the injected context, leaving
 * all of the work to that context.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class RemoveApplicationSCH
    {
        private readonly ISolutionContext _solutionContext;

        public RemoveApplicationSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task Handle(string applicationId, CancellationToken cancellationToken = default)
        {
            // Nothing is awaited, so the returned task is already complete when this call returns.
            _solutionContext.RemoveApplicationReference(applicationId);
        }
    }
}
