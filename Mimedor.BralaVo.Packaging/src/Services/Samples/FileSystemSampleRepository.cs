/*
 * Serves samples stored as archive files in one directory. Every search or lookup reads the top
 * level of that directory again and parses each archive's metadata through
 * SampleArchiveFileHelper. Archives it cannot read are dropped, and nothing is cached, so new
 * files appear on the next call. Search filters the samples, keeps the newest version of each
 * identifier, then sorts and pages them. GetDetails and RetrieveFile match identifier and version
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packager.Packaging.Samples;

namespace Mimedor.BralaVo.Packaging.Services.Samples
{
    public class FileSystemSampleRepository : ISampleRepository
    {
        private readonly string _path;

        public FileSystemSampleRepository(string path)
        {
            _path = path;
        }

        public async Task<PagedResult<SampleSearchResult>> Search(ModuleSearchCriteria searchCriteria, PagedSearchCriteria pagingCriteria)
        {
            var all = GetAll();

            if (!string.IsNullOrWhiteSpace(searchCriteria.SearchString))
            {
                // Terms are split on single spaces and matching any one term is enough, so "web
                // api" finds both "myweb" and "apitool". Two spaces in a row yield an empty term,
                // which every identifier contains.
                var searchTerms = searchCriteria.SearchString.ToLowerInvariant().Split(' ');
                all = all.Where(x => searchTerms.Any(y => x.Identifier.ToLowerInvariant().Contains(y)));
            }

            // Versions that fail to parse are dropped here, which lets the later
            // NuGetVersion.Parse run without throwing; only the highest version of each
            // identifier survives.
            var filtered = all
                .Where(x => searchCriteria.IncludeIncompatible || x.SupportedClientVersions == null || ClientVersion.IsCompatible(x.SupportedClientVersions))
                .Where(x => NuGetVersion.TryParse(x.Version, out var parsedVersion) && (!parsedVersion.IsPrerelease || searchCriteria.IncludePrerelease))
                .GroupBy(x => x.Identifier)
                .Select(x => x.OrderByDescending(m => NuGetVersion.Parse(m.Version)).First())
                .ToArray();

            return await Task.FromResult(new PagedResult<SampleSearchResult>()
            {
                TotalCount = filtered.Length,
                PageCount = (int)Math.Floor((decimal)filtered.Length / pagingCriteria.PageSize) + (filtered.Length % pagingCriteria.PageSize > 0 ? 1 : 0),
                PageSize = pagingCriteria.PageSize,
                Page = pagingCriteria.PageNumber,
                Data = filtered
                    .OrderBy(x => x.Priority)
                    .ThenBy(x => x.Name)
                    .Skip((pagingCriteria.PageNumber - 1) * pagingCriteria.PageSize)
                    .Take(pagingCriteria.PageSize)
                    .Select(x => new SampleSearchResult(
                        x.Identifier,
                        x.Version,
                        x.Name,
                        x.ShortDescription,
                        x.ImageUrl,
                        x.Priority))
                    .ToList()
            });
        }

        public Task<SampleSearchResult> GetDetails(string applicationTemplateId, string applicationTemplateVersion)
        {
            // SingleOrDefault throws if two archives carry the same identifier and version under
            // case-insensitive comparison. No match gives null.
            var result = GetAll().SingleOrDefault(x => x.Identifier.Equals(applicationTemplateId, StringComparison.OrdinalIgnoreCase)
                                                       && x.Version.Equals(applicationTemplateVersion, StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(result == null ? null : new SampleSearchResult(
                result.Identifier,
                result.Version,
                result.Name,
                result.ShortDescription,
                result.ImageUrl,
                result.Priority));
        }

        public async Task<SampleFile> RetrieveFile(string sampleId, string sampleVersion)
        {
            var result = GetAll().SingleOrDefault(x => x.Identifier.Equals(sampleId, StringComparison.OrdinalIgnoreCase)
                                                       && x.Version.Equals(sampleVersion, StringComparison.OrdinalIgnoreCase));
            // Unlike GetDetails, a missing sample throws here instead of returning null.
            if (result == null)
            {
                throw new Exception($"Could not find applicationTemplateId = '{sampleId}'");
            }
            return new SampleFile
            {
                Name = $"{result.Identifier}.{result.Version}.{SampleConstants.FileExtension}",
                Contents = File.ReadAllBytes(result.AbsolutePath)
            };
        }

        private IEnumerable<IFullSample> GetAll()
        {
            // A missing directory gives an empty sequence instead of an enumeration error.
            if (!Directory.Exists(_path))
            {
                return new List<IFullSample>();
            }

            // This is lazy: archives are opened only as the caller enumerates, and opened again on
            // each enumeration. Null marks an archive the helper could not read.
            return GetSampleEnumerator(_path)
                .Select(GetArchiveContents)
                .Where(x => x != null);
        }

        private static IEnumerable<string> GetSampleEnumerator(string path)
        {
            return Directory.EnumerateFiles(path, $"*.{SampleConstants.FileExtension}", SearchOption.TopDirectoryOnly);
        }

        private static IFullSample GetArchiveContents(string archiveFileAbsolutePath)
        {
            if (!File.Exists(archiveFileAbsolutePath)) throw new Exception($"Could not find file at '{archiveFileAbsolutePath}'");
            using var fileSystemStream = File.OpenRead(archiveFileAbsolutePath);

            // The file path serves both as the sample's AbsolutePath and as the context handed to
            // deserialization.
            return SampleArchiveFileHelper.GetArchiveContents(fileSystemStream, archiveFileAbsolutePath, archiveFileAbsolutePath);
        }

        /// <summary>
        /// Empty or blank input, or exactly "../..", maps to the application name placeholder.
        /// After backslashes become slashes, a deeper path keeps its tail right after the
        /// placeholder with no separator, so ..\..\web becomes ${application.name}web. Any other
        /// input is returned with only the slashes changed.
        /// </summary>
        internal static string NormalizeOutputLocation(string outputLocation)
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
                return "${application.name}" + outputLocation.Substring("../../".Length);
            }

            return outputLocation;
        }
    }
}
