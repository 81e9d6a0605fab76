/*
 * Creates an application with no template and refuses when a file already sits at the application
 * path. A missing solution is created and saved at once, and only in that case are its .gitignore
 * entries written; an existing one is loaded instead. The application is then saved, optionally
 * given its own .gitignore entries and referenced from the solution, and the solution is saved
 * again. Analytics registration starts last and is not awaited, and the response has no preferred
 * repository or minimum dependency versions.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

namespace Mimedor.BralaVo.Agent.Implementation.LocalApplicationTemplateServiceHandlers;

public class CreateEmptyApplicationSCH
{
    private readonly ISolutionContext _solutionContext;
    private readonly IAnalyticsService _analyticsService;

    public CreateEmptyApplicationSCH(ISolutionContext solutionContext, IAnalyticsService analyticsService)
    {
        _solutionContext = solutionContext;
        _analyticsService = analyticsService;
    }

    public async Task<CreateApplicationResponseDTO> Handle(CreateApplicationEmptyDTO dto, CancellationToken cancellationToken = default)
    {
        // Runs before any solution or application work, so a clash leaves nothing changed by this
        // call.
        if (FileSystem.Exists(dto.ApplicationFilePath))
        {
            throw new System.Exception($"Cannot create empty application: An application already exists at path {dto.ApplicationFilePath}");
        }

        SolutionPersistable solution;
        if (!FileSystem.Exists(dto.SolutionFilePath))
        {
            // The request's single Name is used for both the new solution and the application.
            solution = SolutionPersistable.Create(
                name: dto.Name,
                description: dto.Description,
                icon: dto.Icon.Source,
                iconType: dto.Icon.Type,
                solutionFileAbsolutePath: dto.SolutionFilePath,
                metadataRelativePath: "Mimedor.Metadata",
                modulesCacheRelativePath: ".mimedor/modules");
            solution.Save();

            if (dto.SetGitIgnoreEntries)
            {
                GitIgnoreHelper.AddForSolution(solution.DirectoryPath);
            }
        }
        else
        {
            solution = SolutionPersistable.Load(dto.SolutionFilePath);
        }

        var application = ApplicationPersistable.Create(
            absolutePath: dto.ApplicationFilePath,
            name: dto.Name,
            description: dto.Description,
            relativeLocation: dto.RelativeOutputLocation,
            icon: dto.Icon.Source,
            iconType: dto.Icon.Type);
        application.SaveAllChanges();

        if (dto.SetGitIgnoreEntries)
        {
            GitIgnoreHelper.AddForApplication(application.DirectoryPath);
        }

        solution.AddApplicationReference(application);
        solution.Save();

        // Not awaited and given CancellationToken.None: it starts after both files are saved, and
        // a fault in the returned task does not reach this method or its caller.
        _analyticsService.CreateApplicationAsync(ApplicationCreateDto.Create(System.Guid.Parse(application.Id), application.Name), CancellationToken.None);

        return CreateApplicationResponseDTO.Create(
            id: application.Id,
            name: application.Name,
            applicationFilePath: application.AbsolutePath,
            solutionFilePath: solution.AbsolutePath,
            preferredRepository: null,
            minimumDependencyVersions: null);
    }
}
