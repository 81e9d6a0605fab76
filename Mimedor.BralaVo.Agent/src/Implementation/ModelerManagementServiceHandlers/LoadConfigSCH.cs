/*
 * Resolves one designer of an application by modeler id and turns it into a configuration DTO.
 * Settings and designer references go through the shared mapping extensions, while package
 * references are reduced to their absolute file paths.
 */
using System;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Services.Api;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    public class LoadConfigSCH
    {
        /// <summary>
        /// The handler's only dependency and its only state: the solution through which
        /// applications and their designers are resolved on each call.
        /// </summary>
        private readonly ISolutionContext _solutionContext;

        public LoadConfigSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        /// <summary>
        /// Builds the designer's configuration, including the absolute path of every referenced
        /// package file.
        /// </summary>
        public async Task<DesignerConfigDTO> Handle(
            string applicationId,
            string modelerId,
            CancellationToken cancellationToken = default)
        {
            var designer = _solutionContext.GetApplication(applicationId)
                .GetDesigner(modelerId);
            // An unknown modeler id fails here with the id in the message instead of a null
            // dereference further down.
            if (designer == null)
            {
                throw new Exception("Designer could not be found: " + modelerId);
            }

            // Package references become plain absolute paths here, whereas LoadModelV2SCH maps the
            // same references to package identifiers, so the two handlers give callers different
            // views of one designer.
            return DesignerConfigDTO.Create(
                id: designer.Id,
                name: designer.Name,
                absolutePath: designer.AbsolutePath,
                loadStartPage: designer.LoadStartPage,
                settings: designer.Settings.MapToDTOExplicit<DesignerSettingsPersistable, ModelerSettingsDTO>(),
                packageReferences: designer.PackageReferences.Select(x => x.AbsolutePath).ToList(),
                designerReferences: designer.DesignerReferences.MapToDTO<DesignerSettingsReference, DesignerSettingsReferenceDTO>()
            );
        }
    }
}
