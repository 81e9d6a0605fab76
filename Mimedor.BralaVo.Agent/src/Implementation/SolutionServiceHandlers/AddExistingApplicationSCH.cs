/*
 * Loads an application from a file path, registers it as a reference in the current solution
 * context, and returns a lookup DTO mapped from the loaded application.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class AddExistingApplicationSCH
    {
        private readonly ISolutionContext _solutionContext;

        public AddExistingApplicationSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task<ApplicationLookupDTO> Handle(string applicationPath, CancellationToken cancellationToken = default)
        {
            // Load runs before AddApplicationReference. If loading throws, the reference is never
            // added and the context is left as it was.
            var application = Persistence.Model.ApplicationPersistable.Load(applicationPath);
            _solutionContext.AddApplicationReference(application);

            // The returned DTO is mapped from the freshly loaded application object, not read back
            // from the context.
            return application.MapToDTO<ApplicationLookupDTO>();
        }
    }
}
