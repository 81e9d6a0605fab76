/*
 * Turns one designer of an application on or off and saves the application.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class SetDesignerEnabledSCH
{
    private readonly ISolutionContext _solutionContext;

    public SetDesignerEnabledSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public async Task Handle(string applicationId, string designerId, bool isEnabled, CancellationToken cancellationToken = default)
    {
        var application = _solutionContext.GetApplication(applicationId);
        // The reference stores the inverse, so isEnabled true clears IsDisabled. The save follows
        // so the change is written through the application.
        application.GetDesignerReference(designerId).IsDisabled = !isEnabled;
        application.SaveAllChanges();
    }
}
