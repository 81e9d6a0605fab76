/*
 * Asynchronous contract for a module source at a fixed Address. It can list a module's versions
 * with prerelease and compatibility filters, fetch one version's details, run paged searches,
 * download a package with optional progress, and upload a stream. Every call takes an optional
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts;

namespace Mimedor.BralaVo.Packaging.Api
{
    public interface IModuleRepository
    {
        string Address { get; }

        Task<ModuleVersionDetails> GetModuleVersionDetails(string moduleId, string version, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// clientVersion is passed alongside includeIncompatible, so the repository can judge
        /// compatibility against that client version.
        /// </summary>
        Task<IList<ModuleVersion>> GetModuleVersions(string moduleId, bool includePreRelease, bool includeIncompatible, string clientVersion, System.Threading.CancellationToken cancellationToken = default);
        
        Task<PagedResult<ModuleSearchResult>> SearchModules(ModuleSearchCriteria criteria, PagedSearchCriteria pagingCriteria, System.Threading.CancellationToken cancellationToken = default);
        
        Task<ModuleFile> Download(string moduleId, string version, Action<ProgressAmount> onProgress = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Unlike the template upload, this call also takes an unlisted flag.
        /// </summary>
        Task Upload(bool force, Guid? organizationId, bool unlisted, Stream stream, System.Threading.CancellationToken cancellationToken = default);
    }
}
