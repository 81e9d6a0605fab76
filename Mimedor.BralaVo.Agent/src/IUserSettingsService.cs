/*
 * Contract for reading and replacing the user settings DTO and for reading the current context.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserSettingsService;

namespace Mimedor.BralaVo.Agent
{
    public interface IUserSettingsService
    {
        Task<UserSettingsDTO> GetUserSettings(CancellationToken cancellationToken = default);
        Task UpdateUserSettings(UserSettingsDTO dto, CancellationToken cancellationToken = default);
        Task<CurrentContextDTO> GetCurrentContext(CancellationToken cancellationToken = default);
    }
}
