/*
 * Reads the module specification saved in an application's folder, if there is one, and returns
 * its id, version, summary, description and authors as a DTO. The application is found by id
 * through the solution context.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Newtonsoft.Json.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class GetModuleSpecificationSCH
{
    private readonly ISolutionContext _solutionContext;

    public GetModuleSpecificationSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public async Task<ApplicationPackageAsModuleSpecificationDTO> Handle(string applicationId, CancellationToken cancellationToken = default)
    {
        var application = _solutionContext.GetApplication(applicationId);
        // Only the first .imodspec file at the top of the application folder is read. With none
        // there, the result is null.
        var path = System.IO.Directory.EnumerateFiles(application.DirectoryPath, "*.imodspec").FirstOrDefault();
        if (path != null)
        {
            // The spec file is loaded and copied field by field, so only these five values reach
            // the DTO and other spec fields are not returned.
            var file = ModuleConfigurationPersistable.Load(path);
            return ApplicationPackageAsModuleSpecificationDTO.Create(file.Id, file.Version, file.Summary, file.Description, file.Authors);
        }

        return null;
    }
}
