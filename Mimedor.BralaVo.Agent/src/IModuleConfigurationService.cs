/*
 * Contract for enabling, disabling and configuring a module item, with each request carried whole
 * in its DTO.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService;

// ReSharper disable CheckNamespace

namespace Mimedor.BralaVo.Agent
{
    public interface IModuleConfigurationService
    {
        Task ToggleModuleItemEnabled(ModuleItemToggleEnabledDTO dto, CancellationToken cancellationToken = default);
        Task ConfigureModuleItem(ModuleItemConfigurationDTO dto, CancellationToken cancellationToken = default);
    }
}
