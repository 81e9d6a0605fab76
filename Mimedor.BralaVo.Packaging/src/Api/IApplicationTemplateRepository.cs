/*
 * Asynchronous contract for a template source: paged search, per-version details, download with
 * optional progress reporting, and upload of a package stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Packaging.Api
{
    public interface IApplicationTemplateRepository
    {
        Task<PagedResult<ApplicationTemplateSearchResult>> Search(ApplicationTemplateSearchCriteria searchCriteria, PagedSearchCriteria pagingCriteria, System.Threading.CancellationToken cancellationToken = default);
        Task<ApplicationTemplateDetails> GetDetails(string applicationTemplateId, string applicationTemplateVersion, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// onProgress defaults to null, so callers may skip progress reporting.
        /// </summary>
        Task<ApplicationTemplateFile> Download(string applicationTemplateId, string applicationTemplateVersion, Action<Application.Contracts.ProgressAmount> onProgress = null, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a force flag, an optional organization id and the package content as a stream.
        /// </summary>
        Task UploadFile(bool force, Guid? organizationId, Stream stream, System.Threading.CancellationToken cancellationToken = default);
    }
}
