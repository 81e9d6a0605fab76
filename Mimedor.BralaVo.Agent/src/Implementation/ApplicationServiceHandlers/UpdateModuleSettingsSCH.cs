/*
 * Writes new values for one module's settings into an application and saves the application.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class UpdateModuleSettingsSCH
{
    private readonly ISolutionContext _solutionContext;

    public UpdateModuleSettingsSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }
    
    public async Task Handle(string applicationId, ApplicationModuleSettingsDTO dto, CancellationToken cancellationToken = default)
    {
        var app = _solutionContext.GetApplication(applicationId);

        // ToDictionary keys the values by setting Id, so two settings with the same Id throw
        // ArgumentException before anything is updated.
        app.UpdateModuleSettingsValues(dto.Id, dto.Settings.ToDictionary(x => x.Id, x => x.Value));

        app.SaveAllChanges();
    }
}
