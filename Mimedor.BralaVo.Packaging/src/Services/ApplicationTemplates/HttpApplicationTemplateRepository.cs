/*
 * Carries out the template catalogue operations over a remote service rather than a local folder.
 * Search turns the local criteria into a query that includes the client's own version. It then
 * maps each returned item to a search result. GetDetails builds a result with placeholder values
 * and, when the response carries the archive bytes, parses them in memory to fill in the real
 * values. Download and UploadFile hand their work to the same service, and the only state shared
 * across calls is that service and Address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;
using Mimedor.Utils.Logging;
using ApiTemplateType = Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Domain.TemplateType;

namespace Mimedor.BralaVo.Packaging.Services.ApplicationTemplates
{
    /// <summary>
    /// Delegates to the remote template service, adapting its contracts to the local result types.
    /// </summary>
    public class HttpApplicationTemplateRepository : IApplicationTemplateRepository
    {
        /// <summary>
        /// Within this class, Address only appears in the debug message logged when a download is
        /// missing. Requests themselves go through the injected service.
        /// </summary>
        public string Address { get; }
        private readonly IApplicationTemplatesService _applicationTemplatesService;

        public HttpApplicationTemplateRepository(
            string address,
            IApplicationTemplatesService applicationTemplatesService)
        {
            Address = address;
            _applicationTemplatesService = applicationTemplatesService;
        }

        /// <summary>
        /// The type filter runs twice, once on the server through the query and once on the
        /// returned items. In the second pass an item whose Type is 0 counts as ModuleBuilding, so
        /// a search for ModuleBuilding keeps it. Defaults stay null when the server sends none,
        /// unlike the file-system repository, which builds fallback defaults.
        /// </summary>
        public async Task<PagedResult<ApplicationTemplateSearchResult>> Search(
            ApplicationTemplateSearchCriteria searchCriteria,
            PagedSearchCriteria pagingCriteria,
            CancellationToken cancellationToken)
        {
            // Maps the local type to the API enum. A value outside the three known types throws
            // before any request is made.
            ApiTemplateType? apiTemplateType = searchCriteria.TemplateType switch
            {
                null => null,
                TemplateType.ModuleBuilding => ApiTemplateType.ModuleBuilding,
                TemplateType.SampleSolution => ApiTemplateType.SampleSolution,
                TemplateType.ApplicationTemplate => ApiTemplateType.ApplicationTemplate,
                _ => throw new InvalidOperationException($"Unknown template type: {searchCriteria.TemplateType}")
            };
            // The client's own version is sent so the server can apply the compatibility filter.
            var innerResult = await _applicationTemplatesService.ApplicationTemplatesSearchAsync(
                query: ApplicationTemplatesSearchQuery.Create(
                    pagingCriteria: ApplicationTemplatesPagingCriteriaDto.Create(
                        pageNumber: pagingCriteria.PageNumber,
                        pageSize: pagingCriteria.PageSize),
                    filterCriteria: ApplicationTemplatesFilterCriteriaDto.Create(
                        searchString: searchCriteria.SearchString,
                        type: apiTemplateType,
                        clientVersion: ClientVersion.Version,
                        includePrerelease: searchCriteria.IncludePrerelease,
                        includeIncompatible: searchCriteria.IncludeIncompatible)),
                cancellationToken: cancellationToken);

            // Paging figures come straight from the server, so TotalCount and PageCount can be
            // higher than Data's count when the type filter below drops items.
            return new PagedResult<ApplicationTemplateSearchResult>()
            {
                Page = innerResult.Page,
                PageCount = innerResult.PageCount,
                PageSize = innerResult.PageSize,
                TotalCount = innerResult.TotalCount,
                Data = innerResult.Data
                    .Where(x => !searchCriteria.TemplateType.HasValue || (x.Type == 0 ? ApiTemplateType.ModuleBuilding : x.Type) == apiTemplateType)
                    .Select(x => new ApplicationTemplateSearchResult(
                        identifier: x.Identifier,
                        version: x.Version,
                        name: x.DisplayName,
                        coverImageUrl: x.CoverImageUrl,
                        shortDescription: x.ShortDescription,
                        icon: Icon.FromIconUrl(x.IconUrl),
                        priority: x.Priority,
                        defaults: x.Defaults is not null
                            ? new ApplicationTemplateDefaults(
                                name: x.Defaults.Name,
                                relativeOutputLocation: x.Defaults.RelativeOutputLocation,
                                placeInSameDirectory: x.Defaults.PlaceInSameDirectory,
                                separateMimedorFiles: x.Defaults.SeparateMimedorFiles,
                                setGitIgnoreEntries: x.Defaults.SetGitIgnoreEntries,
                                createFolderForSolution: x.Defaults.CreateFolderForSolution)
                            : null))
                    .ToList()
            };
        }

        public async Task<ApplicationTemplateDetails> GetDetails(
            string applicationTemplateId,
            string applicationTemplateVersion,
            CancellationToken cancellationToken)
        {
            // The id and version strings are passed to the service exactly as the caller gave
            // them.
            var item = await _applicationTemplatesService.GetApplicationTemplateDetailsAsync(
                applicationTemplateId,
                applicationTemplateVersion,
                cancellationToken);

            // A template that is not found throws here, whereas the file-system GetDetails returns
            // null.
            if (item is null)
            {
                throw new Exception($"Template could not be found: {applicationTemplateId}@{applicationTemplateVersion}");
            }

            // Any API type outside the three mapped ones throws ArgumentOutOfRangeException. The
            // placeholder defaults are the name "NewApplication" and the output location
            // "${application.name}", with placeInSameDirectory set to false and the other three
            // flags set to true. The three collections start empty, so callers get empty lists
            // rather than null when no archive is attached.
            var result = new ApplicationTemplateDetails(
                type: item.Type switch
                {
                    ApiTemplateType.ModuleBuilding => TemplateType.ModuleBuilding,
                    ApiTemplateType.SampleSolution => TemplateType.SampleSolution,
                    ApiTemplateType.ApplicationTemplate => TemplateType.ApplicationTemplate,
                    _ => throw new ArgumentOutOfRangeException()
                },
                identifier: item.Identifier,
                version: item.Version,
                displayName: item.DisplayName,
                coverImageUrl: item.CoverImageUrl,
                additionalImages: item.AdditionalImageUrls,
                longDescription: item.LongDescription,
                allowRenameApplication: item.AllowRenameApplication,
                includeSourceCode: item.IncludesSourceCode,
                icon: Icon.FromIconUrl(item.IconUrl),
                defaults: new ApplicationTemplateDefaults("NewApplication", "${application.name}", false, true, true, true),
                componentGroups: new List<ApplicationTemplateDetails_ComponentGroup>(),
                additionalSettings: new List<SettingsGroupPersistable>(),
                minimumDependencyVersions: new List<ApplicationTemplateDetails_Module>());

            // When the full archive is included, its defaults, component groups, settings and
            // minimum dependency versions replace the placeholders.
            if (item.FullIatFile != null)
            {
                // The attached bytes are parsed with "HTTP download" as the context. Each With
                // call takes the same parsed archive, and its return value is assigned back to
                // result, so the four sections are filled in turn.
                var fullApplicationTemplate = GetArchiveContents(item.FullIatFile);
                result = result
                    .WithDefaults(fullApplicationTemplate)
                    .WithComponentGroups(fullApplicationTemplate)
                    .WithAdditionalSettings(fullApplicationTemplate)
                    .WithMinimumDependencyVersions(fullApplicationTemplate);
            }

            return result;
        }

        public async Task<ApplicationTemplateFile> Download(
            string applicationTemplateId,
            string applicationTemplateVersion,
            Action<ProgressAmount> onProgress,
            CancellationToken cancellationToken)
        {
            // onProgress and the token are forwarded unchanged, so progress reporting depends
            // entirely on the service.
            var stream = await _applicationTemplatesService.DownloadAsync(applicationTemplateId, applicationTemplateVersion, onProgress, cancellationToken);
            // A missing download returns null, whereas the file-system Download throws.
            if (stream is null)
            {
                Log.Debug($"Application Template {applicationTemplateId} {applicationTemplateVersion} not found at \"{Address}\"");
                return null;
            }
            
            // Version echoes the requested version string instead of a value read from the
            // archive. A request such as "latest" therefore comes back with "latest" as its
            // version.
            return new ApplicationTemplateFile
            {
                Version = applicationTemplateVersion,
                Contents = stream
            };
        }

        public async Task UploadFile(
            bool force,
            Guid? organizationId,
            Stream stream,
            CancellationToken cancellationToken)
        {
            // The first argument of the command is always null here. force and organizationId are
            // passed through, whereas the file-system UploadFile ignores them. The stream is not
            // read or validated locally before the call.
            await _applicationTemplatesService.UploadApplicationTemplateAsync(
                UploadApplicationTemplateCommand.Create(
                    null,
                    force,
                    organizationId,
                    stream),
                cancellationToken);
        }

        /// <summary>
        /// Parses downloaded archive bytes by wrapping them in a MemoryStream. The MemoryStream is
        /// disposed when the method returns, so the helper must finish reading before then.
        /// </summary>
        private static IFullApplicationTemplate GetArchiveContents(byte[] contents)
        {
            using var memoryStream = new MemoryStream(contents);
            return ApplicationTemplateHelper.GetArchiveContents(memoryStream, "(New File)", "HTTP download");
        }
    }
}
