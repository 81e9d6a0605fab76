/*
 * Creates an application from a template, either inside the solution file found at the given path
 * or in a new solution built when no file is there. The solution and the application both record
 * the template identifier and version, and the request's extra settings are copied onto the
 * application. Analytics registration starts before anything is saved. Saving then runs in a fixed
 * order: application, then the solution holding its reference, then optional .gitignore entries,
 * then a modules.config listing the requested modules. The response passes the request's
 * repository address and minimum dependency versions through unchanged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Implementation.LocalApplicationTemplateServiceHandlers;

public class CreateApplicationWithTemplateSCH
{
    private readonly IAnalyticsService _analyticsService;

    public CreateApplicationWithTemplateSCH(IAnalyticsService analyticsService)
    {
        _analyticsService = analyticsService;
    }

    public async Task<CreateApplicationResponseDTO> Handle(CreateApplicationWithTemplateDTO dto, CancellationToken cancellationToken = default)
    {
        // Checked once and reused: it picks load versus create here and later decides whether
        // solution-level .gitignore entries are written, so an existing solution never gets them
        // from this handler.
        var solutionFileExisted = FileSystem.Exists(dto.SolutionFilePath);

        var solution = solutionFileExisted
            ? SolutionPersistable.Load(dto.SolutionFilePath)
            : SolutionPersistable.Create(
                name: dto.SolutionName,
                description: dto.Description,
                icon: dto.Icon.Source,
                iconType: dto.Icon.Type,
                solutionFileAbsolutePath: dto.SolutionFilePath,
                metadataRelativePath: "Mimedor.Metadata",
                modulesCacheRelativePath: ".mimedor/modules");

        var application = ApplicationPersistable.Create(
            absolutePath: dto.ApplicationFilePath,
            name: dto.ApplicationName,
            description: dto.Description,
            relativeLocation: dto.RelativeOutputLocation ?? "",
            icon: dto.Icon.Source,
            iconType: dto.Icon.Type);

        solution.LastUsedApplicationTemplate = ApplicationTemplateReference.Create(dto.ApplicationTemplateIdentifier, dto.ApplicationTemplateVersion);
        application.ApplicationTemplate = ApplicationTemplateReference.Create(dto.ApplicationTemplateIdentifier, dto.ApplicationTemplateVersion);
        application.CreationSettings = dto.AdditionalSettings
            .Select(x => new ApplicationCreationSetting { Key = x.Key, Value = x.Value })
            .ToList();

        // Started without awaiting and with CancellationToken.None, so the caller's token cannot
        // stop it; Guid.Parse throws a FormatException if the application id is not a GUID.
        var createAnalyticsTask = _analyticsService.CreateApplicationAsync(ApplicationCreateDto.Create(Guid.Parse(application.Id), application.Name), CancellationToken.None);
        // Registration is awaited only when a server connection is required, and a failure then
        // aborts with a wrapped exception before SaveAllChanges or solution.Save run; otherwise
        // the task is left running and its outcome is not observed here.
        if (dto.RequiresServerConnection)
        {
            try
            {
                await createAnalyticsTask;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to register this application with the Mimedor Architect server. This is a requirement for your current license. Reason: " + e.Message, e);
            }
        }

        application.SaveAllChanges();
        solution.AddApplicationReference(application);
        solution.Save();

        if (!solutionFileExisted && dto.SetGitIgnoreEntries)
        {
            GitIgnoreHelper.AddForSolution(solution.DirectoryPath);
        }

        if (dto.SetGitIgnoreEntries)
        {
            GitIgnoreHelper.AddForApplication(application.DirectoryPath);
        }

        var modules = new InstalledModules(Path.Combine(application.DirectoryPath, "modules.config"));
        foreach (var module in dto.Modules)
        {
            // Duplicates are matched by id alone, ignoring case and version, against entries
            // already in the list, including those added earlier in this loop; for example modules
            // "Core" 1.0 then "core" 2.0 keeps only the first and logs a warning.
            if (modules.Modules.Any(x => module.Id.Equals(x.ModuleId, StringComparison.InvariantCultureIgnoreCase)))
            {
                Log.Warning($"Attempted to install the same module twice: {module.Id} {module.Version}");
                continue;
            }

            modules.Modules.Add(new InstalledModule(module.Id, module.Version, module.InstallationSettings.EnableFactoryExtensions, module.InstallationSettings.InstallDesigners, module.InstallationSettings.InstallTemplateOutputs, module.InstallationSettings.InstallDesignerMetadata, module.InstallationSettings.InstallApplicationSettings, null));
        }

        // Saved even when the request lists no modules.
        modules.Save();

        return CreateApplicationResponseDTO.Create(
            id: application.Id,
            name: application.Name,
            applicationFilePath: application.AbsolutePath,
            solutionFilePath: solution.AbsolutePath,
            preferredRepository: dto.ApplicationTemplateAssetRepositoryAddress,
            minimumDependencyVersions: dto.MinimumDependencyVersions);
    }
}
