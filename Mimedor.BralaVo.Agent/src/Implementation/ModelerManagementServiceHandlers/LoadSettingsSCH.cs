/*
 * Returns the settings of one designer in an application as a DTO, and throws when the modeler id
 * matches no designer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    public class LoadSettingsSCH
    {
        private readonly ISolutionContext _solutionContext;

        public LoadSettingsSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task<ModelerSettingsDTO> Handle(
            string applicationId,
            string modelerId,
            CancellationToken cancellationToken = default)
        {
            var designer = _solutionContext.GetApplication(applicationId)
                .GetDesigner(modelerId);
            if (designer == null)
            {
                throw new Exception("Designer could not be found: " + modelerId);
            }

            // Missing settings are not treated as an error. In that case the null-conditional
            // mapping simply returns null to the caller.
            return designer.Settings?.MapToDTOExplicit<DesignerSettingsPersistable, ModelerSettingsDTO>();
        }
    }
}
