/*
 * Asks the analytics service whether an application may be opened and caches each response by
 * application id. The cache, semaphore and solution id are static, so every instance shares them.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;
using JetBrains.Annotations;

namespace Mimedor.BralaVo.Agent.Services
{
    [UsedImplicitly]
    public class UserAccessManager : IUserAccessManager
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly ISolutionContext _solutionContext;

        private static readonly Dictionary<string, ApplicationOpenResponseDto> ApplicationAccessCache = new();
        private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);
        private static string SolutionId;

        public UserAccessManager(
            IAnalyticsService analyticsService,
            ISolutionContext solutionContext)
        {
            _analyticsService = analyticsService;
            _solutionContext = solutionContext;
        }

        public async Task<ApplicationOpenResponseDto> HasAccessToApplication(string applicationId)
        {
            try
            {
                // With an initial count of one and a maximum of one, the semaphore lets a single
                // caller at a time read, fill or clear the cache.
                await SemaphoreSlim.WaitAsync();

                // When the current solution's Id differs from the one recorded, every cached
                // response is dropped; on first use SolutionId is null.
                if (_solutionContext.Solution.Id != SolutionId)
                {
                    SolutionId = _solutionContext.Solution.Id;
                    ApplicationAccessCache.Clear();
                }

                if (ApplicationAccessCache.TryGetValue(applicationId, out var result))
                {
                    return result;
                }

                var application = _solutionContext.GetApplication(applicationId);
                // application.Id must be in Guid format, or Guid.Parse throws; in that case
                // nothing is cached and finally still releases the semaphore.
                var payload = ApplicationOpenDto.Create(System.Guid.Parse(application.Id), application.Name);
                result = await _analyticsService.OpenApplicationAsync(payload);
                // The Add runs while the semaphore is still held, so no other caller can have
                // cached the same id since the lookup; if the service call throws, nothing is
                // stored.
                ApplicationAccessCache.Add(applicationId, result);
                return result;
            }
            finally
            {
                SemaphoreSlim.Release();
            }
        }
    }
}
