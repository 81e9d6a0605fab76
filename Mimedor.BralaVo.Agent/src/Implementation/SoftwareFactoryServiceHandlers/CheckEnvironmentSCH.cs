/*
 * Builds an environment-check response for one application, looked up by id in the solution
 * context. The response carries that application's name and a false flag.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SoftwareFactoryService;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.SoftwareFactoryServiceHandlers
{
    public class CheckEnvironmentSCH
    {
        private readonly ISolutionContext _solutionContext;

        public CheckEnvironmentSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task<CheckEnvironmentResponseDTO> Handle(string applicationId, CancellationToken cancellationToken = default)
        {
            // app.Name is read with no null check. If GetApplication returns null for an id it
            // cannot resolve, the next line throws a NullReferenceException.
            var app = _solutionContext.GetApplication(applicationId);
            // The flag is the constant false and is not derived from any check made in this
            // method.
            var result = CheckEnvironmentResponseDTO.Create(app.Name, false);

            return result;
        }
    }
}
