/*
 * Builds the list of packages that can be referenced, drawn from two sources. First come all
 * packages indexed by each module installed in the requested application, with the module as their
 * source. Then, for every application in the solution, not only the requested one, each designer's
 * non-external package references are resolved to files, loaded, and added with that application
 * as their source. The combined list is sorted by name.
 */
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using CrossPlatformPath = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    public class LookupPackagesSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly IApplicationPersistenceManager _applicationPersistenceManager;
        private readonly IModulePersistenceManager _modulePersistenceManager;

        public LookupPackagesSCH(
            ISolutionContext solutionContext,
            IApplicationPersistenceManager applicationPersistenceManager,
            IModulePersistenceManager modulePersistenceManager)
        {
            _solutionContext = solutionContext;
            _applicationPersistenceManager = applicationPersistenceManager;
            _modulePersistenceManager = modulePersistenceManager;
        }

        public async Task<List<PackageLookupDTO>> Handle(
            string applicationId,
            CancellationToken cancellationToken = default)
        {
            // Only this step is limited to the requested application; the loop further down covers
            // all applications.
            var installedModules = _modulePersistenceManager.GetInstalledModules(_solutionContext.GetApplication(applicationId));

            var packages = new List<PackageLookupDTO>();

            foreach (var module in installedModules)
            {
                packages.AddRange(module
                    .IndexEntries
                    .Where(x => x.Type == ModuleIndexEntryType.Package)
                    .Select(x =>
                    {
                        // The index entry supplies the id, name and location. The specialization
                        // type, icon and external reference come from the loaded package, and the
                        // location is resolved against the module's directory.
                        var package = module.GetPackage(x.Id);
                        var dto = PackageLookupDTO.Create(x.Id, package.SpecializationType, x.Name, package.Icon.MapToDTOExplicit<IconModelPersistable, IconDTO>(), package.ExternalReference,
                            CrossPlatformPath.Combine(module.DirectoryPath, x.Location), true, true, module.Id,
                            IconDTO.Create(IconType.TypeFile, module.IconUrl));
                        return dto;
                    })
                );
            }

            foreach (var application in _solutionContext.GetApplications())
            {
                // Reference paths are relative to each designer's own directory, so each path is
                // combined with that designer's DirectoryPath before loading.
                var packagePaths = application.GetDesigners()
                    .SelectMany(x => x.PackageReferences
                        .Where(pf => !pf.IsExternal)
                        .Select(path => CrossPlatformPath.Combine(x.DirectoryPath, path.RelativePath)))
                    .ToList();

                // Distinct removes duplicates only as far as PackageModelPersistable's equality
                // allows, and it works per application, so a package referenced from two
                // applications is listed once for each. IconType.Value throws if an application
                // has no icon type set.
                packages.AddRange(packagePaths.Select(x => PackageModelPersistable.Load(x, true))
                    .Distinct()
                    .Select(x => PackageLookupDTO.Create(
                        packageId: x.Id,
                        packageType: x.SpecializationType,
                        name: x.Name,
                        icon: x.Icon.MapToDTOExplicit<IconModelPersistable, IconDTO>(),
                        externalReference: x.ExternalReference,
                        absolutePath: x.AbsolutePath,
                        isExternal: true,
                        false,
                        source: application.Name,
                        sourceIcon: IconDTO.Create(application.IconType.Value, application.Icon))));
            }

            // OrderBy is stable, so packages with equal names keep module entries ahead of
            // application entries.
            return packages.OrderBy(x => x.Name).ToList();
        }
    }
}
