/*
 * Domain request, answered with an installed module, that names a module id and an application id.
 * The constructor stores both without checks. The factory below builds one with a null application
 * id.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class GetInstalledModuleRequest : IDomainRequest<IInstalledModule>
{
    /// <summary>
    /// Create a new <see cref="GetInstalledModuleRequest"/> for the current application.
    /// </summary>
    public static GetInstalledModuleRequest ForCurrentApplication(string moduleId)
    {
        // Null is the only application id this factory passes.
        return new GetInstalledModuleRequest(null, moduleId);
    }

    public GetInstalledModuleRequest(string applicationId, string moduleId)
    {
        ApplicationId = applicationId;
        ModuleId = moduleId;
    }

    public string ApplicationId { get; }
    public string ModuleId { get; }
}
