/*
 * Combines several template repositories behind one repository interface. Search and GetDetails
 * query every inner repository at once, keep only the non-null results of calls that succeeded
 * (via WhenAllNotFaultedOrNull), and merge them. Download instead tries repositories one after
 * another and returns the first non-null file. Uploading is not supported. The injected sequence
 * is enumerated again on each call, so a deferred sequence is re-evaluated every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Services.Common;

namespace Mimedor.BralaVo.Packaging.Services.ApplicationTemplates
{
    public class AggregateApplicationTemplateRepository : IApplicationTemplateRepository
    {
        private readonly IEnumerable<IApplicationTemplateRepository> _repositories;

        public AggregateApplicationTemplateRepository(IEnumerable<IApplicationTemplateRepository> repositories)
        {
            _repositories = repositories;
        }

        public async Task<PagedResult<ApplicationTemplateSearchResult>> Search(ApplicationTemplateSearchCriteria searchCriteria, PagedSearchCriteria pagingCriteria, CancellationToken cancellationToken)
        {
            var searchResult = await _repositories
                .Select(x => x.Search(searchCriteria, pagingCriteria, cancellationToken))
                .WhenAllNotFaultedOrNull();

            // For each Identifier only the entry with the highest NuGet version survives, and
            // survivors are ordered by Priority; e.g. repository A returning X 1.0 and repository
            // B returning X 1.2 yields only X 1.2. Each inner repository applied the paging
            // itself, so the merged list can exceed PageSize.
            var results = searchResult
                .SelectMany(x => x.Data)
                .GroupBy(x => x.Identifier)
                .Select(x => x.OrderByDescending(y => new NuGetVersion(y.Version)).First())
                .OrderBy(x => x.Priority)
                .ToList();

            // TotalCount adds up the inner totals with no deduction for identifiers merged above;
            // PageCount takes the largest inner value, and DefaultIfEmpty turns it into 0 when
            // nothing answered instead of letting Max throw.
            return new PagedResult<ApplicationTemplateSearchResult>
            {
                TotalCount = searchResult.Sum(x => x.TotalCount),
                PageCount = searchResult.Select(x => x.PageCount).DefaultIfEmpty().Max(),
                PageSize = pagingCriteria.PageSize,
                Page = pagingCriteria.PageNumber,
                Data = results
            };
        }

        public async Task<ApplicationTemplateDetails> GetDetails(string applicationTemplateId, string applicationTemplateVersion, CancellationToken cancellationToken)
        {
            var detailsList = await _repositories
                .Select(x => x.GetDetails(applicationTemplateId, applicationTemplateVersion, cancellationToken))
                .WhenAllNotFaultedOrNull();

            // Picks the highest version among the answers, or null when none answered;
            // NuGetVersion.Parse throws on a version string it cannot parse, which ends the whole
            // call.
            return detailsList
                .OrderByDescending(x => NuGetVersion.Parse(x.Version))
                .FirstOrDefault();
        }

        public async Task<ApplicationTemplateFile> Download(string applicationTemplateId, string applicationTemplateVersion, Action<ProgressAmount> onProgress, CancellationToken cancellationToken)
        {
            // Repositories are tried in their enumeration order. Any exception, cancellation
            // included, is swallowed so that the next repository still gets its turn.
            foreach (var repository in _repositories)
            {
                try
                {
                    var applicationTemplate = await repository.Download(applicationTemplateId, applicationTemplateVersion, onProgress, cancellationToken);
                    if (applicationTemplate != null)
                    {
                        return applicationTemplate;
                    }
                }
                catch
                {
                }
            }

            // Reached when every repository returned null or threw, and also when there are no
            // repositories.
            throw new Exception($"Could not find application template = '{applicationTemplateId}', version = '{applicationTemplateVersion}'");
        }

        public Task UploadFile(bool force, Guid? organizationId, System.IO.Stream stream, CancellationToken cancellationToken = default)
        {
            // The aggregate has no single target for an upload, so every call throws.
            throw new NotSupportedException();
        }
    }
}
