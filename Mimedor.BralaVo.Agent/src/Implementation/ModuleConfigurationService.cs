/*
 * Routes each of its two module item operations to a dedicated handler resolved from the injected
 * provider at call time. Each method awaits that handler with the caller's DTO and token, and
 * neither returns a value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService;
using Mimedor.BralaVo.Agent.Implementation.ModuleConfigurationServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class ModuleConfigurationService : IModuleConfigurationService
    {
        private readonly IServiceProvider _serviceProvider;

        public ModuleConfigurationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task ToggleModuleItemEnabled(ModuleItemToggleEnabledDTO dto, CancellationToken cancellationToken = default)
        {
            // Failures from resolution or from the handler reach the caller only through the
            // awaited task, since the method is async.
            await _serviceProvider.GetRequiredService<ToggleModuleItemEnabledSCH>().Handle(dto, cancellationToken);
        }

        public async Task ConfigureModuleItem(ModuleItemConfigurationDTO dto, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<ConfigureModuleItemSCH>().Handle(dto, cancellationToken);
        }
    }
}
