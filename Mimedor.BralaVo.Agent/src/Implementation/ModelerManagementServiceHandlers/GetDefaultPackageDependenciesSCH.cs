/*
 * For one designer, walks every installed module and collects the package index entries whose
 * targets match that designer. Each entry becomes an external package identifier carrying the
 * module's external reference and a location resolved under the module folder. Results follow
 * module order and then index-entry order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    /// <summary>
    /// Lists the package type definitions that installed modules offer for one designer, as
    /// external package identifiers.
    /// </summary>
    public class GetDefaultPackageDependenciesSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly IModulePersistenceManager _modulePersistenceManager;


        public GetDefaultPackageDependenciesSCH(ISolutionContext solutionContext, IModulePersistenceManager modulePersistenceManager)
        {
            _solutionContext = solutionContext;
            _modulePersistenceManager = modulePersistenceManager;
        }

        public async Task<List<PackageIdentifierModelDTO>> Handle(string designerId, string packageTypeId, CancellationToken cancellationToken = default)
        {
            // The designer is looked up only for its name, which a target may use instead of the
            // id.
            var designer = _solutionContext.Application.GetDesigner(designerId);
            var installedModules = _modulePersistenceManager.GetInstalledModules(_solutionContext.Application, false);

            var packages = new List<PackageIdentifierModelDTO>();

            foreach (var module in installedModules)
            {
                // A target matches by designer id, by designer name, or by the wildcard name "*".
                // An entry matching several targets is still added once, and its Location is
                // combined with the module's directory path.
                packages.AddRange(module.IndexEntries.Where(x => x.Type == ModuleIndexEntryType.Package && x.Targets.Any(t => t.Id == designerId || t.Name == designer.Name || t.Name == "*"))
                    .Select(x => PackageIdentifierModelDTO.Create(x.Id,
                        x.Name,
                        module.GetPackage(x.Id).ExternalReference,
                        Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(module.DirectoryPath, x.Location),
                        isExternal: true,
                        module.Id,
                        false)));
            }

            return packages;
        }
    }
}
