/*
 * Creates a solution or opens an existing one, downloads a sample template archive from the
 * repository resolved for the request's address, and copies the template's applications into that
 * solution. The archive is extracted into a temporary folder. Each application config found under
 * its "applications" folder is saved as a renamed copy inside the solution directory, optionally
 * together with its files from the "output" folder. The id mappings returned by every copy are
 * merged and handed to the solution in one call, then the solution is saved again. The response
 * lists only the applications actually created by this call, and the temporary folder is removed
 * whether or not the work succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packager.Packaging.Samples;
using Mimedor.BralaVo.Agent.Utils;

namespace Mimedor.BralaVo.Agent.Implementation.LocalSamplesServiceHandlers;

public class CreateSampleSCH
{
    private readonly IApplicationTemplateRepositoryProvider _applicationTemplateRepositoryProvider;

    public CreateSampleSCH(
        IApplicationTemplateRepositoryProvider applicationTemplateRepositoryProvider)
    {
        _applicationTemplateRepositoryProvider = applicationTemplateRepositoryProvider;
    }

    public async Task<CreateSampleResponseDTO> Handle(
        CreateSampleDTO dto,
        CancellationToken cancellationToken = default)
    {
        SolutionPersistable solution;

        // A new solution is created and saved only when nothing exists at the path; otherwise the
        // existing file is loaded, so a second sample can be added into the same solution.
        if (!FileSystem.Exists(dto.SolutionFilePath))
        {
            solution = SolutionPersistable.Create(dto.SolutionName, dto.Description, dto.Icon.Source, dto.Icon.Type, dto.SolutionFilePath, "Mimedor.Metadata", ".mimedor/modules");
            solution.Save();
            // Git ignore entries are only written for a solution created by this call, never for
            // one that was loaded.
            if (dto.SetGitIgnoreEntries)
            {
                GitIgnoreHelper.AddForSolution(solution.DirectoryPath);
            }
        }
        else
        {
            solution = SolutionPersistable.Load(dto.SolutionFilePath);
        }

        var repository = _applicationTemplateRepositoryProvider.Resolve(dto.AssetRepositoryAddress);
        var template = await repository.Download(dto.SampleIdentifier, dto.SampleVersion, cancellationToken: cancellationToken);

        using var archive = new ZipArchive(new MemoryStream(template.Contents), ZipArchiveMode.Read, false);
        // The extraction folder is a uniquely named directory beside the solution file, and the
        // finally block deletes it recursively.
        var tempPath = Path.Combine(Path.GetDirectoryName(dto.SolutionFilePath), "tmp-" + Guid.NewGuid().ToString("N"));
        try
        {
            archive.ExtractToDirectory(tempPath);
            var templateMetadataFile = Path.Combine(tempPath, SampleConstants.MetadataFile);
            // Of this metadata, only AllowRenameApplication is used below.
            var templateMetadata = XmlSerializationHelper.LoadFromFile<ApplicationTemplatePersistable>(templateMetadataFile);

            // Configs are taken from any depth under "applications", in whatever order the file
            // system enumerates them.
            var applicationConfigs = Directory.EnumerateFiles(Path.Combine(tempPath, "applications"), "*.application.config", SearchOption.AllDirectories);
            var createdApps = new List<ApplicationPersistable>();

            // Id maps from every copied application are merged here; Dictionary.Add throws
            // ArgumentException if two applications report the same key, which aborts the whole
            // call.
            var originalIds = new Dictionary<string, IIdentifiablePersistable>();
            foreach (var applicationConfig in applicationConfigs)
            {
                var app = ApplicationPersistable.Load(applicationConfig);

                // Renaming applies only when the metadata flag is exactly true, so null or false
                // keeps the template's name; with the flag set, a null requested name also falls
                // back to it. Every application in the sample receives the same requested name.
                var applicationName = templateMetadata.AllowRenameApplication == true
                    ? dto.ApplicationName ?? app.Name
                    : app.Name;
                var applicationDirectory = CombineWithinDirectory(solution.Directory, applicationName);
                // An application whose config already exists under the target name is skipped
                // entirely: it gets no new reference, contributes no ids, has no source copied and
                // is absent from the response.
                if (!FileSystem.Exists(Path.Combine(applicationDirectory, $"{applicationName}.application.config")))
                {
                    // The copy is written under the solution with the chosen name while keeping
                    // the template's relative location, and returns the ids it replaced.
                    var createdApp = app.SaveCopy(Path.Combine(applicationDirectory, $"{applicationName}.application.config"), applicationName, app.RelativeLocation, out var originalIdsForApp);
                    solution.AddApplicationReference(createdApp);
                    createdApps.Add(createdApp);
                    foreach (var originalId in originalIdsForApp)
                    {
                        originalIds.Add(originalId.Key, originalId.Value);
                    }

                    if (dto.IncludeSourceCode)
                    {
                        // Source is looked up by the template's application name, not the chosen
                        // one, so a rename still finds it; for example, template "Shop" renamed to
                        // "MyShop" reads from output/Shop.
                        var outputPath = CombineWithinDirectory(Path.Combine(tempPath, "output"), app.Name);
                        if (Path.Exists(outputPath))
                        {
                            foreach (var sourceFile in Directory.EnumerateFiles(outputPath, "*", SearchOption.AllDirectories))
                            {
                                // Each file keeps its path relative to the output folder under the
                                // created application's output location, and File.Copy overwrites
                                // files that already exist there.
                                var relativePath = Path.GetRelativePath(outputPath, sourceFile);
                                var targetFile = Path.Combine(createdApp.GetOutputLocation(), relativePath);
                                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                                File.Copy(sourceFile, targetFile, true);
                            }
                        }
                    }
                }
            }

            // This runs once, after every application is copied, so it sees the ids from all of
            // them; the second save persists the new references along with the replaced ids.
            solution.ReplaceTargetIds(solution.Name, originalIds);
            solution.Save();

            return CreateSampleResponseDTO.Create(
                id: solution.Id,
                name: solution.Name,
                solutionFilePath: solution.AbsolutePath,
                preferredRepository: dto.AssetRepositoryAddress,
                createdApplications: createdApps
                    .Select(x => CreateSampleResponse_ApplicationDTO.Create(
                        id: x.Id,
                        name: x.Name,
                        applicationFilePath: x.AbsolutePath,
                        minimumDependencyVersions: [])
                    )
                    .ToList()
            );
        }
        finally
        {
            Directory.Delete(tempPath, true);
        }
    }

    /// <summary>
    /// Throws unless the name resolves to a child of the base directory, then returns the
    /// unnormalized combination. With base "sol": "App" gives relative "App" and passes; "" gives
    /// "." and throws; "..\x" gives a path starting with "..\" and throws; a rooted name on another
    /// drive comes back rooted and throws.
    /// </summary>
    private static string CombineWithinDirectory(string baseDirectory, string name)
    {
        var basePath = Path.GetFullPath(baseDirectory);
        var relative = Path.GetRelativePath(basePath, Path.GetFullPath(Path.Combine(basePath, name)));
        if (relative == "." || relative == ".." || Path.IsPathRooted(relative) ||
            relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar))
        {
            throw new InvalidOperationException($"Application name [{name}] resolves to a location outside of [{baseDirectory}].");
        }

        return Path.Combine(baseDirectory, name);
    }
}
