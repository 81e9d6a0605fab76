/*
 * Contract for searching, inspecting, downloading and uploading application templates. It returns
 * paged search results and byte-array downloads that can report progress, and it is disposable
 * like the other service contracts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.GetApplicationTemplateDetails;

namespace Mimedor.BralaVo.Packaging.Application.Contracts;

public interface IApplicationTemplatesService : IDisposable
{
    /// <summary>
    /// Performs an application template search
    /// </summary>
    Task<PagedResultDto<ApplicationTemplateSearchResultDto>> ApplicationTemplatesSearchAsync(
        ApplicationTemplatesSearchQuery query, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Get details about a single application template
    /// </summary>
    Task<ApplicationTemplateDetailsDto?> GetApplicationTemplateDetailsAsync(
        string identifier,
        string? appTemplateVersion,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns the whole package in memory. onProgress is optional and receives ProgressAmount
    /// values with done and total byte counts. Version is required here, unlike in the details
    /// call.
    /// </summary>
    Task<byte[]> DownloadAsync(
        string identifier,
        string version,
        System.Action<ProgressAmount>? onProgress,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// The command carries the upload stream and options; the method returns no result.
    /// </summary>
    Task UploadApplicationTemplateAsync(
        UploadApplicationTemplateCommand dto,
        CancellationToken cancellationToken = default);
}
