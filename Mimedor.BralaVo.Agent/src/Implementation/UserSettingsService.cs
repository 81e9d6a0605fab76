/*
 * Reads and writes user settings and reports the current solution and application context. Each
 * operation resolves a dedicated handler from the dependency-injection container at call time and
 * awaits its Handle with arguments passed by name. GetRequiredService throws
 * InvalidOperationException for an unregistered handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserSettingsService;
using Mimedor.BralaVo.Agent.Implementation.UserSettingsServiceHandlers;
using Microsoft.Extensions.DependencyInjection;
 
namespace Mimedor.BralaVo.Agent.Implementation
{
    public class UserSettingsService : IUserSettingsService
    {
        private readonly IServiceProvider _serviceProvider;

        public UserSettingsService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<UserSettingsDTO> GetUserSettings(CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetUserSettingsSCH>().Handle(
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// UpdateUserSettingsSCH overwrites the stored fields with the DTO's values, so fields left
        /// null in the DTO replace what was stored rather than keeping it.
        /// </summary>
        public async Task UpdateUserSettings(UserSettingsDTO dto, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<UpdateUserSettingsSCH>().Handle(
                dto: dto,
                cancellationToken: cancellationToken);
        }

        public async Task<CurrentContextDTO> GetCurrentContext(CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetCurrentContextSCH>().Handle(
                cancellationToken: cancellationToken);
        }
    }
}
