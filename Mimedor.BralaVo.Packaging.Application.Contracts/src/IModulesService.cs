/*
 * Contract for querying, searching, downloading and uploading modules, disposable like the other
 * service contracts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.GetModuleVersionDetails;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.GetModuleVersions;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.ModulesSearch;

namespace Mimedor.BralaVo.Packaging.Application.Contracts;

public interface IModulesService : IDisposable
{
    /// <summary>
    /// Get details about a single version of a module.
    /// </summary>
    Task<ModuleVersionDetailsDto?> GetModuleVersionDetailsAsync(
        string moduleId,
        string moduleVersion,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Lists the versions of one module, filtered by the two include flags and the given client
    /// version, in the same way ModulesFilterCriteriaDto filters searches.
    /// </summary>
    Task<List<ModuleVersionDto>> GetModuleVersionsAsync(
        string moduleId,
        bool includePrerelease,
        bool includeIncompatible,
        string clientVersion,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Performs a module search.
    /// </summary>
    Task<PagedResultDto<ModuleSearchResultDto>> ModulesSearchAsync(
        ModulesSearchQuery query,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Version is nullable here, unlike in the template download, so a call can omit it. The result
    /// is the full package as bytes, with optional progress callbacks.
    /// </summary>
    Task<byte[]> DownloadAsync(
        string identifier,
        string? version,
        System.Action<ProgressAmount>? onProgress,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// This method has no default for cancellationToken, so every caller must pass one.
    /// </summary>
    Task UploadModuleAsync(UploadModuleCommand create, CancellationToken cancellationToken);
}
