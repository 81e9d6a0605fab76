/*
 * Collects the ids of all applications in the current solution that use any of the given module id
 * and version pairs. The lookup is delegated to ISolutionContext once per module. An empty module
 * list yields an empty result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class GetApplicationsUsingModulesSCH
{
    private readonly ISolutionContext _solutionContext;


    public GetApplicationsUsingModulesSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public async Task<List<string>> Handle(List<ModuleIdentifierDTO> modules, CancellationToken cancellationToken = default)
    {
        // The set removes duplicates when one application uses several of the listed modules; the
        // order of the returned list is not defined.
        var applications = new HashSet<string>();
        foreach (var module in modules)
        {
            foreach (var application in _solutionContext.GetApplicationsUsingModule(module.Id, module.Version))
            {
                applications.Add(application.Id);
            }
        }
        return applications.ToList();
    }
}
