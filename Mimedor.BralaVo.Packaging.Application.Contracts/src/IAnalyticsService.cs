/*
 * Contract for sending analytics: push execution statistics, register a new application, and open
 * an application to get an access result with an optional limit. Implementations are disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

namespace Mimedor.BralaVo.Packaging.Application.Contracts;

public interface IAnalyticsService : IDisposable
{
    Task PushSFExecutionStatsAsync(SoftwareFactoryExecutionStatisticsDTO dto, CancellationToken cancellationToken = default);
    Task CreateApplicationAsync(ApplicationCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only this call returns data.
    /// </summary>
    Task<ApplicationOpenResponseDto> OpenApplicationAsync(ApplicationOpenDto dto, CancellationToken cancellationToken = default);
}
