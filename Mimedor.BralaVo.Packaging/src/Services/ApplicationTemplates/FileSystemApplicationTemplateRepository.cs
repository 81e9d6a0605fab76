/*
 * Stores application template archives as files in one directory and serves search, detail lookup,
 * download and upload over them. Each query re-reads the directory through GetAll, which parses
 * every file with the template extension into metadata plus its absolute path. Nothing is cached,
 * so an upload is visible to the next call. Search filters and keeps the highest version per id
 * before sorting and paging. UploadFile parses the incoming bytes first, so the stored file name
 * comes from the archive's own id and version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packager.Packaging.ApplicationTemplate;
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedMethodReturnValue.Global

namespace Mimedor.BralaVo.Packaging.Services.ApplicationTemplates
{
    public class FileSystemApplicationTemplateRepository : IApplicationTemplateRepository
    {
        /// <summary>
        /// Directory holding the archives. It may not exist yet: GetAll then reports no templates,
        /// and UploadFile creates it.
        /// </summary>
        private readonly string _path;

        public FileSystemApplicationTemplateRepository(string path)
        {
            _path = path;
        }

        public Task<PagedResult<ApplicationTemplateSearchResult>> Search(
            ApplicationTemplateSearchCriteria searchCriteria,
            PagedSearchCriteria pagingCriteria,
            CancellationToken cancellationToken)
        {
            // GetAll is lazy, so archives are opened only when the ToArray at the end of the
            // filter chain enumerates it.
            var library = GetAll();

            if (!string.IsNullOrWhiteSpace(searchCriteria.SearchString))
            {
                // Terms come from splitting on single spaces. An entry stays if its id contains
                // any one term, ignoring case.
                var searchTerms = searchCriteria.SearchString.ToLowerInvariant().Split(' ');
                library = library.Where(x => searchTerms.Any(y => x.Metadata.Id.Contains(y, StringComparison.OrdinalIgnoreCase)));
            }

            // Compatibility is checked only when IncludeIncompatible is false and the archive
            // lists supported versions. Entries whose version fails NuGet parsing are dropped, so
            // the later Parse cannot fail. Prereleases are dropped unless IncludePrerelease is
            // set. For example, an id with 1.0.0 and 1.2.0-beta yields 1.0.0 without prereleases
            // and 1.2.0-beta with them.
            var filteredLibrary = library.Where(x => searchCriteria.IncludeIncompatible ||
                                                     x.Metadata.SupportedClientVersions == null ||
                                                     ClientVersion.IsCompatible(x.Metadata.SupportedClientVersions))
                .Where(x => NuGetVersion.TryParse(x.Metadata.Version, out var version) && (!version.IsPrerelease || searchCriteria.IncludePrerelease))
                .Where(x => !searchCriteria.TemplateType.HasValue || x.Metadata.TemplateType == searchCriteria.TemplateType.Value)
                .GroupBy(x => x.Metadata.Id)
                .Select(x => x.OrderByDescending(m => NuGetVersion.Parse(m.Metadata.Version)).First())
                .ToArray();

            // PageCount is the ceiling of total over page size. For example, 25 entries at size 10
            // gives 2 + 1 = 3 pages. A PageSize of zero throws DivideByZeroException. PageNumber
            // is 1-based, so page 3 skips 20 and takes 5. Sorting by Priority then DisplayName
            // happens before paging. Archives without a Defaults block get defaults built from
            // DefaultName (falling back to "NewApplication") and a rewritten
            // RelativeOutputLocation, with fixed flags.
            return Task.FromResult(new PagedResult<ApplicationTemplateSearchResult>()
            {
                TotalCount = filteredLibrary.Length,
                PageCount = (int)Math.Floor((decimal)filteredLibrary.Length / pagingCriteria.PageSize) + (filteredLibrary.Length % pagingCriteria.PageSize > 0 ? 1 : 0),
                PageSize = pagingCriteria.PageSize,
                Page = pagingCriteria.PageNumber,
                Data = filteredLibrary
                    .ToList()
                    .OrderBy(x => x.Metadata.Priority)
                    .ThenBy(x => x.Metadata.DisplayName)
                    .Skip((pagingCriteria.PageNumber - 1) * pagingCriteria.PageSize)
                    .Take(pagingCriteria.PageSize)
                    .Select(x => new ApplicationTemplateSearchResult(
                        identifier: x.Metadata.Id,
                        version: x.Metadata.Version,
                        name: x.Metadata.DisplayName,
                        coverImageUrl: x.Metadata.CoverImageUrl?.Src,
                        shortDescription: x.Metadata.ShortDescription,
                        icon: new Icon()
                        {
                            Source = x.Metadata.Icon.Source,
                            Type = (Mimedor.Metadata.Models.IconType)x.Metadata.Icon.Type,
                        },
                        priority: x.Metadata.Priority,
                        defaults: x.Metadata.Defaults == null
                            ? new ApplicationTemplateDefaults(
                                name: x.Metadata.DefaultName ?? "NewApplication",
                                relativeOutputLocation: FixRelativeOutput(x.Metadata.RelativeOutputLocation),
                                placeInSameDirectory: false,
                                separateMimedorFiles: true,
                                setGitIgnoreEntries: true,
                                createFolderForSolution: true)
                            : new ApplicationTemplateDefaults(
                                name: x.Metadata.Defaults.Name,
                                relativeOutputLocation: x.Metadata.Defaults.RelativeOutputLocation,
                                placeInSameDirectory: x.Metadata.Defaults.PlaceInSameDirectory,
                                separateMimedorFiles: x.Metadata.Defaults.SeparateMimedorFiles,
                                setGitIgnoreEntries: x.Metadata.Defaults.SetGitIgnoreEntries,
                                createFolderForSolution: x.Metadata.Defaults.CreateFolderForSolution)))
                    .ToList()
            });
        }
        
        /// <summary>
        /// A blank version or "latest" (any case) picks the highest version of the id. Here Parse
        /// throws if any archive of that id has an unparseable version. Otherwise id and version
        /// must both match, ignoring case. Null is returned when nothing matches. SingleOrDefault
        /// throws if two files carry the same id and version.
        /// </summary>
        public Task<ApplicationTemplateDetails> GetDetails(
            string applicationTemplateId,
            string applicationTemplateVersion,
            CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(applicationTemplateVersion) ||
                applicationTemplateVersion.Equals("latest", StringComparison.OrdinalIgnoreCase))
            {
                var latestApplicationTemplate = GetAll()
                    .Where(x => x.Metadata.Id.Equals(applicationTemplateId, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => NuGetVersion.Parse(x.Metadata.Version))
                    .FirstOrDefault();
                return Task.FromResult(latestApplicationTemplate != null
                    ? ApplicationTemplateDetails.FromFullApplicationTemplate(latestApplicationTemplate)
                    : null);
            }
            var applicationTemplate = GetAll()
                .SingleOrDefault(x => x.Metadata.Id.Equals(applicationTemplateId, StringComparison.OrdinalIgnoreCase) &&
                                      x.Metadata.Version.Equals(applicationTemplateVersion, StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(applicationTemplate != null
                ? ApplicationTemplateDetails.FromFullApplicationTemplate(applicationTemplate)
                : null);
        }

        /// <summary>
        /// Unlike GetDetails, there is no "latest" shortcut: the version must match exactly, or an
        /// exception is thrown. The bytes come from the AbsolutePath that GetAll recorded for the
        /// archive.
        /// </summary>
        public async Task<ApplicationTemplateFile> Download(
            string applicationTemplateId,
            string applicationTemplateVersion,
            Action<ProgressAmount> onProgress,
            CancellationToken cancellationToken)
        {
            var item = GetAll()
                .SingleOrDefault(x =>
                    x.Metadata.Id.Equals(applicationTemplateId, StringComparison.OrdinalIgnoreCase) &&
                    x.Metadata.Version.Equals(applicationTemplateVersion, StringComparison.OrdinalIgnoreCase));

            if (item == null)
            {
                throw new Exception($"Could not find applicationTemplateId = '{applicationTemplateId}'");
            }

            return new ApplicationTemplateFile()
            {
                Version = item.Metadata.Version,
                Contents = await File.ReadAllBytesAsync(item.AbsolutePath, cancellationToken)
            };
        }

        /// <summary>
        /// The whole stream is buffered in memory because the bytes are needed twice: once to parse
        /// the metadata and once to write the file. The file name comes from CreateName with the
        /// archive's id and version. WriteAllBytes replaces an existing file of that name, so
        /// re-uploading the same id and version overwrites it.
        /// </summary>
        public Task UploadFile(
            bool force,
            Guid? organizationId,
            Stream stream,
            CancellationToken cancellationToken = default)
        {
            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            var contents = memoryStream.ToArray();

            Directory.CreateDirectory(_path);

            var file = GetArchiveContents(contents, $"Local file");
            var fileName = ApplicationTemplateConstants.CreateName(file.Metadata.Id, file.Metadata.Version);
            File.WriteAllBytes(Path.Combine(_path, fileName), contents);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A missing directory yields an empty sequence. Files the helper parses to null are
        /// skipped rather than failing the whole listing.
        /// </summary>
        private IEnumerable<IFullApplicationTemplate> GetAll()
        {
            if (!Directory.Exists(_path))
            {
                return [];
            }

            return Directory.EnumerateFiles(_path, $"*.{ApplicationTemplateConstants.FileExtension}")
                .Select(GetArchiveContents)
                .Where(x => x != null);
        }

        /// <summary>
        /// Gets the contents of a file at the specified <paramref name="archiveFileAbsolutePath"/>.
        /// </summary>
        /// <param name="archiveFileAbsolutePath">The absolute path of the archive</param>
        private static IFullApplicationTemplate GetArchiveContents(string archiveFileAbsolutePath)
        {
            // A file listed by enumeration can still be gone by the time it is opened, which lands
            // here.
            if (!File.Exists(archiveFileAbsolutePath))
            {
                throw new Exception($"Could not find file at '{archiveFileAbsolutePath}'");
            }

            // The path is passed as both the source and the context for the helper.
            using var file = File.OpenRead(archiveFileAbsolutePath);
            return ApplicationTemplateHelper.GetArchiveContents(file, archiveFileAbsolutePath, archiveFileAbsolutePath);
        }

        /// <summary>
        /// In-memory archives have no path, so "(New File)" stands as the source and the caller
        /// supplies the context.
        /// </summary>
        private static IFullApplicationTemplate GetArchiveContents(byte[] contents, string context)
        {
            using var memoryStream = new MemoryStream(contents);
            return ApplicationTemplateHelper.GetArchiveContents(memoryStream, "(New File)", context);
        }

        /// <summary>
        /// Rewrites output locations given relative to two levels up into paths under
        /// ${application.name}. Backslashes are normalised first. A blank value or exactly "../.."
        /// becomes "${application.name}". A value such as "..\\..\\src" becomes "../../src" and
        /// then "${application.name}/src". Anything else, such as "out", is returned unchanged.
        /// </summary>
        internal static string FixRelativeOutput(string outputLocation)
        {
            if (string.IsNullOrWhiteSpace(outputLocation))
            {
                return "${application.name}";
            }

            outputLocation = outputLocation.Replace("\\", "/");
            if (outputLocation == "../..")
            {
                return "${application.name}";
            }

            if (outputLocation.StartsWith("../../"))
            {
                // The slice drops the five characters of "../..". For example, "../../src" keeps
                // "/src", so the leading slash joins the placeholder to the rest.
                return "${application.name}" + outputLocation["../..".Length..];
            }

            return outputLocation;
        }
    }
}
