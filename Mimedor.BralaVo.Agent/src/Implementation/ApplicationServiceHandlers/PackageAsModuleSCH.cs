/*
 * Builds a module specification from an application, saves it beside the application as
 * "<Name>.imodspec", and has ModulePackager write the package to the requested path. The supported
 * client range is the narrowest one implied by the application's modules. It takes the highest
 * lower bound and the lowest upper bound among all ranges that parse. Module ids named by the
 * spec's includes become dependencies when the application has a module with that id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packager.Packaging.Module;
using Mimedor.Utils.Logging;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class PackageAsModuleSCH
{
    private readonly ISolutionContext _solutionContext;

    public PackageAsModuleSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public async Task Handle(ApplicationPackageAsModuleDTO dto, CancellationToken cancellationToken = default)
    {
        var application = _solutionContext.GetApplication(dto.ApplicationId);

        // Ranges that fail TryParse are dropped instead of failing the build, and Distinct removes
        // repeats before the bounds are chosen.
        var supportedModuleVersions = application.Modules
            .Where(x => VersionRange.TryParse(x.SupportedClientVersions, out _))
            .Select(x => VersionRange.Parse(x.SupportedClientVersions))
            .Distinct()
            .ToArray();

        // For equal minimums, exclusive sorts before inclusive (0 before 1) as the stricter bound.
        // For example, from [2.0, ) and (2.0, ) the lower bound becomes (2.0.
        var supportedMinVersion = supportedModuleVersions
            .Where(x => x.HasLowerBound)
            .OrderByDescending(x => x.MinVersion)
            .ThenBy(x => x.IsMinInclusive ? 1 : 0)
            .FirstOrDefault();

        // The upper bound uses the same rule in mirror. From [1.0, 3.0) and (2.0, 4.0], together
        // with the line above, the result is (2.0, 3.0).
        var supportedMaxVersion = supportedModuleVersions
            .Where(x => x.HasUpperBound)
            .OrderBy(x => x.MaxVersion)
            .ThenBy(x => x.IsMaxInclusive ? 1 : 0)
            .FirstOrDefault();

        // With no lower or upper bound found, that side is null and exclusive, leaving the range
        // open there. The icon is kept only when the application's icon is a URL. Each designer
        // package reference path becomes metadata with Src relative to the application directory,
        // so a path "pkg/x.json" under that directory gives "pkg/x.json".
        var modulePackageConfig = new ModuleConfigurationPersistable()
        {
            Id = dto.Identifier,
            Version = dto.Version,
            SupportedClientVersions = new VersionRange(
                    minVersion: supportedMinVersion?.MinVersion,
                    includeMinVersion: supportedMinVersion?.IsMinInclusive ?? false,
                    maxVersion: supportedMaxVersion?.MaxVersion,
                    includeMaxVersion: supportedMaxVersion?.IsMaxInclusive ?? false)
                .ToString(),
            Summary = dto.ShortDescription,
            Description = dto.LongDescription,
            Authors = dto.Authors,
            AbsolutePath = application.AbsolutePath,
            IconUrl = application.IconType == IconType.Url ? application.Icon : null,
            Metadata = application
                .GetDesigners()
                .SelectMany(x => x.GetPackageReferencesPaths())
                .Select(x => new PackageMetadata
                {
                    Src = Path.GetRelativePath(application.DirectoryPath, x),
                    Target = null
                })
                .ToList(),
            Files = []
        };

        var includes = modulePackageConfig.GetIncludes();
        // A set, so an id named by several includes is handled once.
        var moduleDependencies = new HashSet<string>();
        foreach (var include in includes)
        {
            foreach (var includeModuleDependency in include.GetModuleDependencies())
            {
                moduleDependencies.Add(includeModuleDependency);
            }
        }

        if (moduleDependencies.Any())
        {
            // The dependency takes the version of the application's own module, and ids with no
            // matching module are dropped.
            var dependencyModules = application.Modules
                .Where(p => moduleDependencies.Contains(p.ModuleId))
                .ToArray();

            foreach (var module in dependencyModules)
            {
                // Skips ids already present, which also covers the application listing the same
                // module id twice.
                if (modulePackageConfig.Dependencies.Exists(p => p.ModuleId == module.ModuleId))
                    continue;

                // Each added dependency has every install option and factory extensions turned
                // off.
                modulePackageConfig.Dependencies.Add(
                    new ModuleDependency(
                        id: module.ModuleId,
                        version: module.Version,
                        enableFactoryExtensions: false,
                        installDesigners: false,
                        installTemplateOutputs: false,
                        installDesignerMetadata: false,
                        installApplicationSettings: false));
            }
        }

        // The spec is saved before packaging, and the same in-memory configuration is then handed
        // to the packager.
        modulePackageConfig.Save(Path.Combine(application.DirectoryPath, $"{application.Name}.imodspec"));
        ModulePackager.CreatePackage(modulePackageConfig, dto.SaveToPath, (ILog)Log.Tracing);
    }
}
