/*
 * Returns one designer (modeler) of an application as a DTO. The designer is found by application
 * id and then by modeler id, and its id, name, path, settings and package references are copied
 * into a ModelerModelDTO.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    public class LoadModelV2SCH
    {
        private readonly ISolutionContext _solutionContext;

        public LoadModelV2SCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task<ModelerModelDTO> Handle(
            string applicationId,
            string modelerId,
            CancellationToken cancellationToken = default)
        {
            var designer = _solutionContext.GetApplication(applicationId)
                .GetDesigner(modelerId);

            // Settings go through the explicit persistable-to-DTO mapping, while package
            // references are mapped element by element into package identifier DTOs.
            return ModelerModelDTO.Create(
                id: designer.Id,
                name: designer.Name,
                absolutePath: designer.AbsolutePath,
                settings: designer.Settings.MapToDTOExplicit<DesignerSettingsPersistable, ModelerSettingsDTO>(),
                packageReferences: designer.PackageReferences.MapToDTO<PackageReferenceModel, PackageIdentifierModelDTO>()
            );
        }
    }
}
