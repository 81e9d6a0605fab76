/*
 * Presents several module repositories as one. Searches and version listings query every
 * repository and merge the answers, while downloads and version details try one repository at a
 * time in enumeration order and return the first non-null answer. A repository that throws is
 * passed over rather than failing the call. A request that no repository can answer ends in
 * ModuleNotFoundException. Uploads are rejected, because the aggregate has no single target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Services.Common;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public class AggregateModuleRepository : IModuleRepository
    {
        /// <summary>
        /// Enumerated again on every call. Its order decides which repository wins in Download and
        /// GetModuleVersionDetails, and which duplicate survives in GetModuleVersions.
        /// </summary>
        private readonly IEnumerable<IModuleRepository> _repositories;

        public AggregateModuleRepository(IEnumerable<IModuleRepository> repositories)
        {
            _repositories = repositories;
        }

        /// <summary>
        /// The wildcard address stands for all repositories together.
        /// </summary>
        public string Address => "*";

        public async Task<PagedResult<ModuleSearchResult>> SearchModules(ModuleSearchCriteria criteria, PagedSearchCriteria pagingCriteria, CancellationToken cancellationToken = default)
        {
            var results = await Common.Utils.WhenAllNotFaultedOrNull(_repositories
                .Select(x => x.SearchModules(criteria, pagingCriteria, cancellationToken)));

            // Each repository returns its own page for the same paging criteria, and the merged
            // list is not paged again, so Data can hold more than PageSize entries. For each Id
            // the highest version wins, compared as NuGetVersion rather than as text, so 1.10.0
            // beats 1.9.0.
            var mergedResults = results
                .SelectMany(x => x.Data)
                .GroupBy(x => x.Id)
                .OrderBy(x => x.Key)
                .Select(x => x.OrderByDescending(y => new NuGetVersion(y.Version)).First())
                .ToList();

            // Totals are summed before duplicates are removed, so TotalCount can exceed the number
            // of distinct modules. With no results at all, PageCount is zero.
            return new PagedResult<ModuleSearchResult>()
            {
                TotalCount = results.Sum(x => x.TotalCount),
                PageCount = results.Select(x => x.PageCount).DefaultIfEmpty().Max(),
                PageSize = pagingCriteria.PageSize,
                Page = pagingCriteria.PageNumber,
                Data = mergedResults
            };
        }

        public async Task<ModuleFile> Download(
            string moduleId,
            string version,
            Action<ProgressAmount> onProgress = null,
            CancellationToken cancellationToken = default)
        {
            // A repository that throws or returns null is skipped and the next one is tried.
            // onProgress is handed to every repository that is attempted.
            foreach (var repo in _repositories)
            {
                try
                {
                    var result = await repo.Download(moduleId, version, onProgress, cancellationToken);
                    if (result != null)
                    {
                        return result;
                    }
                }
                catch
                {
                }
            }
            throw new ModuleNotFoundException($"Could not find moduleId = '{moduleId}', version = '{version}'");
        }

        public async Task<ModuleVersionDetails> GetModuleVersionDetails(string moduleId, string version, CancellationToken cancellationToken = default)
        {
            foreach (var repo in _repositories)
            {
                try
                {
                    var result = await repo.GetModuleVersionDetails(moduleId, version, cancellationToken);
                    if (result != null)
                    {
                        return result;
                    }
                }
                catch
                {
                }
            }
            throw new ModuleNotFoundException($"Could not find moduleId = '{moduleId}', version = '{version}'");
        }

        public async Task<IList<ModuleVersion>> GetModuleVersions(string moduleId, bool includePreRelease, bool includeIncompatible, string clientVersion, CancellationToken cancellationToken = default)
        {
            // All repositories are queried at once. The catch turns a failing repository into an
            // empty list, so one failure does not fault Task.WhenAll.
            var tasks = _repositories.Select(async x =>
            {
                try
                {
                    return await x.GetModuleVersions(moduleId, includePreRelease, includeIncompatible, clientVersion, cancellationToken);
                }
                catch
                {
                    return new List<ModuleVersion>();
                }
            }).ToArray();

            await Task.WhenAll(tasks);
            // Null lists are dropped. Duplicates are matched by exact version string and the one
            // from the earliest repository is kept, so 1.0 and 1.0.0 stay separate entries. The
            // rest is sorted newest first by parsed version.
            return tasks
                .Where(x => x.IsCompletedSuccessfully && x.Result != null)
                .SelectMany(x => x.Result)
                .GroupBy(x => x.Version)
                .Select(x => x.First())
                .OrderByDescending(x => NuGetVersion.Parse(x.Version))
                .ToList();
        }

        /// <summary>
        /// Always throws, because the aggregate accepts no uploads.
        /// </summary>
        public Task Upload(bool force, Guid? organizationId, bool unlisted, Stream stream, CancellationToken cancellationToken = default)
        {
            throw new InvalidOperationException();
        }
    }
}
