/*
 * Turns the open solution into a sample-solution application template and publishes it. The
 * handler merges the supported client version ranges of every module in every application into one
 * range, builds an ApplicationTemplatePersistable from the DTO and the solution, and saves it as a
 * .iatspec file beside the solution. That file is then packed either into the folder of SaveToPath
 * or into a memory stream uploaded to the resolved repository. If neither target is given, the
 * handler throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packager.Packaging.ApplicationTemplate;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.Utils;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Implementation.LocalSamplesServiceHandlers;

public class PackageSolutionAsSampleSCH
{
    private readonly ISolutionContext _solutionContext;
    private readonly IApplicationTemplateRepositoryProvider _applicationTemplateRepositoryProvider;

    public PackageSolutionAsSampleSCH(ISolutionContext solutionContext, IApplicationTemplateRepositoryProvider applicationTemplateRepositoryProvider)
    {
        _solutionContext = solutionContext;
        _applicationTemplateRepositoryProvider = applicationTemplateRepositoryProvider;
    }

    public async Task Handle(PackageSolutionAsSampleDTO dto, CancellationToken cancellationToken = default)
    {
        // Modules whose SupportedClientVersions fails to parse are skipped rather than throwing.
        // Distinct relies on VersionRange equality to merge repeated ranges.
        var supportedVersionRanges = _solutionContext.GetApplications()
            .SelectMany(x => x.Modules)
            .Where(x => VersionRange.TryParse(x.SupportedClientVersions, out var _))
            .Select(x => VersionRange.Parse(x.SupportedClientVersions))
            .Distinct()
            .ToArray();

        // The tightest lower bound wins: highest MinVersion, and at equal versions an exclusive
        // bound sorts first. With ranges [1.0, ) and [2.0, ), the sample gets a lower bound of
        // 2.0.
        var minRange = supportedVersionRanges
            .Where(x => x.HasLowerBound)
            .OrderByDescending(x => x.MinVersion).ThenBy(x => x.IsMinInclusive ? 1 : 0)
            .FirstOrDefault();

        // The tightest upper bound wins: lowest MaxVersion, and at equal versions an exclusive
        // bound sorts first. With (, 3.0] and (, 2.0), the sample gets an upper bound of 2.0,
        // exclusive.
        var maxRange = supportedVersionRanges
            .Where(x => x.HasUpperBound)
            .OrderBy(x => x.MaxVersion).ThenBy(x => x.IsMaxInclusive ? 1 : 0)
            .FirstOrDefault();

        // A side with no bounded range stays open, because its version is null and its inclusive
        // flag is false. Defaults are filled only when renaming is allowed and the solution has
        // exactly one application, whose name becomes the default. IconType!.Value throws if the
        // solution has no icon type.
        var file = new ApplicationTemplatePersistable
        {
            TemplateType = TemplateType.SampleSolution,
            Id = dto.Identifier,
            Version = dto.Version,
            SupportedClientVersions = new VersionRange(minRange?.MinVersion, minRange?.IsMinInclusive ?? false, maxRange?.MaxVersion, maxRange?.IsMaxInclusive ?? false).ToString(),
            DisplayName = dto.DisplayName,
            CoverImageUrl = new ApplicationTemplate_Image()
            {
                Src = dto.CoverImageUrl
            },
            AdditionalImages = dto.AdditionalImages.Select(x => new ApplicationTemplate_Image()
            {
                Src = x
            }).ToList(),
            ShortDescription = dto.ShortDescription,
            LongDescription = dto.LongDescription,
            Icon = new IconModelPersistable {Type = _solutionContext.Solution.IconType!.Value, Source = _solutionContext.Solution.Icon!},
            AllowRenameApplication = dto.AllowRenameApplication,
            IncludeSourceCode = dto.IncludeSourceCode,
            Defaults = dto.AllowRenameApplication && _solutionContext.GetApplications().Count == 1
                ? new ApplicationTemplate_Defaults
                {
                    Name = _solutionContext.GetApplications().Single().Name,
                    RelativeOutputLocation = "${application.name}",
                    PlaceInSameDirectory = false,
                    SeparateMimedorFiles = true,
                    SetGitIgnoreEntries = true,
                    CreateFolderForSolution = true
                }
                : null
        };

        // The spec is saved first, because both packing branches read it back through
        // file.AbsolutePath.
        file.Save(Path.Combine(_solutionContext.Solution.Directory, _solutionContext.Solution.Name + ".iatspec"));

        if (dto.SaveToPath != null)
        {
            // Only the directory part of SaveToPath is used; any file name in it is ignored.
            ApplicationTemplatePackager.Pack(
                iatspecPath: file.AbsolutePath,
                destinationFolder: Path.GetDirectoryName(dto.SaveToPath)!,
                log: (ILog)Logging.Log.Tracing);
        }
        else if (dto.ModuleRepository != null)
        {
            var repo = _applicationTemplateRepositoryProvider.Resolve(dto.ModuleRepository);
            using var stream = new MemoryStream();
            ApplicationTemplatePackager.Pack(
                iatspecPath: file.AbsolutePath,
                destinationStream: stream,
                log: (ILog)Logging.Log.Tracing);
            // The stream is rewound after packing so the upload reads it from the start.
            stream.Position = 0;
            await repo.UploadFile(false, dto.OrganizationId, stream, cancellationToken);
        }
        else
        {
            // Thrown when the DTO sets neither SaveToPath nor ModuleRepository.
            throw new Exception("Could not determine how to save");
        }
    }
}
